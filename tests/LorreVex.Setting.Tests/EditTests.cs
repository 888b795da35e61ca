/*
 * Integration tests of editing a validation draft: per-type settings, per-property mapping,
 * grouping and comparing settings, and category comparison filters. Each test imports the sample
 * table to get a fresh draft, sends edits to the draft endpoints and reads them back, in some
 * cases as of a revision. ImportDraft returns just the draft id as a string. Put fails the test
 * unless the answer is 200 and returns its body.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class EditTests(SettingServiceFixture service)
{
    private const string Draft = "api/v1/settings/validation/draft";
    private readonly HttpClient _client = service.CreateClient();

    private async Task<string> ImportDraft() => (string)(await _client.ImportSample())["validationSettingDraft"]["id"];

    private async Task<JsonNode> Put(string path, object body)
    {
        var (status, answer) = await _client.Send(HttpMethod.Put, $"{Draft}/{path}", body);
        Assert.Equal(HttpStatusCode.OK, status);
        return answer;
    }

    [Fact]
    public async Task TypeSettingsAreSavedAndReadAsOfARevision()
    {
        var draftId = await ImportDraft();

        // Sending isCompared true is answered with executionType Compare.
        var (status, saved) = await _client.Send(HttpMethod.Post, $"{Draft}/types", new { draftId, typeKey = "Valve", isCompared = true });
        // Adding a revision after the edit lets the test compare revision 0, which keeps the
        // imported NotCompare, with revision 1, which holds Compare.
        await _client.Send(HttpMethod.Put, $"api/v1/settings/draft/{draftId}/revision", new { });

        Assert.Equal((HttpStatusCode.OK, "Compare"), (status, (string)saved["executionType"]));
        var before = (await _client.Get($"{Draft}/{draftId}/types?revision=0")).AsArray();
        var after = (await _client.Get($"{Draft}/{draftId}/types?revision=1")).AsArray();
        Assert.Equal("NotCompare", (string)before.Single(x => (string)x["typeKey"] == "Valve")["executionType"]);
        Assert.Equal("Compare", (string)after.Single(x => (string)x["typeKey"] == "Valve")["executionType"]);
    }

    /// <summary>
    /// Each row pairs a request with the exact text of its 400 answer. The answer is plain text, so
    /// Body wraps it as a JSON string and ToString returns the message.
    /// </summary>
    [Theory]
    [InlineData(true, "", "TypeKey is required")]
    [InlineData(false, "Valve", "DraftId is required")]
    [InlineData(true, "Pump", "Unknown element type")]
    public async Task ATypeSettingWithoutDraftOrWithAnUnknownTypeIsRefused(bool withDraft, string typeKey, string reason)
    {
        // The case without a draft imports nothing and sends Guid.Empty as the draft id, which the
        // service reports as a missing DraftId.
        var draftId = withDraft ? await ImportDraft() : Guid.Empty.ToString();

        var (status, body) = await _client.Send(HttpMethod.Post, $"{Draft}/types", new { draftId, typeKey, isCompared = true });

        Assert.Equal((HttpStatusCode.BadRequest, reason), (status, body.ToString()));
    }

    [Fact]
    public async Task AMappingSettingTakesAChosenLogicOrTheDefault()
    {
        var draftId = await ImportDraft();
        // The score_similarity logic is looked up in the Score catalogue by its function name, so
        // its id is read from the service rather than written into the test.
        var similarity = (await _client.Get("api/v1/logics/Score")).AsArray().Single(x => (string)x["functionName"] == "score_similarity");

        // Naming a logic with parameters gives mode DefinedLogic, and the parameter value comes
        // back as the string that was sent.
        var chosen = await Put("mappingSettings", new
        {
            draftId, typeKey = "Pipe", propertyKey = "Name", weight = 3, mandatory = false, isEnabled = true,
            logicId = (string)similarity["id"], logicParameters = new[] { new { parameterName = "threshold", value = "0.9" } },
        });
        // With no logicId, the setting falls back to mode Default.
        var byDefault = await Put("mappingSettings", new { draftId, typeKey = "Pipe", propertyKey = "Length", weight = 1, mandatory = false, isEnabled = true });

        Assert.Equal(("DefinedLogic", "0.9"), ((string)chosen["logic"]["mode"], (string)chosen["logic"]["parameters"][0]["value"]));
        Assert.Equal("Default", (string)byDefault["logic"]["mode"]);
        var read = await _client.Get($"{Draft}/{draftId}/mappingSettings?typeKey=Pipe&propertyKey=Name");
        Assert.Equal((3m, false), ((decimal)read["weight"], (bool)read["mandatory"]));
        // Reading mapping settings without a typeKey is a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync($"{Draft}/{draftId}/mappingSettings")).StatusCode);
        // An unknown type is refused on this PUT with the same message as on the type endpoint.
        var (status, body) = await _client.Send(HttpMethod.Put, $"{Draft}/mappingSettings", new { draftId, typeKey = "Pump", propertyKey = "Name", weight = 1 });
        Assert.Equal((HttpStatusCode.BadRequest, "Unknown element type"), (status, body.ToString()));
    }

    [Fact]
    public async Task MappingSettingsOfSeveralPropertiesAreDisabledAndEnabledAtOnce()
    {
        var draftId = await ImportDraft();

        // Both properties are switched off in one call, and the call answers each changed setting.
        var disabled = (await Put("mappingSettings/disable", new { draftId, typeKey = "Pipe", propertyKeys = new[] { "Name", "Length" } })).AsArray();
        var list = (await _client.Get($"{Draft}/{draftId}/mappingSettings?typeKey=Pipe")).AsArray();
        await Put("mappingSettings/enable", new { draftId, typeKey = "Pipe", propertyKeys = new[] { "Length" } });

        Assert.All(disabled, x => Assert.False((bool)x["isEnabled"]));
        // Pipe has Name, Length and Diameter in the sample, so after the bulk disable only
        // Diameter stays enabled. Enabling Length afterwards touches only Length.
        Assert.Equal(new[] { "Diameter" }, list.Where(x => (bool)x["isEnabled"]).Select(x => (string)x["propertyKey"]));
        Assert.True((bool)(await _client.Get($"{Draft}/{draftId}/mappingSettings?typeKey=Pipe&propertyKey=Length"))["isEnabled"]);
    }

    [Fact]
    public async Task SnippetsComeFromTheChosenLogicTheRawSnippetOrTheDefaultLogicOfTheValueType()
    {
        var draftId = await ImportDraft();
        var similarity = (await _client.Get("api/v1/logics/Score")).AsArray().Single(x => (string)x["functionName"] == "score_similarity");
        await Put("mappingSettings", new
        {
            draftId, typeKey = "Pipe", propertyKey = "Name", weight = 2, mandatory = true, isEnabled = true,
            logicId = (string)similarity["id"], logicParameters = new[] { new { parameterName = "threshold", value = "0.7" } },
        });

        var snippets = (await _client.Get($"{Draft}/{draftId}/mappingSettingLogicSnippets?typeKey=Pipe")).AsArray()
            .ToDictionary(x => (string)x["propertyKey"], x => (string)x["snippet"]);

        // Name's snippet is built from the chosen logic and its threshold. Length keeps the raw
        // snippet it was imported with. Diameter, with no logic of its own, gets the default logic
        // of its value type with tolerance 0.001.
        Assert.Equal(new Dictionary<string, string>
        {
            ["Name"] = "score_similarity(threshold: 0.7)",
            ["Length"] = "score_ratio(tolerance: 0.1)",
            ["Diameter"] = "score_ratio(tolerance: 0.001)",
        }, snippets);
    }

    [Fact]
    public async Task GroupingSettingsAreSwitchedOnAndOff()
    {
        var draftId = await ImportDraft();

        var saved = await Put("groupingSettings", new { draftId, typeKey = "Pipe", propertyKey = "Diameter", isEnabled = false });

        Assert.False((bool)saved["isEnabled"]);
        var list = (await _client.Get($"{Draft}/{draftId}/groupingSettings?typeKey=Pipe")).AsArray();
        // No Pipe grouping setting stays enabled, so Diameter was the only enabled one before the
        // edit. The listed setting carries the Default grouping logic.
        Assert.DoesNotContain(list, x => (bool)x["isEnabled"]);
        Assert.Equal("Default", (string)list[0]["groupingLogic"]["mode"]);
    }

    [Fact]
    public async Task ComparingSettingsTakeAnExecutionTypeByNameAndAreSwitchedOnAndOff()
    {
        var draftId = await ImportDraft();

        // The execution type is given by its name. With no logic sent, the setting's logic mode is
        // Default.
        var saved = await Put("comparingSettings", new { draftId, typeKey = "Valve", propertyKey = "Open", executionType = "Reference" });
        var disabled = (await Put("comparingSettings/disable", new { draftId, typeKey = "Pipe", propertyKeys = new[] { "Name", "Diameter" } })).AsArray();
        await Put("comparingSettings/enable", new { draftId, typeKey = "Pipe", propertyKeys = new[] { "Name" } });

        Assert.Equal(("Reference", "Default"), ((string)saved["executionType"], (string)saved["logic"]["mode"]));
        Assert.All(disabled, x => Assert.Equal("NotCompare", (string)x["executionType"]));
        var diameter = await _client.Get($"{Draft}/{draftId}/comparingSettings?typeKey=Pipe&propertyKey=Diameter");
        // Disabling sets NotCompare but keeps Diameter's logic, which is still the raw snippet
        // from the import.
        Assert.Equal(("NotCompare", "compare_within_tolerance(tolerance: 0.5)"), ((string)diameter["executionType"], (string)diameter["logic"]["rawSnippet"]));
        // Enabling Name again answers Compare.
        Assert.Equal("Compare", (string)(await _client.Get($"{Draft}/{draftId}/comparingSettings?typeKey=Pipe&propertyKey=Name"))["executionType"]);
    }

    [Fact]
    public async Task CategoryComparisonFiltersAreReadAndSaved()
    {
        var draftId = await ImportDraft();

        var saved = await Put("categoryComparisonFilters", new { draftId, typeKey = "Valve", category = "Attribute", isEnabled = true });

        Assert.True((bool)saved["isEnabled"]);
        var filters = (await _client.Get($"{Draft}/{draftId}/categoryComparisonFilters")).AsArray();
        // The sample holds six category filters, and after the save every one of them is enabled.
        Assert.Equal(6, filters.Count);
        Assert.All(filters, x => Assert.True((bool)x["isEnabled"]));
    }
}
