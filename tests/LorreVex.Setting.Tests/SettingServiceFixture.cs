using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace LorreVex.Setting.Tests;

/// <summary>
/// The setting service as its Program starts it, on a database file of its own. The tests share
/// one service, because the query classes share one static connection string.
/// </summary>
public sealed class SettingServiceFixture : WebApplicationFactory<Program>
{
    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"setting-test-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:SettingDb", $"Data Source={_databasePath}");
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_databasePath);
    }
}

[CollectionDefinition(Name)]
public class SettingServiceCollection : ICollectionFixture<SettingServiceFixture>
{
    public const string Name = "Setting service";
}
