namespace LorreVex.Setting.API.Queries;

using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Domain.PropertyExtractionSettingAggregate;

/// <summary>
/// Reads the settings of a draft as of a revision: the newest snapshot of each setting, from the
/// draft's base versions and its own revisions up to the given one (without one, its current
/// edits included). A null typeKey reads every type.
/// </summary>
public interface ISnapshotQueries
{
    Task<IEnumerable<ElementTypeSetting.Snapshot>> SearchElementTypeSettingSnapshot(Guid draftId, int? revision);

    Task<IEnumerable<ElementExtractionSetting.Snapshot>> SearchElementExtractionSettingSnapshot(Guid draftId, int? revision);

    Task<IEnumerable<MappingSetting.Snapshot>> SearchMappingSettingSnapshot(Guid draftId, int? revision, string? typeKey);

    Task<MappingSetting.Snapshot?> FindMappingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey);

    Task<IEnumerable<GroupingSetting.Snapshot>> SearchGroupingSettingSnapshot(Guid draftId, int? revision, string? typeKey);

    Task<GroupingSetting.Snapshot?> FindGroupingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey);

    Task<IEnumerable<ComparingSetting.Snapshot>> SearchComparingSettingSnapshot(Guid draftId, int? revision, string? typeKey);

    Task<ComparingSetting.Snapshot?> FindComparingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey);

    Task<IEnumerable<PropertyExtractionSetting.Snapshot>> SearchPropertyExtractionSettingSnapshot(Guid draftId, int? revision, string? typeKey);

    Task<IEnumerable<CategoryComparisonFilter.Snapshot>> SearchCategoryComparisonFilterSnapshot(Guid draftId, int? revision);
}
