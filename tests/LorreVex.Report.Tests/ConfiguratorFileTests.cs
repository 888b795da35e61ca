using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using LorreVex.Report.API.Application.GroupingResultData;
using LorreVex.Report.API.Application.PreviewData;
using LorreVex.Report.API.DTO;
using Utf8Json.Resolvers;

namespace LorreVex.Report.Tests;

/// <summary>
/// Import of a configurator file and its export, through the web API.
/// </summary>
[Collection(ReportServiceCollection.Name)]
public class ConfiguratorFileTests(ReportServiceFixture service)
{
    /// <summary>
    /// Shared by all tests; each one changes a parsed copy, never this array.
    /// </summary>
    private static readonly byte[] Configurator = File.ReadAllBytes(ReportServiceFixture.DataPath("configurator.json"));

    [Fact]
    public async Task ImportGivesTheIdOfTheNewConfiguratorFile()
    {
        // The second argument is a grouping result file name; tests that need no grouping result
        // pass null.
        var response = await service.ImportAsync(Configurator, "grouping_result.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.NotEqual(Guid.Empty, await response.Content.ReadFromJsonAsync<Guid>());
    }

    [Fact]
    public async Task FileOfANewerVersionIsRefused()
    {
        // This relies on the sample holding its version as the exact text "1.7.0"; otherwise
        // nothing is replaced and the import would not be newer.
        var newer = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(Configurator).Replace("\"1.7.0\"", "\"2.0.0\""));

        var response = await service.ImportAsync(newer, null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task ExportGivesBackWhatWasImported()
    {
        var id = await (await service.ImportAsync(Configurator, "grouping_result.json")).Content.ReadFromJsonAsync<Guid>();
        var client = service.CreateClient();

        // Both exports are looked up by the id of the configurator file.
        var configurator = await client.GetAsync($"api/v1/report/configuratorFiles/export?configuratorFileId={id}");
        var groupingResult = await client.GetAsync($"api/v1/report/groupingResultFiles/export?configuratorFileId={id}");

        Assert.Equal("configurator.json", configurator.Content.Headers.ContentDisposition?.FileName);
        Assert.Equal("grouping_result.json", groupingResult.Content.Headers.ContentDisposition?.FileName);
        var expected = await Read<PreviewData>(File.OpenRead(ReportServiceFixture.DataPath("configurator.json")));
        // The files are compared as read data with list order ignored, not byte for byte, so
        // formatting and order may differ.
        Assert.True(expected.DeepEquals(await Read<PreviewData>(await configurator.Content.ReadAsStreamAsync()), ignoreOrder: true));
        var expectedGrouping = await Read<GroupingResultData>(File.OpenRead(ReportServiceFixture.DataPath("grouping_result.json")));
        Assert.True(expectedGrouping.DeepEquals(await Read<GroupingResultData>(await groupingResult.Content.ReadAsStreamAsync()), ignoreOrder: true));
    }

    [Fact]
    public async Task ResultsWithAnUnsetSideAreImportedAndExportedAgain()
    {
        var file = JsonNode.Parse(Configurator);
        // One side of a geometry difference and one side of a brep attribute result are removed;
        // the export must give them back just as unset.
        file["geomDiffResults"][0].AsObject().Remove("commonProperty");
        file["brepAttrResults"][0].AsObject().Remove("secondProperty");
        var content = Encoding.UTF8.GetBytes(file.ToJsonString());

        var response = await service.ImportAsync(content, null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var exported = await service.CreateClient().GetStreamAsync($"api/v1/report/configuratorFiles/export?configuratorFileId={await response.Content.ReadFromJsonAsync<Guid>()}");
        Assert.True((await Read<PreviewData>(new MemoryStream(content))).DeepEquals(await Read<PreviewData>(exported), ignoreOrder: true));
    }

    /// <summary>
    /// A file older than 1.6 lists no one-sided pairs: the import makes them, each with the
    /// instance of its own side, and the export gives them ids that import again.
    /// </summary>
    [Fact]
    public async Task AnOlderFileGetsOneSidedPairsOfItsOwnSideAndItsExportImportsAgain()
    {
        var file = JsonNode.Parse(Configurator);
        file["version"] = "1.5.0";
        // Every pair that lacks either side is dropped, as in a file older than 1.6.
        file["instancePairs"] = new JsonArray(file["instancePairs"].AsArray().Where(x => x["firstInstanceAliasIndex"] != null && x["secondInstanceAliasIndex"] != null).Select(x => x.DeepClone()).ToArray());
        var client = service.CreateClient();

        var id = await (await service.ImportAsync(Encoding.UTF8.GetBytes(file.ToJsonString()), null)).Content.ReadFromJsonAsync<Guid>();

        var instances = JsonNode.Parse(await client.GetStringAsync($"api/v1/report/instanceSummaries/{id}")).AsArray();
        // Ordinal order puts the row with an empty first id first; B-I1 is only in the second
        // file, and A-I1 only in the first.
        Assert.Equal(new[] { ":B-I1:TargetOnly", "A-I0:B-I0:Diff", "A-I1::SourceOnly" },
            instances.Select(x => $"{x["firstInstanceEnfId"]}:{x["secondInstanceEnfId"]}:{x["result"]}").Order(StringComparer.Ordinal));
        var exported = await client.GetByteArrayAsync($"api/v1/report/configuratorFiles/export?configuratorFileId={id}");
        // Only the status is checked: the ids the export gave the made pairs must be accepted by
        // the import.
        Assert.Equal(HttpStatusCode.OK, (await service.ImportAsync(exported, null)).StatusCode);
    }

    [Fact]
    public async Task ExportOfAnUnknownFileIsNotFound()
    {
        // A fresh random id matches no stored file.
        var response = await service.CreateClient().GetAsync($"api/v1/report/configuratorFiles/export?configuratorFileId={Guid.NewGuid()}");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    /// <summary>
    /// The import builds the summary tables from the stored pairs: a component pair counts as
    /// different when one of its element pairs differs, and a one-sided pair keeps its side.
    /// </summary>
    [Fact]
    public async Task ImportBuildsTheComponentSummaries()
    {
        var id = await (await service.ImportAsync(Configurator, "grouping_result.json")).Content.ReadFromJsonAsync<Guid>();

        var summaries = await service.CreateClient().GetFromJsonAsync<List<ComponentSummary>>($"api/v1/report/componentSummaries/{id}");

        Assert.Equal(new[] { ":B-C2:TargetOnly", "A-C1:B-C1:Diff", "A-C2::SourceOnly" },
            summaries!.Select(x => $"{x.FirstComponentEnfId}:{x.SecondComponentEnfId}:{x.Result}").Order(StringComparer.Ordinal));
        var pipe = summaries.Single(x => x.FirstComponentEnfId == "A-C1").TypeSummaries.Single(x => x.ElementType == "Pipe");
        // In the pump pair the inlet pipe is the same and the outlet pipe differs, so (1, 1).
        Assert.Equal((1, 1), (pipe.Same, pipe.Diff));
    }

    [Fact]
    public async Task AComponentPairWithoutElementPairsDiffersByItsBrepAttributeResults()
    {
        var file = JsonNode.Parse(Configurator);
        // All element pairs of pump A-C1 are removed, so only its brep attribute result, red
        // against blue, can make it differ.
        file["elementPairs"] = new JsonArray(file["elementPairs"].AsArray().Where(x => (string)x["componentPairFirstEnfid"] != "A-C1").Select(x => x.DeepClone()).ToArray());
        var id = await (await service.ImportAsync(Encoding.UTF8.GetBytes(file.ToJsonString()), null)).Content.ReadFromJsonAsync<Guid>();

        var summaries = await service.CreateClient().GetFromJsonAsync<List<ComponentSummary>>($"api/v1/report/componentSummaries/{id}");

        Assert.Equal("Diff", summaries!.Single(x => x.FirstComponentEnfId == "A-C1").Result);
    }

    private static async Task<T> Read<T>(Stream stream)
    {
        await using (stream)
        {
            // Both sides are read with the same resolver, so how they are read cannot make them
            // unequal.
            return await Utf8Json.JsonSerializer.DeserializeAsync<T>(stream, StandardResolver.CamelCase);
        }
    }
}
