using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace LorreVex.Report.Tests;

/// <summary>
/// The report service as its Program starts it, on a database file of its own. The tests share one
/// service and run one after another, because the query classes share one static connection
/// string, which the batch entry sets too.
/// </summary>
public sealed class ReportServiceFixture : WebApplicationFactory<Program>
{
    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"report-test-{Guid.NewGuid():N}.db");

    public static string DataPath(string fileName) => Path.Combine(AppContext.BaseDirectory, "Data", fileName);

    /// <summary>
    /// Posts a configurator file, and the grouping result file when one is named, as the import
    /// form does.
    /// </summary>
    public async Task<HttpResponseMessage> ImportAsync(byte[] configurator, string? groupingResultFileName)
    {
        using var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(configurator), "validatorResultFile", "configurator.json");
        if (groupingResultFileName != null)
        {
            form.Add(new ByteArrayContent(File.ReadAllBytes(DataPath(groupingResultFileName))), "groupingResultFile", groupingResultFileName);
        }

        return await CreateClient().PostAsync("api/v1/report/configuratorFiles/import?name=sample&comment=test", form);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:ReportDb", $"Data Source={_databasePath}");
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_databasePath);
    }
}

[CollectionDefinition(Name)]
public class ReportServiceCollection : ICollectionFixture<ReportServiceFixture>
{
    public const string Name = "Report service";
}
