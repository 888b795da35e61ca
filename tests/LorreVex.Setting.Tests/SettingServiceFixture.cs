using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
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

/// <summary>
/// Calls of the setting API the tests make again and again.
/// </summary>
public static class SettingApi
{
    public static string SampleTable => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "customize_table.csv"));

    /// <summary>
    /// Imports a customize table as a user uploads it and answers the status and the body.
    /// </summary>
    public static async Task<(HttpStatusCode Status, JsonNode Body)> Import(this HttpClient client, string table, string name = "sample")
    {
        using var content = new MultipartFormDataContent { { new StringContent(table), "file", "customize_table.csv" } };
        var response = await client.PostAsync($"api/v1/settings/import?name={name}&comment=test", content);
        return (response.StatusCode, await Body(response));
    }

    /// <summary>
    /// Imports the sample table; answers the configuration with its validation draft.
    /// </summary>
    public static async Task<JsonNode> ImportSample(this HttpClient client)
    {
        var (status, body) = await client.Import(SampleTable);
        Assert.Equal(HttpStatusCode.OK, status);
        return body;
    }

    public static async Task<JsonNode> Get(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await Body(response);
    }

    public static async Task<(HttpStatusCode Status, JsonNode Body)> Send(this HttpClient client, HttpMethod method, string url, object body)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = JsonContent.Create(body) });
        return (response.StatusCode, await Body(response));
    }

    private static async Task<JsonNode> Body(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        return response.Content.Headers.ContentType?.MediaType == "application/json" ? JsonNode.Parse(text) : JsonValue.Create(text);
    }
}
