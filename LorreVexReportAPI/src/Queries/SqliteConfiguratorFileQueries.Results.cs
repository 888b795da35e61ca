/*
 * Reads a configurator file's comparison results from SQLite through Dapper and shapes each
 * dynamic row into a report DTO. Most methods follow one pattern: wrap the optional connection in
 * a DbConnectionWrapper that is disposed at the end of the method, run one parameterised query
 * keyed on the file id, then copy columns onto DTO properties, turning stored integer codes into
 * enumeration names through GetResult or GetComponentType. Some queries build their SQL text from
 * fixed fragments: optional filters chosen from the arguments, and per-side column lists from
 * GeomDiffPropertyColumns and BrepAttrPropertyColumns, which ReadGeomDiffProperty and
 * ReadBrepAttrProperty read back by the same prefixed aliases. GetComponentSummaries runs four
 * queries and joins them in memory by PairKey, and GetComponentMappingResults combines two calls
 * to GetComponentMappingProperties.
 */
using Dapper;
using LorreVex.Report.API.DTO;
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.Compare.IntegratedResultAggregate;
using LorreVex.Share.API.Queries;
using LorreVex.Share.Domain;
using System.Data.Common;
using ResultValue = LorreVex.Report.Domain.Type.Result;

namespace LorreVex.Report.API.Queries;

/// <summary>
/// The result, information and mapping queries the report pages and the batch read, and the
/// helpers the other query files share. Ids are sent as upper-case text, the form EF Core stores
/// them in; Dapper rows are read as dynamic.
/// </summary>
public partial class SqliteConfiguratorFileQueries : IConfiguratorFileQueries
{
    /// <summary>
    /// Builds one ComponentSummary per ComponentSummaries row of the file, with the names, types,
    /// ids, geometry types and bounding boxes of both components and the per-type counts attached.
    /// The LEFT JOINs keep a summary whose component id is null or has no Components row; that
    /// side's columns then come back null.
    /// </summary>
    public async Task<IEnumerable<ComponentSummary>> GetComponentSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        // The wrapper lives until the method returns, so all four queries below run on this one
        // connection.
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var connection = connectionMgr.Connection;
        // One parameter object serves all four queries, since each filters only on the file id.
        var param = new { configuratorFileId = configuratorFileId.ToString().ToUpper() };

        var summaries = await connection.QueryAsync(@"
            SELECT
              summary.[ConfiguratorFileId], summary.[ComponentResultId], summary.[FirstComponentId], summary.[SecondComponentId], summary.[Result],
              first.[Name] AS FirstComponentName, second.[Name] AS SecondComponentName,
              first.[Type] AS FirstComponentType, second.[Type] AS SecondComponentType,
              first.[EnfId] AS FirstComponentEnfId, second.[EnfId] AS SecondComponentEnfId,
              first.[CadId] AS FirstComponentCadId, second.[CadId] AS SecondComponentCadId,
              first.[GeometryType] AS FirstComponentGeometryType, second.[GeometryType] AS SecondComponentGeometryType,
              first.[BoundingBox] AS FirstComponentBoundingBox, second.[BoundingBox] AS SecondComponentBoundingBox
            FROM
              [ComponentSummaries] summary
              LEFT JOIN [Components] first ON summary.[FirstComponentId] = first.[Id]
              LEFT JOIN [Components] second ON summary.[SecondComponentId] = second.[Id]
            WHERE
              summary.[ConfiguratorFileId] = @configuratorFileId", param);

        // The per-type counts belong to the summary of the same two components.
        var typeSummaries = (await connection.QueryAsync(@"
            SELECT [FirstComponentId], [SecondComponentId], [ElementType], [Same], [Diff], [SourceOnly], [TargetOnly]
            FROM [TypeSummaries] WHERE [ConfiguratorFileId] = @configuratorFileId", param))
            .ToLookup(x => PairKey(x.FirstComponentId, x.SecondComponentId), x => new TypeSummary
            {
                ElementType = x.ElementType,
                Same = (int)x.Same,
                Diff = (int)x.Diff,
                SourceOnly = (int)x.SourceOnly,
                TargetOnly = (int)x.TargetOnly
            });
        // Geometric-difference counts, grouped by component pair like the type counts above.
        // Indexing a lookup with a key it lacks gives an empty sequence, so a pair with no rows
        // here gets an empty list rather than an exception.
        var geomDiffTypeSummaries = (await connection.QueryAsync(@"
            SELECT [FirstComponentId], [SecondComponentId], [GeomDiffType], [Diff]
            FROM [GeomDiffTypeSummaries] WHERE [ConfiguratorFileId] = @configuratorFileId", param))
            .ToLookup(x => PairKey(x.FirstComponentId, x.SecondComponentId), x => new GeomDiffTypeSummary
            {
                GeomDiffType = x.GeomDiffType,
                Diff = (int)x.Diff
            });
        // B-rep attribute counts, grouped the same way and split into Same, Diff, SourceOnly and
        // TargetOnly like the element type counts; each count is narrowed to int from the dynamic
        // column value.
        var brepAttrTypeSummaries = (await connection.QueryAsync(@"
            SELECT [FirstComponentId], [SecondComponentId], [BrepAttrType], [Same], [Diff], [SourceOnly], [TargetOnly]
            FROM [BrepAttrTypeSummaries] WHERE [ConfiguratorFileId] = @configuratorFileId", param))
            .ToLookup(x => PairKey(x.FirstComponentId, x.SecondComponentId), x => new BrepAttrTypeSummary
            {
                BrepAttrType = x.BrepAttrType,
                Same = (int)x.Same,
                Diff = (int)x.Diff,
                SourceOnly = (int)x.SourceOnly,
                TargetOnly = (int)x.TargetOnly
            });

        return summaries.Select(x =>
        {
            // The key is built with the same PairKey call as the lookups, so a summary finds its
            // counts only when both ids format the same; for example a first id "A1" with a null
            // second id gives "A1|" on both sides.
            string key = PairKey(x.FirstComponentId, x.SecondComponentId);
            return new ComponentSummary
            {
                ConfiguratorFileId = x.ConfiguratorFileId,
                FirstComponentId = x.FirstComponentId,
                SecondComponentId = x.SecondComponentId,
                FirstComponentName = x.FirstComponentName,
                SecondComponentName = x.SecondComponentName,
                FirstComponentType = GetComponentType(x.FirstComponentType),
                SecondComponentType = GetComponentType(x.SecondComponentType),
                FirstComponentEnfId = x.FirstComponentEnfId,
                SecondComponentEnfId = x.SecondComponentEnfId,
                FirstComponentCadId = x.FirstComponentCadId,
                SecondComponentCadId = x.SecondComponentCadId,
                FirstComponentGeometryType = x.FirstComponentGeometryType,
                SecondComponentGeometryType = x.SecondComponentGeometryType,
                FirstComponentBoundingBox = x.FirstComponentBoundingBox,
                SecondComponentBoundingBox = x.SecondComponentBoundingBox,
                ComponentResultId = x.ComponentResultId,
                Result = GetResult(x.Result),
                TypeSummaries = typeSummaries[key].ToList(),
                GeomDiffTypeSummaries = geomDiffTypeSummaries[key].ToList(),
                BrepAttrTypeSummaries = brepAttrTypeSummaries[key].ToList()
            };
        }).ToList();
    }

    /// <summary>
    /// Returns the instance pairs of the file with both instances' placement data. As with
    /// components, the LEFT JOINs leave one side's columns null when its instance id is null or has
    /// no Instances row.
    /// </summary>
    public async Task<IEnumerable<InstanceSummary>> GetInstanceSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var rows = await connectionMgr.Connection.QueryAsync(@"
            SELECT
              summary.[InstanceResultId], summary.[FirstInstanceId], summary.[SecondInstanceId], summary.[Result],
              first.[EnfId] AS FirstInstanceEnfId, second.[EnfId] AS SecondInstanceEnfId,
              first.[ParentInstanceId] AS FirstParentInstanceId, second.[ParentInstanceId] AS SecondParentInstanceId,
              first.[ChildInstanceIds] AS FirstChildInstanceIds, second.[ChildInstanceIds] AS SecondChildInstanceIds,
              first.[OriginalComponentId] AS FirstOriginalComponentId, second.[OriginalComponentId] AS SecondOriginalComponentId,
              first.[GlobalBoundingBox] AS FirstGlobalBoundingBox, second.[GlobalBoundingBox] AS SecondGlobalBoundingBox,
              first.[GlobalInstanceMatrix] AS FirstGlobalInstanceMatrix, second.[GlobalInstanceMatrix] AS SecondGlobalInstanceMatrix
            FROM
              [InstanceSummaries] summary
              LEFT JOIN [Instances] first ON summary.[FirstInstanceId] = first.[Id]
              LEFT JOIN [Instances] second ON summary.[SecondInstanceId] = second.[Id]
            WHERE
              summary.[ConfiguratorFileId] = @configuratorFileId",
            new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

        // The child id columns are turned into lists by deserializeToStringList; every other
        // column is passed through as read, apart from Result, which GetResult maps to a name.
        return rows.Select(x => new InstanceSummary
        {
            FirstInstanceId = x.FirstInstanceId,
            SecondInstanceId = x.SecondInstanceId,
            FirstInstanceEnfId = x.FirstInstanceEnfId,
            SecondInstanceEnfId = x.SecondInstanceEnfId,
            FirstParentInstanceId = x.FirstParentInstanceId,
            SecondParentInstanceId = x.SecondParentInstanceId,
            FirstChildInstanceIds = deserializeToStringList(x.FirstChildInstanceIds),
            SecondChildInstanceIds = deserializeToStringList(x.SecondChildInstanceIds),
            FirstOriginalComponentId = x.FirstOriginalComponentId,
            SecondOriginalComponentId = x.SecondOriginalComponentId,
            FirstGlobalBoundingBox = x.FirstGlobalBoundingBox,
            SecondGlobalBoundingBox = x.SecondGlobalBoundingBox,
            FirstGlobalInstanceMatrix = x.FirstGlobalInstanceMatrix,
            SecondGlobalInstanceMatrix = x.SecondGlobalInstanceMatrix,
            InstanceResultId = x.InstanceResultId,
            Result = GetResult(x.Result)
        }).ToList();
    }

    /// <summary>
    /// One row per property key of each element pair (ElementPropertyKeys), with the values of both
    /// elements and the result the file gave the property; the result is null where it gave none.
    /// </summary>
    public async Task<IEnumerable<CompareResult>> GetCompareResults(Guid configuratorFileId, Guid firstElementId, Guid secondElementId, DbConnection? currentDbConnection = null)
    {
        // Guid.Empty drops that side's condition completely, so passing it for both ids returns
        // every property row of the file; the id is still sent as a parameter but the SQL no
        // longer refers to it.
        var firstFilter = firstElementId == Guid.Empty ? "" : "AND propertyKey.[FirstElementId] = @firstElementId";
        var secondFilter = secondElementId == Guid.Empty ? "" : "AND propertyKey.[SecondElementId] = @secondElementId";

        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // Only the fixed fragments above are interpolated; the ids stay bound parameters.
        // ElementPairs is joined with IS rather than =, because in SQLite IS treats two NULLs as
        // equal, so a pair with only one element, whose other id is null, still matches its
        // property keys. The inner joins keep only keys whose pair has a result in this file; the
        // property LEFT JOINs leave a value null where an element has no property with that key.
        var rows = await connectionMgr.Connection.QueryAsync($@"
            SELECT
              propertyKey.[PropertyKey],
              first.[Value] AS FirstValue, second.[Value] AS SecondValue,
              first.[DisplayValue] AS FirstDisplayValue, second.[DisplayValue] AS SecondDisplayValue,
              propertyKey.[FirstElementId], propertyKey.[SecondElementId],
              propertyResult.[Result]
            FROM
              [ElementPropertyKeys] propertyKey
              JOIN [ElementPairs] elementPair ON elementPair.[FirstElementId] IS propertyKey.[FirstElementId] AND elementPair.[SecondElementId] IS propertyKey.[SecondElementId]
              JOIN [ElementResults] elementResult ON elementResult.[ElementPairId] = elementPair.[Id] AND elementResult.[ConfiguratorFileId] = propertyKey.[ConfiguratorFileId]
              LEFT JOIN [ElementPropertyResults] propertyResult ON propertyResult.[ElementResultId] = elementResult.[Id] AND propertyResult.[Key] = propertyKey.[PropertyKey]
              LEFT JOIN [ElementProperties] first ON first.[ElementId] = propertyKey.[FirstElementId] AND first.[Key] = propertyKey.[PropertyKey]
              LEFT JOIN [ElementProperties] second ON second.[ElementId] = propertyKey.[SecondElementId] AND second.[Key] = propertyKey.[PropertyKey]
            WHERE
              propertyKey.[ConfiguratorFileId] = @configuratorFileId
              {firstFilter}
              {secondFilter}",
            new
            {
                configuratorFileId = configuratorFileId.ToString().ToUpper(),
                firstElementId = firstElementId.ToString().ToUpper(),
                secondElementId = secondElementId.ToString().ToUpper()
            });

        // The pair's element ids become the owner ids, and a key with no ElementPropertyResults
        // row keeps a null Result through GetResult.
        return rows.Select(x => new CompareResult
        {
            PropertyKey = x.PropertyKey,
            FirstValue = x.FirstValue,
            SecondValue = x.SecondValue,
            FirstDisplayValue = x.FirstDisplayValue,
            SecondDisplayValue = x.SecondDisplayValue,
            FirstOwnerElementId = x.FirstElementId,
            SecondOwnerElementId = x.SecondElementId,
            Result = GetResult(x.Result)
        }).ToList();
    }

    /// <summary>
    /// As GetCompareResults, for every instance pair of the file.
    /// </summary>
    public async Task<IEnumerable<InstanceCompareResult>> GetInstanceCompareResults(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // Same join shape as GetCompareResults, on the instance tables, with IS again matching
        // pairs in which one instance id is null; there is no id filter, so every instance
        // property key of the file is returned.
        var rows = await connectionMgr.Connection.QueryAsync(@"
            SELECT
              propertyKey.[PropertyKey],
              first.[Value] AS FirstValue, second.[Value] AS SecondValue,
              first.[DisplayValue] AS FirstDisplayValue, second.[DisplayValue] AS SecondDisplayValue,
              propertyKey.[FirstInstanceId], propertyKey.[SecondInstanceId],
              propertyResult.[Result]
            FROM
              [InstancePropertyKeys] propertyKey
              JOIN [InstancePairs] instancePair ON instancePair.[FirstInstanceId] IS propertyKey.[FirstInstanceId] AND instancePair.[SecondInstanceId] IS propertyKey.[SecondInstanceId]
              JOIN [InstanceResults] instanceResult ON instanceResult.[InstancePairId] = instancePair.[Id] AND instanceResult.[ConfiguratorFileId] = propertyKey.[ConfiguratorFileId]
              LEFT JOIN [InstancePropertyResults] propertyResult ON propertyResult.[InstanceResultId] = instanceResult.[Id] AND propertyResult.[Key] = propertyKey.[PropertyKey]
              LEFT JOIN [InstanceProperties] first ON first.[InstanceId] = propertyKey.[FirstInstanceId] AND first.[Key] = propertyKey.[PropertyKey]
              LEFT JOIN [InstanceProperties] second ON second.[InstanceId] = propertyKey.[SecondInstanceId] AND second.[Key] = propertyKey.[PropertyKey]
            WHERE
              propertyKey.[ConfiguratorFileId] = @configuratorFileId",
            new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

        return rows.Select(x => new InstanceCompareResult
        {
            PropertyKey = x.PropertyKey,
            FirstValue = x.FirstValue,
            SecondValue = x.SecondValue,
            FirstDisplayValue = x.FirstDisplayValue,
            SecondDisplayValue = x.SecondDisplayValue,
            FirstOwnerInstanceId = x.FirstInstanceId,
            SecondOwnerInstanceId = x.SecondInstanceId,
            Result = GetResult(x.Result)
        }).ToList();
    }

    /// <summary>
    /// The geometric differences of the file, narrowed to one component pair when both ids are
    /// given (one alone throws, as in GetElementSummaries) and to one type when it is given.
    /// </summary>
    public async Task<IEnumerable<GeomDiffResult>> GetGeomDiffResults(Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, string geomDiffType, DbConnection? currentDbConnection = null)
    {
        // The pair filter needs both component ids and is cleared below only when both are empty.
        var componentFilter = "AND componentPair.[FirstComponentId] = @firstComponentId AND componentPair.[SecondComponentId] = @secondComponentId";
        // Three cases: both ids empty means no pair filter, exactly one empty throws before any
        // query runs, and both set keep the filter on that single pair.
        if (firstComponentId == Guid.Empty && secondComponentId == Guid.Empty)
            componentFilter = "";
        else if (firstComponentId == Guid.Empty || secondComponentId == Guid.Empty)
            throw new Exception("Parameters firstComponentId or secondComponentId are invalid.");
        // A null, empty or whitespace type means every type; any other value must match
        // GeomDiffType exactly.
        var typeFilter = string.IsNullOrWhiteSpace(geomDiffType) ? "" : "AND geomDiff.[GeomDiffType] = @geomDiffType";

        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // Each side's property table is aliased first or second, and its columns come from
        // GeomDiffPropertyColumns with the same alias, for example first.[MinDist] AS
        // firstMinDist. ReadGeomDiffProperty reads them back under that prefix, so the column list
        // and the reader must stay in step. The inner join to ComponentPairs drops a difference
        // whose owner pair has no row.
        var rows = await connectionMgr.Connection.QueryAsync($@"
            SELECT
              geomDiff.[Id], geomDiff.[GeomDiffType], geomDiff.[GeomDiffId],
              firstComponent.[EnfId] AS FirstComponentEnfId, secondComponent.[EnfId] AS SecondComponentEnfId,
              {GeomDiffPropertyColumns("first")},
              {GeomDiffPropertyColumns("second")},
              common.[GeomDiffResultId] AS commonId, common.[PolygonInfo] AS commonPolygonInfo
            FROM
              [GeomDiffResults] geomDiff
              JOIN [ComponentPairs] componentPair ON componentPair.[Id] = geomDiff.[OwnerComponentPairId]
              LEFT JOIN [Components] firstComponent ON firstComponent.[Id] = componentPair.[FirstComponentId]
              LEFT JOIN [Components] secondComponent ON secondComponent.[Id] = componentPair.[SecondComponentId]
              LEFT JOIN [GeomDiffFirstProperties] first ON first.[GeomDiffResultId] = geomDiff.[Id]
              LEFT JOIN [GeomDiffSecondProperties] second ON second.[GeomDiffResultId] = geomDiff.[Id]
              LEFT JOIN [GeomDiffCommonProperties] common ON common.[GeomDiffResultId] = geomDiff.[Id]
            WHERE
              geomDiff.[ConfiguratorFileId] = @configuratorFileId
              {componentFilter}
              {typeFilter}",
            new
            {
                configuratorFileId = configuratorFileId.ToString().ToUpper(),
                firstComponentId = firstComponentId.ToString().ToUpper(),
                secondComponentId = secondComponentId.ToString().ToUpper(),
                geomDiffType
            });

        // Each dynamic row is handed to ReadGeomDiffProperty, whose parameter is
        // IDictionary<string, object>, the interface Dapper's dynamic rows implement.
        // CommonProperty stays null when no common row joined, which shows as a null commonId.
        return rows.Select(x => new GeomDiffResult
        {
            GeomDiffResultId = x.Id,
            GeomDiffType = x.GeomDiffType,
            GeomDiffId = x.GeomDiffId,
            FirstComponentEnfId = x.FirstComponentEnfId,
            SecondComponentEnfId = x.SecondComponentEnfId,
            FirstProperty = ReadGeomDiffProperty(x, "first"),
            SecondProperty = ReadGeomDiffProperty(x, "second"),
            CommonProperty = x.commonId == null ? null : new GeomDiffResultCommonProperty { PolygonInfo = x.commonPolygonInfo }
        }).ToList();
    }

    /// <summary>
    /// Every B-rep attribute result of the file, built the same way as GetGeomDiffResults but
    /// without filters; each side is read from its prefixed columns by ReadBrepAttrProperty and is
    /// null when that side has no property row.
    /// </summary>
    public async Task<IEnumerable<BrepAttrResult>> GetBrepAttrResults(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var rows = await connectionMgr.Connection.QueryAsync($@"
            SELECT
              brepAttr.[Id], brepAttr.[BrepAttrType], brepAttr.[PropertyKey], brepAttr.[ValueType], brepAttr.[Result],
              firstComponent.[EnfId] AS FirstComponentEnfId, secondComponent.[EnfId] AS SecondComponentEnfId,
              {BrepAttrPropertyColumns("first")},
              {BrepAttrPropertyColumns("second")}
            FROM
              [BrepAttrResults] brepAttr
              JOIN [ComponentPairs] componentPair ON componentPair.[Id] = brepAttr.[OwnerComponentPairId]
              LEFT JOIN [Components] firstComponent ON firstComponent.[Id] = componentPair.[FirstComponentId]
              LEFT JOIN [Components] secondComponent ON secondComponent.[Id] = componentPair.[SecondComponentId]
              LEFT JOIN [BrepAttrFirstProperties] first ON first.[BrepAttrResultId] = brepAttr.[Id]
              LEFT JOIN [BrepAttrSecondProperties] second ON second.[BrepAttrResultId] = brepAttr.[Id]
            WHERE
              brepAttr.[ConfiguratorFileId] = @configuratorFileId",
            new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

        return rows.Select(x => new BrepAttrResult
        {
            BrepAttrResultId = x.Id,
            FirstComponentEnfId = x.FirstComponentEnfId,
            SecondComponentEnfId = x.SecondComponentEnfId,
            BrepAttrType = x.BrepAttrType,
            PropertyKey = x.PropertyKey,
            ValueType = x.ValueType,
            Result = GetResult(x.Result),
            FirstProperty = ReadBrepAttrProperty(x, "first"),
            SecondProperty = ReadBrepAttrProperty(x, "second")
        }).ToList();
    }

    /// <summary>
    /// Both models of the file with the execution properties and the validation settings, the
    /// latter in the file's order; null for an unknown file.
    /// </summary>
    public async Task<Information> GetInformation(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var connection = connectionMgr.Connection;
        var param = new { configuratorFileId = configuratorFileId.ToString().ToUpper() };

        // The first SELECT reaches the model through FirstModelId and the second through
        // SecondModelId; the code below takes row 0 as the first model and row 1 as the second.
        var models = (await connection.QueryAsync(@"
            SELECT model.[CadFile], model.[CadId], model.[CadSize], model.[CadVersion], model.[ExecutedCadVersion]
            FROM [ConfiguratorFiles] configuratorFile JOIN [Models] model ON model.[Id] = configuratorFile.[FirstModelId]
            WHERE configuratorFile.[Id] = @configuratorFileId
            UNION ALL
            SELECT model.[CadFile], model.[CadId], model.[CadSize], model.[CadVersion], model.[ExecutedCadVersion]
            FROM [ConfiguratorFiles] configuratorFile JOIN [Models] model ON model.[Id] = configuratorFile.[SecondModelId]
            WHERE configuratorFile.[Id] = @configuratorFileId", param))
            .Select(x => new ModelInfo
            {
                CadFile = x.CadFile,
                CadId = x.CadId,
                CadSize = x.CadSize,
                CadVersion = x.CadVersion,
                ExecutedCadVersion = x.ExecutedCadVersion
            }).ToList();
        // Fewer than two rows means the file id is unknown or one of its model ids has no Models
        // row; either way null is returned before the remaining queries run.
        if (models.Count != 2)
        {
            return null;
        }

        var executionProperties = await connection.QueryAsync(@"
            SELECT [Key], [Value] FROM [ExecutionProperties] WHERE [ConfiguratorFileId] = @configuratorFileId", param);
        // ORDER BY [Order] gives the settings in the file's own order, which the list below keeps.
        var validationSettings = await connection.QueryAsync(@"
            SELECT [Key], [Name], [Value] FROM [ValidationSettings] WHERE [ConfiguratorFileId] = @configuratorFileId ORDER BY [Order]", param);

        return new Information
        {
            FirstCadModel = models[0],
            SecondCadModel = models[1],
            ExecutionProperties = executionProperties.Select(x => new ExecutionProperty { Key = x.Key, Value = x.Value }).ToList(),
            ValidationSettings = validationSettings.Select(x => new ValidationSetting { Key = x.Key, Name = x.Name, Value = x.Value }).ToList()
        };
    }

    /// <summary>
    /// Every property key of either element, with the values of both.
    /// </summary>
    public async Task<IEnumerable<MappingResult>> GetElementMappingResults(Guid configuratorFileId, Guid firstElementId, Guid secondElementId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // The key set is the distinct keys of both elements' properties, so a key only one element
        // has appears once with the other side null; for example first {A, B} and second {B, C}
        // give rows A, B and C, with A's second values and C's first values null.
        var rows = await connectionMgr.Connection.QueryAsync(@"
            SELECT
              propertyKey.[Key] AS PropertyKey,
              first.[Value] AS FirstValue, first.[DisplayValue] AS FirstDisplayValue,
              second.[Value] AS SecondValue, second.[DisplayValue] AS SecondDisplayValue
            FROM
              (SELECT DISTINCT [Key] FROM [ElementProperties] WHERE [ElementId] IN (@firstElementId, @secondElementId)) propertyKey
              LEFT JOIN [ElementProperties] first ON first.[ElementId] = @firstElementId AND first.[Key] = propertyKey.[Key]
              LEFT JOIN [ElementProperties] second ON second.[ElementId] = @secondElementId AND second.[Key] = propertyKey.[Key]",
            new
            {
                firstElementId = firstElementId.ToString().ToUpper(),
                secondElementId = secondElementId.ToString().ToUpper()
            });

        return rows.Select(x => new MappingResult
        {
            PropertyKey = x.PropertyKey,
            FirstValue = x.FirstValue,
            FirstDisplayValue = x.FirstDisplayValue,
            SecondValue = x.SecondValue,
            SecondDisplayValue = x.SecondDisplayValue
        }).ToList();
    }

    public async Task<IEnumerable<MappingResult>> GetComponentMappingResults(Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, DbConnection? currentDbConnection = null)
    {
        // Both calls pass the caller's connection on and run one after the other. ToDictionary
        // would throw on a repeated key, but GetComponentMappingProperties yields either no
        // properties or four with distinct keys.
        var first = (await GetComponentMappingProperties(firstComponentId, currentDbConnection)).ToDictionary(x => x.PropertyKey);
        var second = (await GetComponentMappingProperties(secondComponentId, currentDbConnection)).ToDictionary(x => x.PropertyKey);

        // Union keeps the first component's keys followed by any the second adds. An unknown
        // component gives an empty dictionary, so GetValueOrDefault returns null and its values
        // are null for every key; for example an unknown first and a known second give four rows
        // with only second values.
        return first.Keys.Union(second.Keys).Select(key => new MappingResult
        {
            PropertyKey = key,
            FirstValue = first.GetValueOrDefault(key)?.Value,
            FirstDisplayValue = first.GetValueOrDefault(key)?.DisplayValue,
            SecondValue = second.GetValueOrDefault(key)?.Value,
            SecondDisplayValue = second.GetValueOrDefault(key)?.DisplayValue
        }).ToList();
    }

    /// <summary>
    /// A component has no property rows: its name, type, geometry type and bounding box are given
    /// as String properties; none for an unknown component.
    /// </summary>
    public async Task<IEnumerable<Property>> GetComponentMappingProperties(Guid componentId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // QueryFirstOrDefaultAsync returns null when no Components row has this id, which the
        // check below turns into an empty list.
        var component = await connectionMgr.Connection.QueryFirstOrDefaultAsync(@"
            SELECT [Name], [Type], [GeometryType], [BoundingBox] FROM [Components] WHERE [Id] = @componentId",
            new { componentId = componentId.ToString().ToUpper() });
        if (component == null)
        {
            return new List<Property>();
        }

        // The four keys are fixed. Each value serves as both Value and DisplayValue, and the
        // stored type code goes through GetComponentType, so a null Type stays null.
        return new (string Key, string Value)[]
        {
            ("Name", component.Name),
            ("ComponentType", GetComponentType(component.Type)),
            ("GeometryType", component.GeometryType),
            ("BoundingBox", component.BoundingBox),
        }.Select(x => new Property { PropertyKey = x.Key, Value = x.Value, DisplayValue = x.Value, ValueType = "String" }).ToList();
    }

    /// <summary>
    /// For each property that grouped items of the type, whether it put the two items into one
    /// group.
    /// </summary>
    public async Task<IEnumerable<GroupingResultProperty>> GetGroupingResultProperties(Guid configuratorFileId, string elementType, Guid firstId, Guid secondId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // EXISTS gives 1 or 0 for each grouping result, so each grouping property of the type
        // appears exactly once whether or not the pair is among its candidate pairs. The ids are
        // matched in the order given: (firstId, secondId) does not match a stored pair (secondId,
        // firstId).
        var rows = await connectionMgr.Connection.QueryAsync(@"
            SELECT
              groupingResult.[PropertyKey],
              EXISTS (
                SELECT 1 FROM [GroupingResultCandidatePairs] candidatePair
                WHERE candidatePair.[GroupingResultId] = groupingResult.[Id]
                  AND candidatePair.[FirstId] = @firstId AND candidatePair.[SecondId] = @secondId
              ) AS InSameGroup
            FROM
              [GroupingResults] groupingResult
            WHERE
              groupingResult.[ConfiguratorFileId] = @configuratorFileId AND groupingResult.[ElementType] = @elementType",
            new
            {
                configuratorFileId = configuratorFileId.ToString().ToUpper(),
                elementType,
                firstId = firstId.ToString().ToUpper(),
                secondId = secondId.ToString().ToUpper()
            });

        // The 0 or 1 from EXISTS becomes a bool by comparing with zero.
        return rows.Select(x => new GroupingResultProperty { PropertyKey = x.PropertyKey, InSameGroup = x.InSameGroup != 0 }).ToList();
    }

    public async Task<IEnumerable<ElementTypeSetting>> GetElementTypeSettings(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var rows = await connectionMgr.Connection.QueryAsync(@"
            SELECT [TypeKey], [IsEnabled] FROM [ElementTypeSettings] WHERE [ConfiguratorFileId] = @configuratorFileId",
            new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

        // IsEnabled is stored as an integer; any non-zero value counts as enabled.
        return rows.Select(x => new ElementTypeSetting { ElementType = x.TypeKey, IsEnabled = x.IsEnabled != 0 }).ToList();
    }

    public async Task<string> GetElementType(Guid elementId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        // ExecuteScalarAsync gives the first column of the first row, or null for an id with no
        // Elements row.
        return await connectionMgr.Connection.ExecuteScalarAsync<string>(
            "SELECT [Type] FROM [Elements] WHERE [Id] = @elementId",
            new { elementId = elementId.ToString().ToUpper() });
    }

    public async Task<DraftRevision> GetValidationDraftRevision(Guid configuratorFileId, DbConnection? currentDbConnection = null)
    {
        using var connectionMgr = new DbConnectionWrapper(currentDbConnection);
        var row = await connectionMgr.Connection.QueryFirstOrDefaultAsync(@"
            SELECT [ValidationDraftId], [ValidationRevision] FROM [Previews] WHERE [ConfiguratorFileId] = @configuratorFileId",
            new { configuratorFileId = configuratorFileId.ToString().ToUpper() });

        // Only the first matching Previews row is used. The draft id is stored as text and parsed
        // into a Guid, and the revision is narrowed to int.
        return row == null ? null : new DraftRevision { DraftId = Guid.Parse((string)row.ValidationDraftId), Revision = (int)row.ValidationRevision };
    }

    /// <summary>
    /// The name of a stored component type; null stays null.
    /// </summary>
    private static string GetComponentType(dynamic value)
    {
        // The column holds the integer value of a ComponentType; it is cast from dynamic to int
        // and mapped to the name of that enumeration member.
        return value == null ? null : Enumeration.FromValue<ComponentType>((int)value).Name;
    }

    /// <summary>
    /// The name of a stored result type.
    /// </summary>
    private static string GetResultType(dynamic value)
    {
        return Enumeration.FromValue<ResultType>((int)value).Name;
    }

    /// <summary>
    /// The name of a stored result; null stays null.
    /// </summary>
    private static string GetResult(dynamic value)
    {
        // Result columns reached through LEFT JOINs can be null; those pass through as null
        // instead of being looked up.
        return value == null ? null : Enumeration.FromValue<ResultValue>((int)value).Name;
    }

    /// <summary>
    /// Key of a pair of component ids, either of which may be null.
    /// </summary>
    private static string PairKey(dynamic firstId, dynamic secondId)
    {
        // A null id formats as an empty string, so (X, null) gives "X|" and (null, Y) gives "|Y";
        // the separator keeps those two keys apart.
        return $"{firstId}|{secondId}";
    }

    private static string GeomDiffPropertyColumns(string side)
    {
        // Emits one aliased column per name joined by commas, for example first.[Feature] AS
        // firstFeature; the alias is the side prefix plus the column name, which
        // ReadGeomDiffProperty rebuilds as side + column.
        return string.Join(", ", new[] { "GeomDiffResultId", "Feature", "MinDist", "MaxDist", "MaxDistCod", "MaxDistCodForDisplay", "LocalMMBox",
            "RelatedEnfIds", "RelatedCadIds", "DistancesToRelatedEnfId", "FeatureNames", "RelevantVolumeEnfIds" }
            .Select(x => $"{side}.[{x}] AS {side}{x}"));
    }

    private static string BrepAttrPropertyColumns(string side)
    {
        // Same scheme for B-rep attribute properties, for example second.[Values] AS secondValues,
        // read back by ReadBrepAttrProperty.
        return string.Join(", ", new[] { "BrepAttrResultId", "Values", "BoundingBox", "RelatedEnfIds", "RelatedCadIds" }
            .Select(x => $"{side}.[{x}] AS {side}{x}"));
    }

    /// <summary>
    /// One side of a geometric difference from the columns GeomDiffPropertyColumns names; null
    /// when the side has no row.
    /// </summary>
    private static GeomDiffResultProperty ReadGeomDiffProperty(IDictionary<string, object> row, string side)
    {
        // Reads one prefixed column as text; a NULL column comes back as null in a Dapper row, and
        // the cast keeps it null.
        string Text(string column) => (string)row[side + column];
        // The side's result-id column is null only when its LEFT JOIN found no row, which marks
        // that side as absent.
        if (row[side + "GeomDiffResultId"] == null)
        {
            return null;
        }

        // The list-valued columns go through the deserialize helpers and the rest pass through as
        // text.
        return new GeomDiffResultProperty
        {
            Feature = Text("Feature"),
            MinDist = Text("MinDist"),
            MaxDist = Text("MaxDist"),
            MaxDistCod = Text("MaxDistCod"),
            MaxDistCodForDisplay = Text("MaxDistCodForDisplay"),
            LocalMMBox = Text("LocalMMBox"),
            RelatedEnfIds = deserializeToStringList(Text("RelatedEnfIds")),
            RelatedCadIds = deserializeToStringList(Text("RelatedCadIds")),
            DistancesToRelatedEnfId = deserializeToDoubleList(Text("DistancesToRelatedEnfId")),
            FeatureNames = deserializeToStringList(Text("FeatureNames")),
            RelevantVolumeEnfIds = deserializeToStringList(Text("RelevantVolumeEnfIds"))
        };
    }

    private static BrepAttrResultProperty ReadBrepAttrProperty(IDictionary<string, object> row, string side)
    {
        string Text(string column) => (string)row[side + column];
        // Same test as in ReadGeomDiffProperty: a null BrepAttrResultId means the side's LEFT JOIN
        // found no row.
        if (row[side + "BrepAttrResultId"] == null)
        {
            return null;
        }

        return new BrepAttrResultProperty
        {
            Values = deserializeToStringList(Text("Values")),
            BoundingBox = Text("BoundingBox"),
            RelatedEnfIds = deserializeToStringList(Text("RelatedEnfIds")),
            RelatedCadIds = deserializeToStringList(Text("RelatedCadIds"))
        };
    }
}
