/*
 * Tests the project-file workflow against the Setting and Report services, which run as separate
 * processes shared through TwoServicesFixture. ProjectZip builds a zip in memory from sample
 * files, Import posts it as a form, and ImportProject checks for 200 and parses the project JSON.
 * The ids in that JSON (configuratorFileId, configuration id, the nested draft id and
 * previewMasterId) feed Export, Update and the report queries, so a test must import before it
 * exports or updates. One test calls the validator executor directly instead of going through a
 * service.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Report.Tests;

/// <summary>
/// Sharing this collection lets xUnit start both service processes once for all its tests and run
/// those tests one after another.
/// </summary>
[Collection(TwoServicesCollection.Name)]
public class ProjectFileTests(TwoServicesFixture services)
{
    /// <summary>
    /// This path is relative to the Report client's base address, which TwoServicesFixture ends
    /// with a slash.
    /// </summary>
    private const string Report = "api/v1/report";

    /// <summary>
    /// A project zip made of the Report's sample files and the Setting's sample table, with the
    /// given files replaced or, for a null content, left out.
    /// </summary>
    private static byte[] ProjectZip(params (string Name, string Content)[] changes)
    {
        // The keys become the zip entry names. A change whose name matches a key replaces that
        // sample, and any other name, such as index.json, adds a new entry. The table is read from
        // the Setting tests' data folder under RepositoryRoot, and the Ruby and parameter files
        // are small inline texts.
        var files = new Dictionary<string, byte[]>
        {
            ["configurator.json"] = File.ReadAllBytes(ReportServiceFixture.DataPath("configurator.json")),
            ["grouping_result.json"] = File.ReadAllBytes(ReportServiceFixture.DataPath("grouping_result.json")),
            ["customize_table.csv"] = File.ReadAllBytes(Path.Combine(TwoServicesFixture.RepositoryRoot, "tests", "LorreVex.Setting.Tests", "Data", "customize_table.csv")),
            ["customize_utility.rb"] = Encoding.UTF8.GetBytes("def pipes(kind)\nend\n"),
            ["cadvalidator.prm"] = Encoding.UTF8.GetBytes("[GEOMDIFF]\nLevel=2\n"),
        };
        // Changes apply in the order given, so a later change to the same name wins.
        foreach (var (name, content) in changes)
        {
            // Remove on a name that is not present does nothing, so leaving out an absent file is
            // harmless.
            if (content == null) { files.Remove(name); } else { files[name] = Encoding.UTF8.GetBytes(content); }
        }

        // leaveOpen is true so the MemoryStream stays usable after the archive is disposed.
        using var zip = new MemoryStream();
        // Disposing the archive writes the zip's central directory, so ToArray must run after this
        // block closes or the bytes would not form a complete zip.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var (name, content) in files)
            {
                // In Create mode only one entry stream may be open at a time, so each stream is
                // disposed before the next CreateEntry.
                using var entry = archive.CreateEntry(name).Open();
                entry.Write(content);
            }
        }

        return zip.ToArray();
    }

    /// <summary>
    /// Returns the status and raw body without asserting on them, so tests can check refusals such
    /// as the version error.
    /// </summary>
    private async Task<(HttpStatusCode Status, string Body)> Import(byte[] zip)
    {
        using var form = new MultipartFormDataContent { { new ByteArrayContent(zip), "file", "projectFile.zip" } };
        var response = await services.Report.PostAsync($"{Report}/projectFile/import?name=project&comment=test", form);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Asserting OK before parsing makes a refused import fail here with its status instead of as a
    /// JSON parse error.
    /// </summary>
    private async Task<JsonNode> ImportProject(params (string Name, string Content)[] changes)
    {
        var (status, body) = await Import(ProjectZip(changes));
        Assert.Equal(HttpStatusCode.OK, status);
        return JsonNode.Parse(body);
    }

    /// <summary>
    /// Builds the export query from the imported project's ids; the draft id is nested under
    /// configuration.validationSettingDraft.
    /// </summary>
    private async Task<Dictionary<string, string>> Export(JsonNode project)
    {
        var configuration = project["configuration"];
        var response = await services.Report.GetAsync($"{Report}/projectFile/export?configuratorFileId={project["configuratorFileId"]}" +
            $"&configurationId={configuration["id"]}&validationSettingDraftId={configuration["validationSettingDraft"]["id"]}&previewUpdated=true");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var archive = new ZipArchive(await response.Content.ReadAsStreamAsync());
        // Reading every entry as text keyed by its full name lets the round-trip test pass the
        // export straight back to ProjectZip as changes.
        return archive.Entries.ToDictionary(x => x.FullName, x => new StreamReader(x.Open()).ReadToEnd());
    }

    /// <summary>
    /// Posts with no body to rebuild the preview named by previewMasterId. The bool is interpolated
    /// into the query as True or False. The JSON string in the answer is used later as a
    /// configurator file id.
    /// </summary>
    private async Task<string> Update(JsonNode project, bool force = false)
    {
        var configuration = project["configuration"];
        var response = await services.Report.PostAsync($"{Report}/configuratorFiles/update/{project["previewMasterId"]}?settingServiceConfigurationId={configuration["id"]}" +
            $"&validationSettingDraftId={configuration["validationSettingDraft"]["id"]}&force={force}", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<string>();
    }

    /// <summary>
    /// GetStringAsync throws on a non-success status, so a failing query shows up as an exception
    /// rather than a parse error.
    /// </summary>
    private async Task<JsonNode> Get(string url) => JsonNode.Parse(await services.Report.GetStringAsync(url));

    [Fact]
    public async Task AProjectFileImportsTheSettingsAndTheConfiguratorFileAsAPreview()
    {
        var project = await ImportProject();

        var draft = project["configuration"]["validationSettingDraft"];
        // The built zip has no index.json, and the import reports metadata version 1.0.0 with
        // draft base version 1; the tuple checks both in one assertion.
        Assert.Equal((1, "1.0.0"), ((int)draft["baseVersion"], (string)project["metadata"]["version"]));
        // The configuration must appear in the Setting service's list, which shows that the import
        // passed the settings on to the other process.
        var settings = JsonNode.Parse(await services.Setting.GetStringAsync("api/v1/settings/configurations")).AsArray();
        Assert.Contains(settings, x => (string)x["id"] == (string)project["configuration"]["id"]);
        // Non-empty component summaries show that the configurator file was imported into the
        // Report service.
        Assert.NotEmpty((await Get($"{Report}/componentSummaries/{project["configuratorFileId"]}")).AsArray());
    }

    [Fact]
    public async Task AProjectFileOfANewerVersionIsRefusedWithItsVersion()
    {
        // Only this test adds an index.json, here declaring version 2.0.
        var (status, body) = await Import(ProjectZip(("index.json", "{\"version\":\"2.0\",\"previewUpdated\":true}")));

        Assert.Equal((HttpStatusCode.BadRequest, "Incompatible version 2.0"), (status, body));
    }

    [Fact]
    public async Task AnExportedProjectFileImportsAgainAndCarriesTheParameterFileOnlyWhenThereIsOne()
    {
        // One project is exported with every sample file, and one is exported after
        // cadvalidator.prm is dropped from the import.
        var exported = await Export(await ImportProject());
        var withoutParameterFile = await Export(await ImportProject(("cadvalidator.prm", null)));

        // The export holds all five imported files plus an index.json that the imported zip did
        // not have.
        Assert.Equal(new[] { "cadvalidator.prm", "configurator.json", "customize_table.csv", "customize_utility.rb", "grouping_result.json", "index.json" }, exported.Keys.Order());
        // The export writes version 1.7.0, although the same sample imported without an index.json
        // reports 1.0.0.
        Assert.Equal("1.7.0", (string)JsonNode.Parse(exported["index.json"])["version"]);
        Assert.DoesNotContain("cadvalidator.prm", withoutParameterFile.Keys);
        // Passing the exported map back as changes replaces every sample file and adds index.json,
        // so the re-imported project reports 1.7.0.
        var again = await ImportProject(exported.Select(x => (x.Key, x.Value)).ToArray());
        Assert.Equal("1.7.0", (string)again["metadata"]["version"]);
    }

    /// <summary>
    /// A run cancelled before the tool starts ends as a failed run of the tool, which is stopped
    /// before it writes anything.
    /// </summary>
    [Fact]
    public async Task AValidatorRunCancelledBeforeItStartsIsStopped()
    {
        var work = Directory.CreateTempSubdirectory().FullName;
        // A provider holding only logging is enough to construct the executor here.
        var provider = new ServiceCollection().AddLogging().BuildServiceProvider();
        var output = Path.Combine(work, "output.json");

        // The token is created already cancelled. Record.ExceptionAsync captures the exception
        // instead of failing the test. If nothing is thrown, error is null, and the StartsWith
        // check below fails.
        var error = await Record.ExceptionAsync(() => new LorreVex.Report.API.Application.CadValidatorExecutor(provider).UpdatePreview(
            Path.Combine(TwoServicesFixture.RepositoryRoot, "stubs", "cadvalidator"), work, work, ReportServiceFixture.DataPath("configurator.json"),
            output, Path.Combine(work, "grouping.json"), new CancellationToken(true)));

        Assert.StartsWith("cadvalidator failed", error?.Message);
        Assert.False(File.Exists(output));
        Directory.Delete(work, true);
    }

    [Fact]
    public async Task UpdatingAPreviewRunsTheValidatorOnTheChangedSettingsOnceARevision()
    {
        var project = await ImportProject();
        var draftId = (string)project["configuration"]["validationSettingDraft"]["id"];
        // Disables comparing Length for Pipe in the draft, then adds a new draft revision, so the
        // next update sees changed settings.
        await services.Setting.PutAsJsonAsync("api/v1/settings/validation/draft/comparingSettings/disable", new { draftId, typeKey = "Pipe", propertyKeys = new[] { "Length" } });
        await services.Setting.PutAsync($"api/v1/settings/draft/{draftId}/revision", null);

        // Two plain updates are made on the same revision, then one forced update.
        var updated = await Update(project);
        var again = await Update(project);
        var forced = await Update(project, force: true);

        // A second update on an unchanged revision returns the same configurator file id, so the
        // validator is not run again.
        Assert.Equal(updated, again);
        // Forcing the update reruns the validator and yields a new id.
        Assert.NotEqual(updated, forced);
        var file = await Get($"{Report}/configuratorFiles/export?configuratorFileId={updated}");
        // A-E1 is the inlet pipe of the sample.
        var inlet = file["elementPairs"].AsArray().Single(x => (string)x["firstElementEnfid"] == "A-E1");
        // Its Length is reported NotCompare because comparing Length for Pipe was disabled above.
        Assert.Equal("NotCompare", (string)inlet["propertyResults"].AsArray().Single(x => (string)x["key"] == "Length")["result"]);
        // The tuples sort by element type first. Valve comes back with an empty execution type.
        Assert.Equal(new[] { ("Component", "compare"), ("Pipe", "compare"), ("Valve", "") }, file["elementTypeSettings"].AsArray().Select(x => ((string)x["elementType"], (string)x["executionType"])).Order());
    }

    [Fact]
    public async Task MappingScoresComeFromBothSidesAndTheMappingSettingsOfTheirType()
    {
        var project = await ImportProject();
        var fileId = project["configuratorFileId"];
        var configurationId = project["configuration"]["id"];
        // Finds the pump pair by name, then its outlet pipe pair among the Pipe element summaries.
        var pump = (await Get($"{Report}/componentSummaries/{fileId}")).AsArray().Single(x => (string)x["firstComponentName"] == "Pump");
        var outlet = (await Get($"{Report}/elementSummaries/{fileId}?firstComponentId={pump["firstComponentId"]}&secondComponentId={pump["secondComponentId"]}&elementType=Pipe"))
            .AsArray().Single(x => (string)x["firstElementName"] == "Outlet pipe");

        var elementScores = (await Get($"{Report}/elementMappingScores/{fileId}?firstElementId={outlet["firstElementId"]}&secondElementId={outlet["secondElementId"]}&configurationId={configurationId}")).AsArray();
        var componentScores = (await Get($"{Report}/componentMappingScores/{fileId}?firstComponentId={pump["firstComponentId"]}&secondComponentId={pump["secondComponentId"]}&configurationId={configurationId}")).AsArray();

        // The outlet diameters differ (3 against 4) and score 0.75, while the identical names
        // score 1.0.
        Assert.Equal(0.75, (double)elementScores.Single(x => (string)x["propertyKey"] == "Diameter")["score"]);
        Assert.Equal(1.0, (double)elementScores.Single(x => (string)x["propertyKey"] == "Name")["score"]);
        var boundingBox = componentScores.Single(x => (string)x["propertyKey"] == "BoundingBox");
        // A missing or null score node casts to a null double, so the tuple states that
        // BoundingBox was neither calculated nor scored.
        Assert.Equal((false, null), ((bool)boundingBox["isCalculated"], (double?)boundingBox["score"]));
        Assert.True((bool)componentScores.Single(x => (string)x["propertyKey"] == "Name")["isCalculated"]);
    }
}
