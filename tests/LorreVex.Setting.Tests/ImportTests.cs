/*
 * Integration tests of importing a customize table, either alone or with a parameter file. They
 * cover what the configuration answer holds, how the configuration is listed, which tables are
 * refused, and how the first row of a type is read. An accepted import stores the table as version
 * 1 of the validation setting and opens a draft on it, whose settings the tests read back.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class ImportTests(SettingServiceFixture service)
{
    private readonly HttpClient _client = service.CreateClient();

    [Fact]
    public async Task ImportStoresTheTableAsVersionOneAndOpensADraftOnIt()
    {
        var configuration = await _client.ImportSample();

        var draft = configuration["validationSettingDraft"];
        Assert.Equal((string)configuration["validationSettingId"], (string)draft["masterId"]);
        Assert.Equal((1, 0, "DraftInitialState"), ((int)draft["baseVersion"], (int)draft["revision"], (string)draft["state"]));
        var mapping = await _client.Get($"api/v1/settings/validation/draft/{draft["id"]}/mappingSettings?typeKey=Pipe&propertyKey=Length");
        // Length keeps the weight and the raw snippet written in the table.
        Assert.Equal((0.5m, "RawSnippet", "score_ratio(tolerance: 0.1)"), ((decimal)mapping["weight"], (string)mapping["logic"]["mode"], (string)mapping["logic"]["rawSnippet"]));
    }

    [Fact]
    public async Task ImportFilesStoresTheParameterFileBesideTheTable()
    {
        using var content = new MultipartFormDataContent
        {
            { new StringContent(SettingApi.SampleTable), "customizeTable", "customize_table.csv" },
            { new StringContent("[validator]\nlevel=2\n"), "parameterFile", "cadvalidator.prm" },
        };
        var response = await _client.PostAsync("api/v1/settings/importFiles", content);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var configuration = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        Assert.NotNull((string)configuration["parameterFileId"]);
        Assert.Equal(1, (int)configuration["validationSettingDraft"]["baseVersion"]);
    }

    [Fact]
    public async Task TheConfigurationListShowsAnImportedConfiguration()
    {
        var configuration = await _client.ImportSample();

        // All tests share one service, so the list also holds other tests' configurations, and the
        // imported one is picked out by its id.
        var list = (await _client.Get("api/v1/settings/configurations")).AsArray();

        var listed = Assert.Single(list, x => (string)x["id"] == (string)configuration["id"]);
        Assert.Equal(("sample", 1), ((string)listed["name"], (int)listed["validationSettingVersion"]));
    }

    [Theory]
    [InlineData("Pump,,Pump,,,PUMP,yes,Compare", "Unknown ElementType (Pump)")]
    [InlineData("Pipe,Colour,Colour,String,Attribute,COLOUR,yes,Compare", "Unknown Property: (Colour)")]
    public async Task ATableNamingAnUnknownTypeOrPropertyIsRefusedAndNothingIsStored(string row, string reason)
    {
        // Tests in one collection run one after another, so an unchanged count shows that the
        // refused import stored nothing.
        var before = (await _client.Get("api/v1/settings/configurations")).AsArray().Count;

        var (status, body) = await _client.Import(SettingApi.SampleTable.Replace("Valve,Name,", row + "\nValve,Name,"));

        Assert.Equal((HttpStatusCode.BadRequest, reason), (status, body.ToString()));
        Assert.Equal(before, (await _client.Get("api/v1/settings/configurations")).AsArray().Count);
    }

    [Fact]
    public async Task TheFirstRowOfATypeIsItsTypeRowWhateverItNames()
    {
        var lines = SettingApi.SampleTable.Split('\n').ToList();
        // After the second line is removed, the former third line becomes Pipe's first row. The
        // test expects it to be read as the type row, so its Reference becomes Pipe's execution
        // type and its property drops out of Pipe's mapping settings, leaving Diameter and Length.
        lines.RemoveAt(1);
        lines[1] = lines[1].Replace(",yes,Compare,", ",yes,Reference,");
        var configuration = (await _client.Import(string.Join('\n', lines))).Body;
        var draftId = configuration["validationSettingDraft"]["id"];

        var types = (await _client.Get($"api/v1/settings/validation/draft/{draftId}/types")).AsArray();
        var pipe = Assert.Single(types, x => (string)x["typeKey"] == "Pipe");
        Assert.Equal("Reference", (string)pipe["executionType"]);
        var mappings = (await _client.Get($"api/v1/settings/validation/draft/{draftId}/mappingSettings?typeKey=Pipe")).AsArray();
        // Order sorts the keys, so the check does not depend on the order in which the service
        // lists them.
        Assert.Equal(new[] { "Diameter", "Length" }, mappings.Select(x => (string)x["propertyKey"]).Order());
    }
}
