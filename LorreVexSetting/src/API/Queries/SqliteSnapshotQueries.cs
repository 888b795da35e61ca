/*
 * Answers the snapshot queries by picking a SQL text from the SnapshotQuery builders for each kind
 * of setting. It runs that text through SqliteRepositoryHelper.QuerySnapshots and turns each
 * returned string into a snapshot with that type's Deserialize. Element settings and unique-key
 * settings go straight to Query, while property settings go through Search for lists and Find for
 * one item. The builders get flags for whether a revision or type key is given, and every query
 * receives the same four parameters, with null for those the chosen text does not use.
 */
namespace LorreVex.Setting.API.Queries;

using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Domain.PropertyExtractionSettingAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Setting.Infrastructure.Repositories;
using static LorreVex.Setting.Infrastructure.Queries.SnapshotQuery;

public class SqliteSnapshotQueries : ISnapshotQueries
{
    private readonly SqliteRepositoryHelper _helper;

    public SqliteSnapshotQueries(string connectionString)
    {
        // Only null is rejected here; an empty string is passed on to the helper.
        _helper = new SqliteRepositoryHelper(connectionString ?? throw new ArgumentNullException(nameof(connectionString)));
    }

    /// <summary>
    /// revision.HasValue chooses between the text that stops at that revision and the text that
    /// includes the draft's current edits.
    /// </summary>
    public Task<IEnumerable<ElementTypeSetting.Snapshot>> SearchElementTypeSettingSnapshot(Guid draftId, int? revision)
        => Query(MakeSearchElementSettingSnapshotQueryString(TargetElementSetting.Validation, revision.HasValue), draftId, revision, null, null, ElementTypeSetting.Snapshot.Deserialize);

    public Task<IEnumerable<ElementExtractionSetting.Snapshot>> SearchElementExtractionSettingSnapshot(Guid draftId, int? revision)
        => Query(MakeSearchElementSettingSnapshotQueryString(TargetElementSetting.Extraction, revision.HasValue), draftId, revision, null, null, ElementExtractionSetting.Snapshot.Deserialize);

    public Task<IEnumerable<MappingSetting.Snapshot>> SearchMappingSettingSnapshot(Guid draftId, int? revision, string? typeKey)
        => Search(TargetPropertySetting.Mapping, draftId, revision, typeKey, MappingSetting.Snapshot.Deserialize);

    public Task<MappingSetting.Snapshot?> FindMappingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey)
        => Find(TargetPropertySetting.Mapping, draftId, revision, typeKey, propertyKey, MappingSetting.Snapshot.Deserialize);

    public Task<IEnumerable<GroupingSetting.Snapshot>> SearchGroupingSettingSnapshot(Guid draftId, int? revision, string? typeKey)
        => Search(TargetPropertySetting.Grouping, draftId, revision, typeKey, GroupingSetting.Snapshot.Deserialize);

    public Task<GroupingSetting.Snapshot?> FindGroupingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey)
        => Find(TargetPropertySetting.Grouping, draftId, revision, typeKey, propertyKey, GroupingSetting.Snapshot.Deserialize);

    public Task<IEnumerable<ComparingSetting.Snapshot>> SearchComparingSettingSnapshot(Guid draftId, int? revision, string? typeKey)
        => Search(TargetPropertySetting.Comparing, draftId, revision, typeKey, ComparingSetting.Snapshot.Deserialize);

    public Task<ComparingSetting.Snapshot?> FindComparingSettingSnapshot(Guid draftId, int? revision, string typeKey, string propertyKey)
        => Find(TargetPropertySetting.Comparing, draftId, revision, typeKey, propertyKey, ComparingSetting.Snapshot.Deserialize);

    public Task<IEnumerable<PropertyExtractionSetting.Snapshot>> SearchPropertyExtractionSettingSnapshot(Guid draftId, int? revision, string? typeKey)
        => Search(TargetPropertySetting.Extraction, draftId, revision, typeKey, PropertyExtractionSetting.Snapshot.Deserialize);

    public Task<IEnumerable<CategoryComparisonFilter.Snapshot>> SearchCategoryComparisonFilterSnapshot(Guid draftId, int? revision)
        => Query(MakeSearchUniqueKeySnapshotQueryString(TargetUniqueKeySetting.CategoryComparisonFilter, revision.HasValue), draftId, revision, null, null, CategoryComparisonFilter.Snapshot.Deserialize);

    /// <summary>
    /// A null typeKey selects the text that reads every type; otherwise only rows of that type are
    /// read.
    /// </summary>
    private Task<IEnumerable<T>> Search<T>(TargetPropertySetting target, Guid draftId, int? revision, string? typeKey, Func<string, T> deserialize)
        => Query(MakeSearchPropertySettingSnapshotQueryString(target, revision.HasValue, typeKey != null), draftId, revision, typeKey, null, deserialize);

    /// <summary>
    /// Returns the first row, or null when none matches; the class constraint lets T? be null.
    /// </summary>
    private async Task<T?> Find<T>(TargetPropertySetting target, Guid draftId, int? revision, string typeKey, string propertyKey, Func<string, T> deserialize)
        where T : class
        => (await Query(MakeFindPropertySettingSnapshotQueryString(target, revision.HasValue), draftId, revision, typeKey, propertyKey, deserialize)).FirstOrDefault();

    private async Task<IEnumerable<T>> Query<T>(string query, Guid draftId, int? revision, string? typeKey, string? propertyKey, Func<string, T> deserialize)
    {
        // The draft id is converted with ToDbId into the form the tables store. Revision, typeKey
        // and propertyKey are passed even when null.
        var snapshots = await _helper.QuerySnapshots(query, new { draftId = SqliteRepositoryHelper.ToDbId(draftId), revision, typeKey, propertyKey });
        // ToList runs deserialize on every row before returning, so the caller gets a filled list
        // rather than a deferred sequence.
        return snapshots.Select(deserialize).ToList();
    }
}
