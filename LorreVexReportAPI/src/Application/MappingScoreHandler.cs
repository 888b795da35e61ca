/*
 * Computes mapping scores between two elements or two components by running the cadvalidator score
 * tool. Both public methods read the configurator file's validation draft, the property sets of
 * the two items keyed by PropertyKey, and the mapping logic snippets from the setting service,
 * then call CalculateMappingScores. That method writes pairElementsPropertyList.json, and for
 * elements elementMapFile.xml, into the work folder. It runs the tool through CadValidatorExecutor
 * with the host's stopping token and reads pairElementsScores.json back as the result.
 */
using LorreVex.Report.API.DTO;
using LorreVex.Report.API.Queries;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Utf8Json;
using Utf8Json.Resolvers;

namespace LorreVex.Report.API.Application;

public class MappingScoreHandler
{
    private readonly IHostApplicationLifetime _lifetime;
    private readonly IServiceProvider _serviceProvider;

    private readonly ILogger _logger;
    private readonly IConfiguratorFileQueries _queries;
    private readonly SettingServiceQueries _settingServiceQueries;

    public MappingScoreHandler(
        IHostApplicationLifetime lifetime,
        IServiceProvider serviceProvider,
        IConfiguratorFileQueries queries,
        SettingServiceQueries settingServiceQueries)
    {
        _lifetime = lifetime;
        _serviceProvider = serviceProvider;
        _logger = _serviceProvider.GetRequiredService<ILogger<MappingScoreHandler>>();
        _queries = queries;
        _settingServiceQueries = settingServiceQueries;
    }

    public async Task<IEnumerable<MappingScore>> GetElementMappingScores(
        Guid configuratorFileId,
        Guid firstElementId,
        Guid secondElementId,
        int? draftRevision,
        string workFolder,
        string asfalisModuleFolder,
        string settingServiceUrl
    )
    {
        // ドラフトID取得
        System.Data.Common.DbConnection? currentDbConnection = null;
        // Every query gets the same connection variable, which stays null here; the draft id found
        // is what the setting service is asked about.
        DTO.DraftRevision draft = await _queries.GetValidationDraftRevision(configuratorFileId, currentDbConnection);

        // Enough to get only the element type of the first element because the second element is the same type
        string elementType = await _queries.GetElementType(firstElementId, currentDbConnection);

        IEnumerable<ComponentSummary>? componentSummaries;
        // ToDictionary throws if two properties share a PropertyKey, so keys must be unique per
        // element; the two maps are later merged by key.
        Dictionary<string, Property> firstProperties = (await _queries.GetProperties(firstElementId, currentDbConnection)).ToDictionary(x => x.PropertyKey, x => x);
        Dictionary<string, Property> secondProperties = (await _queries.GetProperties(secondElementId, currentDbConnection)).ToDictionary(x => x.PropertyKey, x => x);
        // The snippets are requested for the first element's type and the given draftRevision,
        // which may be null.
        Dictionary<string, LogicSnippet> mappingSettingLogicSnippets = (await _settingServiceQueries.GetMappingSettingLogicSnippets(settingServiceUrl, draft.DraftId, draftRevision, elementType)).ToDictionary(x => x.PropertyKey, x => x);

        // Only element scoring passes component summaries, so only it writes an element map file.
        componentSummaries = await _queries.GetComponentSummaries(configuratorFileId, currentDbConnection);

        return await CalculateMappingScores(firstProperties, secondProperties, mappingSettingLogicSnippets, workFolder, asfalisModuleFolder, componentSummaries);
    }

    public async Task<IEnumerable<MappingScore>> GetComponentMappingScores(
        Guid configuratorFileId,
        Guid firstComponentId,
        Guid secondComponentId,
        int? draftRevision,
        string workFolder,
        string asfalisModuleFolder,
        string settingServiceUrl
    )
    {
        // ドラフトID取得
        System.Data.Common.DbConnection? currentDbConnection = null;
        DTO.DraftRevision draft = await _queries.GetValidationDraftRevision(configuratorFileId, currentDbConnection);

        Dictionary<string, Property> firstProperties = (await _queries.GetComponentMappingProperties(firstComponentId, currentDbConnection)).ToDictionary(
            x => x.PropertyKey, x => x);
        Dictionary<string, Property> secondProperties = (await _queries.GetComponentMappingProperties(secondComponentId, currentDbConnection)).ToDictionary(
            x => x.PropertyKey, x => x);

        // Component scoring asks for the snippets stored under the fixed type "Component" and
        // passes no summaries, so the tool runs without -e.
        Dictionary<string, LogicSnippet> mappingSettingLogicSnippets = (
            await _settingServiceQueries.GetMappingSettingLogicSnippets(settingServiceUrl, draft.DraftId, draftRevision, "Component")).ToDictionary(x => x.PropertyKey, x => x);

        return await CalculateMappingScores(firstProperties, secondProperties, mappingSettingLogicSnippets, workFolder, asfalisModuleFolder, null);
    }

    private async Task<IEnumerable<MappingScore>> CalculateMappingScores(
        Dictionary<string, Property> firstProperties,
        Dictionary<string, Property> secondProperties,
        Dictionary<string, LogicSnippet> mappingSettingLogicSnippets,
        string workFolder,
        string asfalisModuleFolder,
        IEnumerable<ComponentSummary>? componentSummaries = null
    )
    {
        // Fixed file names mean each call replaces the inputs and outputs of the previous call in
        // the same work folder.
        var pairElementsPropertyListPath = Path.Combine(workFolder, "pairElementsPropertyList.json");
        string? elementMapFilePath = null;
        var pairElementsScoresPath = Path.Combine(workFolder, "pairElementsScores.json");
        await CreatePairElementsPropertyList(firstProperties, secondProperties, mappingSettingLogicSnippets, pairElementsPropertyListPath);

        if (componentSummaries != null)
        {
            elementMapFilePath = Path.Combine(workFolder, "elementMapFile.xml");
            CreateElementMapFile(componentSummaries, elementMapFilePath);
        }

        // スコア計算実行
        var executor = new CadValidatorExecutor(_serviceProvider);
        // ApplicationStopping kills the tool on host shutdown; a non-zero exit code throws here,
        // so the scores file is read only after a successful run.
        await executor.CalculateScoresForPairElements(
            asfalisModuleFolder, workFolder,
            pairElementsPropertyListPath, pairElementsScoresPath,
            elementMapFilePath, _lifetime.ApplicationStopping);

        using (var stream = System.IO.File.Open(pairElementsScoresPath, FileMode.Open, FileAccess.Read))
        {
            // The tool's output is read as camelCase JSON into MappingScore items.
            return await JsonSerializer.DeserializeAsync<IEnumerable<MappingScore>>(stream, StandardResolver.CamelCase);
        }
    }

    private async Task CreatePairElementsPropertyList(
        Dictionary<string, Property> firstProperties,
        Dictionary<string, Property> secondProperties,
        Dictionary<string, LogicSnippet> mappingSettingLogicSnippets,
        string pairElementsPropertyListPath
    )
    {
        var propertyList = new List<PairElementsProperty>();
        // Keys of both sides are merged without duplicates, so a property found on only one side
        // still gets an entry, with the other value null.
        foreach (var key in firstProperties.Keys.Concat(secondProperties.Keys).ToHashSet())
        {
            firstProperties.TryGetValue(key, out var firstProperty);
            secondProperties.TryGetValue(key, out var secondProperty);

            // 添え字はCADValidatorで解決できないので、"[]"に置換したPropertyKeyでディクショナリを検索する
            var indexRemovedPropertyKey = Regex.Replace(key, @"\[\d+\]$", "[]");
            // Only a trailing index is replaced: Holes[3] becomes Holes[], and A[1].B[2] becomes
            // A[1].B[]. When no snippet matches, settingLogicSnippet stays null.
            mappingSettingLogicSnippets.TryGetValue(indexRemovedPropertyKey, out var settingLogicSnippet);

            // ValueType comes from the first side when it exists; otherwise the second is non-null
            // because the key came from one of the two maps. Properties with no snippet are still
            // listed, with IsEnabled false.
            propertyList.Add(new PairElementsProperty
            {
                Key = key,
                ValueType = firstProperty != null ? firstProperty.ValueType : secondProperty!.ValueType,
                FirstValue = firstProperty?.Value,
                SecondValue = secondProperty?.Value,
                IsEnabled = settingLogicSnippet != null,
                LogicSnippet = settingLogicSnippet?.Snippet,
            });
        }

        // ペアプロパティ一覧をファイル出力
        using (var stream = new System.IO.FileStream(pairElementsPropertyListPath, FileMode.Create))
        {
            await JsonSerializer.SerializeAsync(stream, propertyList, StandardResolver.CamelCase);
        }
    }

    private void CreateElementMapFile(
        IEnumerable<ComponentSummary> componentSummaries,
        string elementMapFilePath
    )
    {
        XNamespace ns = "http://www.vendor.example/2006/ASFALIS-NS/CadValidator/ElementMapFile/";

        var elements = new List<XElement>();
        foreach (var componentSummary in componentSummaries)
        {
            // Only summaries with both identifiers set become ElementMap entries from source to
            // target; with none, the Type element is written with no children.
            if (componentSummary.FirstComponentEnfId != null && componentSummary.SecondComponentEnfId != null)
            {
                XElement xElement = new XElement(ns + "ElementMap");
                xElement.SetAttributeValue("source", componentSummary.FirstComponentEnfId);
                xElement.SetAttributeValue("target", componentSummary.SecondComponentEnfId);
                elements.Add(xElement);
            }
        }

        // The document holds one Type block keyed Component, followed by empty AssemblyTree,
        // InstancePathDifferences and AliasPaths sections.
        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", "true"),
            new XElement(ns + "ElementMapFile",
                new XAttribute("version", "1.0"),
                new XElement(ns + "ElementMaps",
                    new XElement(ns + "Type",
                        new XAttribute("key", "Component"),
                        elements
                    )
                ),
                new XElement(ns + "AssemblyTree"),
                new XElement(ns + "InstancePathDifferences"),
                new XElement(ns + "AliasPaths")
            )
        );

        using (var stream = new System.IO.FileStream(elementMapFilePath, FileMode.Create))
        {
            document.Save(stream);
        }
    }
}
