/*
 * Checks the program's two entries. The first is the web root, requested through the in-process
 * service. The second is batch mode, run by invoking the assembly's entry point with command-line
 * arguments. The cache test compares each script the batch writes with the live endpoint's answer
 * for an import of the same file, after Rows replaces GUIDs and sorts rows.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using LorreVex.Share.Utils;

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
        // The test client follows redirects, so RequestMessage holds the final URI.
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

            // -i names the input, -o the output and -g the grouping result output; success exits
            // with 0.
            Assert.Equal(0, RunProgram("-i", ReportServiceFixture.DataPath("configurator.json"), "-o", configurator, "-g", groupingResult));
            // The check expects compact JSON with no space after the colon.
            Assert.Contains("\"version\":\"1.7.0\"", File.ReadAllText(configurator));
            Assert.True(File.Exists(groupingResult));

            // A missing input file must give a non-zero exit code.
            Assert.NotEqual(0, RunProgram("-i", Path.Combine(folder, "missing.json"), "-o", configurator, "-g", groupingResult));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The cache form writes one script per query, holding what the endpoint answers for the same
    /// file (ids aside, since the batch imports into a database of its own).
    /// </summary>
    [Fact]
    public async Task BatchWritesThePresenterCache()
    {
        var folder = Directory.CreateTempSubdirectory("report-cache-").FullName;
        try
        {
            // With only -o set to a folder, the batch writes the cache scripts into that folder.
            Assert.Equal(0, RunProgram("-i", ReportServiceFixture.DataPath("configurator.json"), "-o", folder));
            // The same file is imported into the web service, without a grouping result, to get
            // answers to compare against.
            var id = await (await service.ImportAsync(File.ReadAllBytes(ReportServiceFixture.DataPath("configurator.json")), null)).Content.ReadFromJsonAsync<Guid>();
            var client = service.CreateClient();

            foreach (var (name, prefix) in new[]
            {
                ("componentSummaries", "CV_COMPONENT_SUMMARIES_CACHE="), ("elementSummaries", "CV_ELEMENT_SUMMARIES_CACHE="),
                ("instanceSummaries", "CV_INSTANCE_SUMMARIES_CACHE="), ("compareResults", "CV_COMPARE_RESULTS_CACHE="),
                ("instanceCompareResults", "CV_INSTANCE_COMPARE_RESULTS_CACHE="), ("geomDiffResults", "CV_GEOM_DIFF_RESULTS_CACHE="),
                ("brepAttrResults", "CV_BREP_ATTR_RESULTS_CACHE="), ("integratedResults", "CV_INTEGRATED_RESULTS_CACHE="),
            })
            {
                var cache = File.ReadAllText(BatchFuncs.GetCacheJsPath(folder, name));
                Assert.StartsWith(prefix, cache);
                // The range drops the prefix so that only the JSON after it is compared.
                Assert.Equal(Rows(await client.GetStringAsync($"api/v1/report/{name}/{id}")), Rows(cache[prefix.Length..]));
            }
            Assert.StartsWith("CV_INFORMATION_CACHE={\"firstCadModel\":{\"cadFile\":\"pump_rev1.cad\"", File.ReadAllText(BatchFuncs.GetCacheJsPath(folder, "information")));

            // In this form, a missing input exits with exactly 1.
            Assert.Equal(1, RunProgram("-i", Path.Combine(folder, "missing.json"), "-o", folder));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private static IEnumerable<string> Rows(string json)
    {
        // Every 8-4-4-4-12 hex GUID becomes "id", so rows from the two separate databases compare
        // equal.
        var withoutIds = Regex.Replace(json, "[0-9A-Fa-f]{8}(-[0-9A-Fa-f]{4}){3}-[0-9A-Fa-f]{12}", "id");
        // Each array element is reserialized compactly and the rows are sorted ordinally, so
        // neither order nor whitespace affects the comparison.
        return JsonNode.Parse(withoutIds)!.AsArray().Select(x => x!.ToJsonString()).Order(StringComparer.Ordinal).ToList();
    }

    private static int RunProgram(params string[] args)
    {
        // Invokes Main through reflection in this process, with the args array wrapped as its
        // single parameter; the exit code is unboxed as an int.
        return (int)typeof(Program).Assembly.EntryPoint!.Invoke(null, new object[] { args })!;
    }
}
