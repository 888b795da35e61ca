namespace LorreVex.Report.Tests;

/// <summary>
/// The root of the web service and the batch entry of the program.
/// </summary>
[Collection(ReportServiceCollection.Name)]
public class StartTests(ReportServiceFixture service)
{
    [Fact]
    public async Task RootLeadsToTheSwaggerUi()
    {
        var response = await service.CreateClient().GetAsync("/");

        Assert.EndsWith("/swagger/index.html", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("swagger-ui", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public void BatchImportsAndExportsTheFile()
    {
        var folder = Directory.CreateTempSubdirectory("report-batch-").FullName;
        try
        {
            var configurator = Path.Combine(folder, "configurator.json");
            var groupingResult = Path.Combine(folder, "grouping_result.json");

            Assert.Equal(0, RunProgram("-i", ReportServiceFixture.DataPath("configurator.json"), "-o", configurator, "-g", groupingResult));
            Assert.Contains("\"version\":\"1.7.0\"", File.ReadAllText(configurator));
            Assert.True(File.Exists(groupingResult));

            Assert.NotEqual(0, RunProgram("-i", Path.Combine(folder, "missing.json"), "-o", configurator, "-g", groupingResult));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private static int RunProgram(params string[] args)
    {
        return (int)typeof(Program).Assembly.EntryPoint!.Invoke(null, new object[] { args })!;
    }
}
