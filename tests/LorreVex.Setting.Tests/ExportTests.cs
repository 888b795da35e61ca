/*
 * Integration tests of exporting a configuration as a zip holding customize_table.csv and
 * customize_utility.rb, taken either from a fixed version or from a draft at a revision. They also
 * cover exporting the utility file alone and importing an exported table again. Unzip fetches an
 * export, checks for 200 and reads every entry into a string keyed by its name. Row then picks the
 * one table line for a type and property so its columns can be checked.
 */
using System.IO.Compression;
using System.Net;
using System.Text;

namespace LorreVex.Setting.Tests;

[Collection(SettingServiceCollection.Name)]
public class ExportTests(SettingServiceFixture service)
{
    private const string Settings = "api/v1/settings";
    private readonly HttpClient _client = service.CreateClient();

    private async Task<Dictionary<string, string>> Unzip(string url)
    {
        var response = await _client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var archive = new ZipArchive(await response.Content.ReadAsStreamAsync());
        return archive.Entries.ToDictionary(x => x.FullName, x => new StreamReader(x.Open()).ReadToEnd());
    }

    /// <summary>
    /// Single throws when no line, or more than one line, starts with the prefix, and that fails
    /// the test.
    /// </summary>
    private static string Row(string table, string start) => table.Split('\n').Single(x => x.StartsWith(start));

    [Fact]
    public async Task AVersionExportHoldsTheFixedSettingsAndADraftExportTheEdited()
    {
        var configuration = await _client.ImportSample();
        var draftId = (string)configuration["validationSettingDraft"]["id"];
        await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/mappingSettings",
            new { draftId, typeKey = "Pipe", propertyKey = "Diameter", weight = 7.5, mandatory = true, isEnabled = true });

        // Version 1 is the imported state, so the edit shows only in the draft export.
        var byVersion = await Unzip($"{Settings}/export/{configuration["id"]}?validationSettingVersion=1");
        var byDraft = await Unzip($"{Settings}/draft/export/{configuration["id"]}?validationSettingDraftId={draftId}");

        Assert.Equal(new[] { "customize_table.csv", "customize_utility.rb" }, byVersion.Keys);
        Assert.Contains(",yes,1.0,,,", Row(byVersion["customize_table.csv"], "Pipe,Diameter,"));
        // The draft row has 7.5 where the version row has 1.0, followed by yes where the version
        // row has an empty field.
        Assert.Contains(",yes,7.5,yes,,", Row(byDraft["customize_table.csv"], "Pipe,Diameter,"));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"{Settings}/export/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task ADraftExportReadsTheGivenRevision()
    {
        var configuration = await _client.ImportSample();
        var draftId = (string)configuration["validationSettingDraft"]["id"];
        await _client.Send(HttpMethod.Put, $"{Settings}/validation/draft/mappingSettings",
            new { draftId, typeKey = "Pipe", propertyKey = "Diameter", weight = 7.5, mandatory = true, isEnabled = true });
        await _client.Send(HttpMethod.Put, $"{Settings}/draft/{draftId}/revision", new { });

        // Revision 0 holds the state before the edit, and revision 1, added after it, holds the
        // edited weight.
        var revisionZero = await Unzip($"{Settings}/draft/export/{configuration["id"]}?validationSettingDraftId={draftId}&validationSettingDraftRevision=0");
        var revisionOne = await Unzip($"{Settings}/draft/export/{configuration["id"]}?validationSettingDraftId={draftId}&validationSettingDraftRevision=1");

        Assert.Contains(",yes,1.0,,,", Row(revisionZero["customize_table.csv"], "Pipe,Diameter,"));
        Assert.Contains(",yes,7.5,yes,,", Row(revisionOne["customize_table.csv"], "Pipe,Diameter,"));
    }

    [Fact]
    public async Task TheCustomizeUtilityIsExportedAlone()
    {
        using var zip = new MemoryStream();
        // Setting leaveOpen to true keeps the MemoryStream usable after the archive is disposed,
        // which is when the archive writes its central directory.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            // Each writer is disposed before the next entry is created, because a ZipArchive in
            // Create mode allows only one open entry at a time.
            await using (var table = new StreamWriter(archive.CreateEntry("customize_table.csv").Open())) { await table.WriteAsync(SettingApi.SampleTable); }
            await using (var utility = new StreamWriter(archive.CreateEntry("customize_utility.rb").Open())) { await utility.WriteAsync("def pipes(kind)\nend\n"); }
        }
        using var content = new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "file", "customize.zip" } };
        var configuration = System.Text.Json.Nodes.JsonNode.Parse(await (await _client.PostAsync($"{Settings}/import?name=zip&comment=", content)).Content.ReadAsStringAsync());

        // Only the utility file is answered, byte for byte as it was uploaded, under its own file
        // name.
        var response = await _client.GetAsync($"{Settings}/draft/exportCustomizeUtility/{configuration["id"]}");

        Assert.Equal("customize_utility.rb", response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("def pipes(kind)\nend\n", Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync()));
    }

    [Fact]
    public async Task AnExportedTableImportsAsAnEqualConfiguration()
    {
        var first = await _client.ImportSample();
        var exported = (await Unzip($"{Settings}/export/{first["id"]}"))["customize_table.csv"];

        // Importing the exported table and exporting it again must give identical text, so nothing
        // is lost or reshaped in the round trip.
        var (status, second) = await _client.Import(exported, "again");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(exported, (await Unzip($"{Settings}/export/{second["id"]}"))["customize_table.csv"]);
        Assert.Contains("pipes(kind: 2),tag_of(name)", exported);
        Assert.Contains("Internal,template_name,,,,10_20,", exported);
    }
}
