using LorreVex.Report.API.DTO;
using System.Data.Common;

namespace LorreVex.Report.API.Queries;

/// <summary>
/// Read side of the report: the summary tables of a configurator file (built by CreateQueryModel
/// after an import) and the rows behind them. A query given a connection runs on it, so it can
/// take part in the caller's transaction; otherwise it opens one of its own.
/// </summary>
public interface IConfiguratorFileQueries
{
    Task CreateQueryModel(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<TypeSummary>> GetElementTypeSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<CategorySummary>> GetCategorySummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<ComponentSummary>> GetComponentSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<GeomDiffComponentSummary>> GetGeomDiffComponentSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<ElementSummary>> GetElementSummaries(Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, string elementType, DbConnection? currentDbConnection = null);

    Task<IEnumerable<InstanceSummary>> GetInstanceSummaries(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    /// <summary>
    /// Property by property comparison of element pairs; an empty element id leaves that side
    /// unfiltered.
    /// </summary>
    Task<IEnumerable<CompareResult>> GetCompareResults(Guid configuratorFileId, Guid firstElementId, Guid secondElementId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<InstanceCompareResult>> GetInstanceCompareResults(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<GeomDiffResult>> GetGeomDiffResults(Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, string geomDiffType, DbConnection? currentDbConnection = null);

    Task<IEnumerable<BrepAttrResult>> GetBrepAttrResults(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<IntegratedResult>> GetIntegratedResults(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<Information> GetInformation(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<Element>> GetElements(Guid componentId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<Property>> GetProperties(Guid elementId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<MappingResult>> GetElementMappingResults(Guid configuratorFileId, Guid firstElementId, Guid secondElementId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<MappingResult>> GetComponentMappingResults(Guid configuratorFileId, Guid firstComponentId, Guid secondComponentId, DbConnection? currentDbConnection = null);

    /// <summary>
    /// The fields of a component that its mapping compares, as properties.
    /// </summary>
    Task<IEnumerable<Property>> GetComponentMappingProperties(Guid componentId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<GroupingResultProperty>> GetGroupingResultProperties(Guid configuratorFileId, string elementType, Guid firstId, Guid secondId, DbConnection? currentDbConnection = null);

    Task<IEnumerable<ElementTypeSetting>> GetElementTypeSettings(Guid configuratorFileId, DbConnection? currentDbConnection = null);

    Task<string> GetElementType(Guid elementId, DbConnection? currentDbConnection = null);

    /// <summary>
    /// The validation draft revision a preview's configurator file was built with; null for a file
    /// that no preview was built into.
    /// </summary>
    Task<DraftRevision> GetValidationDraftRevision(Guid configuratorFileId, DbConnection? currentDbConnection = null);
}
