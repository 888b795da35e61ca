/*
 * Checks the report query endpoints of the Report service, which ReportServiceFixture hosts
 * in-process. Each test imports the sample configurator and grouping result through ImportAsync
 * and uses the returned Guid as the file id. It then queries paths under api/v1/report/ through
 * Get. PumpAsync and OutletPipeAsync find the pump component pair and the outlet pipe pair by
 * their first-side enf ids, which supplies the ids later queries need. Rows are flattened into
 * colon-joined strings and sorted, so one equality checks an unordered set of results. Queries
 * missing a side or given an empty type are checked for a 400 answer.
 */
using System.Net;
using System.Net.Http.Json;
using LorreVex.Report.API.DTO;

namespace LorreVex.Report.Tests;

/// <summary>
/// The report query endpoints on the imported sample: pump A-C1 against B-C1 with the inlet pipes
/// alike, the outlet pipes differing in diameter (3 against 4) and a check valve only in the first;
/// bracket A-C2 only in the first, cover B-C2 only in the second.
/// </summary>
[Collection(ReportServiceCollection.Name)]
public class ReportQueryTests(ReportServiceFixture service)
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own client over the shared
    /// service.
    /// </summary>
    private readonly HttpClient _client = service.CreateClient();

    [Fact]
    public async Task SummariesCountTheSampleResults()
    {
        // Each test imports the sample itself rather than relying on another test's import.
        var id = await ImportAsync();

        // Element pairs of one-sided component pairs are left out of the type summaries.
        Assert.Equal(new[] { "Pipe:1:1:0:0", "Valve:0:0:1:0" }, (await Get<List<TypeSummary>>($"elementTypeSummaries/{id}"))
            .Select(x => $"{x.ElementType}:{x.Same}:{x.Diff}:{x.SourceOnly}:{x.TargetOnly}").Order());
        Assert.Contains("Pipe:Geometry:3:1", (await Get<List<CategorySummary>>($"categorySummaries/{id}")).Select(x => $"{x.ElementType}:{x.Category}:{x.Same}:{x.Diff}"));
        // Assert.Single both checks that there is exactly one row and returns it.
        var geomDiff = Assert.Single(await Get<List<GeomDiffComponentSummary>>($"geomDiffComponentSummaries/{id}"));
        Assert.Equal("A-C1:B-C1:Shape:1", $"{geomDiff.FirstComponentEnfId}:{geomDiff.SecondComponentEnfId}:{geomDiff.GeomDiffTypeSummaries.Single().GeomDiffType}:{geomDiff.GeomDiffTypeSummaries.Single().Diff}");
        // The top instances differ because their components do.
        Assert.Equal(new[] { ":B-I1:TargetOnly", "A-I0:B-I0:Diff", "A-I1::SourceOnly" }, (await Get<List<InstanceSummary>>($"instanceSummaries/{id}"))
            .Select(x => $"{x.FirstInstanceEnfId}:{x.SecondInstanceEnfId}:{x.Result}").Order(StringComparer.Ordinal));
        var pump = await PumpAsync(id);
        // The inlet A-E1 matches, while the outlet A-E2 differs in diameter.
        Assert.Equal(new[] { "A-E1:Same", "A-E2:Diff" }, (await Get<List<ElementSummary>>($"elementSummaries/{id}?firstComponentId={pump.FirstComponentId}&secondComponentId={pump.SecondComponentId}&elementType=Pipe"))
            .Select(x => $"{x.FirstElementEnfId}:{x.Result}").Order());
    }

    [Fact]
    public async Task MappingGivesTheValuesOfBothSides()
    {
        var id = await ImportAsync();
        var pump = await PumpAsync(id);
        var outlet = await OutletPipeAsync(id);

        var components = await Get<List<MappingResult>>($"componentMappingResults/{id}?firstComponentId={pump.FirstComponentId}&secondComponentId={pump.SecondComponentId}");
        Assert.Contains("Name:Pump:Pump", components.Select(x => $"{x.PropertyKey}:{x.FirstValue}:{x.SecondValue}"));
        // Mapping properties are queried by one component id alone.
        Assert.Contains("ComponentType:Assembly", (await Get<List<Property>>($"componentMappingProperties/{pump.FirstComponentId}")).Select(x => $"{x.PropertyKey}:{x.Value}"));
        var elements = await Get<List<MappingResult>>($"elementMappingResults/{id}?firstElementId={outlet.FirstElementId}&secondElementId={outlet.SecondElementId}");
        // Display values carry the unit, while compareResults below gives the raw numbers.
        Assert.Equal(new[] { "Diameter:3 mm:4 mm", "Length:10 mm:10 mm", "Name:Outlet pipe:Outlet pipe" },
            elements.Select(x => $"{x.PropertyKey}:{x.FirstDisplayValue}:{x.SecondDisplayValue}").Order());

        // The component query lacks secondComponentId and the element query lacks firstElementId;
        // each gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync($"api/v1/report/componentMappingResults/{id}?firstComponentId={pump.FirstComponentId}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync($"api/v1/report/elementMappingResults/{id}?secondElementId={outlet.SecondElementId}")).StatusCode);
    }

    [Fact]
    public async Task ResultsGiveTheComparisonsOfTheSample()
    {
        var id = await ImportAsync();
        var pump = await PumpAsync(id);
        var outlet = await OutletPipeAsync(id);

        // Counts rows of each result type across the whole file.
        Assert.Equal(new[] { "BrepAttr:1", "Component:3", "Element:5", "GeomDiff:1", "Instance:3" }, (await Get<List<IntegratedResult>>($"integratedResults/{id}"))
            .GroupBy(x => x.ResultType).Select(x => $"{x.Key}:{x.Count()}").Order());
        Assert.Equal(new[] { "Diameter:3:4:Diff", "Length:10:10:Same", "Name:Outlet pipe:Outlet pipe:Same" },
            (await Get<List<CompareResult>>($"compareResults/{id}?firstElementId={outlet.FirstElementId}&secondElementId={outlet.SecondElementId}"))
            .Select(x => $"{x.PropertyKey}:{x.FirstValue}:{x.SecondValue}:{x.Result}").Order());
        // Ordinal order again sorts ':Cover' ahead of 'Bracket' and 'Pump'.
        Assert.Equal(new[] { ":Cover:TargetOnly", "Bracket::SourceOnly", "Pump:Pump:Same" }, (await Get<List<InstanceCompareResult>>($"instanceCompareResults/{id}"))
            .Select(x => $"{x.FirstValue}:{x.SecondValue}:{x.Result}").Order(StringComparer.Ordinal));
        var geomDiff = Assert.Single(await Get<List<GeomDiffResult>>($"geomDiffResults/{id}?firstComponentId={pump.FirstComponentId}&secondComponentId={pump.SecondComponentId}&geomDiffType=Shape"));
        // MaxDistCod is a comma-joined coordinate and PolygonInfo is semicolon-separated points.
        Assert.Equal(("25,1.5,1.5", "A-E2", "20,0,0;30,0,0;30,4,4;20,4,4"), (geomDiff.FirstProperty.MaxDistCod, geomDiff.FirstProperty.RelatedEnfIds.Single(), geomDiff.CommonProperty.PolygonInfo));
        var brepAttr = Assert.Single(await Get<List<BrepAttrResult>>($"brepAttrResults/{id}"));
        Assert.Equal("FaceColor:red:blue:Diff", $"{brepAttr.PropertyKey}:{brepAttr.FirstProperty.Values.Single()}:{brepAttr.SecondProperty.Values.Single()}:{brepAttr.Result}");
    }

    [Fact]
    public async Task ElementsAndPropertiesOfAComponent()
    {
        var id = await ImportAsync();
        var pump = await PumpAsync(id);

        // Elements of the first component only, so the check valve appears.
        var elements = await Get<List<Element>>($"elements/{pump.FirstComponentId}");
        Assert.Equal(new[] { "Check valve:Valve", "Inlet pipe:Pipe", "Outlet pipe:Pipe" }, elements.Select(x => $"{x.Name}:{x.ElementType}").Order());
        var properties = await Get<List<Property>>($"properties/{elements.Single(x => x.Name == "Outlet pipe").Id}");
        // The same property gives the raw value 3 and the display value 3 mm.
        Assert.Contains("Diameter:3:3 mm:Real:Geometry", properties.Select(x => $"{x.PropertyKey}:{x.Value}:{x.DisplayValue}:{x.ValueType}:{x.Category}"));
    }

    [Fact]
    public async Task GroupingTellsWhetherAPropertyPutTwoElementsInOneGroup()
    {
        var id = await ImportAsync();
        // Without component ids, the Pipe summaries span the whole file.
        var summaries = await Get<List<ElementSummary>>($"elementSummaries/{id}?elementType=Pipe");
        var inlet = summaries.Single(x => x.FirstElementEnfId == "A-E1");
        var outlet = summaries.Single(x => x.FirstElementEnfId == "A-E2");

        // The inlet's own pair shares a Diameter group, but its first element crossed with the
        // outlet's second element does not.
        var paired = Assert.Single(await Get<List<GroupingResultProperty>>($"groupingResults/properties/{id}?elementType=Pipe&firstId={inlet.FirstElementId}&secondId={inlet.SecondElementId}"));
        var crossed = Assert.Single(await Get<List<GroupingResultProperty>>($"groupingResults/properties/{id}?elementType=Pipe&firstId={inlet.FirstElementId}&secondId={outlet.SecondElementId}"));
        Assert.Equal(("Diameter", true, false), (paired.PropertyKey, paired.InSameGroup, crossed.InSameGroup));

        // An empty elementType is refused with 400.
        var empty = await _client.GetAsync($"api/v1/report/groupingResults/properties/{id}?elementType=&firstId={inlet.FirstElementId}&secondId={inlet.SecondElementId}");
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task ElementTypeSettingsOfTheFile()
    {
        var id = await ImportAsync();

        Assert.Equal(new[] { "Pipe:True", "Valve:True" }, (await Get<List<ElementTypeSetting>>($"elementTypeSettings/{id}")).Select(x => $"{x.ElementType}:{x.IsEnabled}").Order());
    }

    private async Task<Guid> ImportAsync()
    {
        // Naming the grouping result file gives the grouping queries data to work on. The body is
        // the new file id as a JSON Guid.
        var response = await service.ImportAsync(File.ReadAllBytes(ReportServiceFixture.DataPath("configurator.json")), "grouping_result.json");
        return await response.Content.ReadFromJsonAsync<Guid>();
    }

    private async Task<T> Get<T>(string path)
    {
        // GetFromJsonAsync throws on a non-success status, and the null-forgiving operator covers
        // its nullable result type.
        return (await _client.GetFromJsonAsync<T>("api/v1/report/" + path))!;
    }

    private async Task<ComponentSummary> PumpAsync(Guid id)
    {
        // Single throws unless A-C1 appears exactly once.
        return (await Get<List<ComponentSummary>>($"componentSummaries/{id}")).Single(x => x.FirstComponentEnfId == "A-C1");
    }

    private async Task<ElementSummary> OutletPipeAsync(Guid id)
    {
        return (await Get<List<ElementSummary>>($"elementSummaries/{id}")).Single(x => x.FirstElementEnfId == "A-E2");
    }
}
