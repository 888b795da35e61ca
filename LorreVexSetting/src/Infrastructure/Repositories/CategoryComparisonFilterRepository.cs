/*
 * Category comparison filters are looked up by a unique key built from a type key and a category.
 * That key is either given whole or made by MakeUniqueKey. UndoRedo writes a filter's present
 * state straight into the snapshot table, outside the event path of a save.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// カテゴリ判定基準絞込設定リポジトリ
public class CategoryComparisonFilterRepository(SettingContext context, IRepositoryHelper helper)
    : ICategoryComparisonFilterRepository
{
    /// <summary>
    /// Settings are not rows of their own: Add and Update stage the aggregate so the next save
    /// writes its events and snapshot, and Find rebuilds it from the newest snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly IRepositoryHelper _helper = helper ?? throw new ArgumentNullException(nameof(helper));
    public IUnitOfWork UnitOfWork => _context;

    public CategoryComparisonFilter Add(CategoryComparisonFilter filter)
    {
        // Stage ignores a filter it already holds, so calling Add and then Update on one instance
        // stages it once.
        _context.Stage(filter);
        return filter;
    }

    public Task<CategoryComparisonFilter?> Find(Guid draftId, string typeKey, string category)
    {
        return Find(draftId, CategoryComparisonFilter.MakeUniqueKey(typeKey, category));
    }

    public async Task<CategoryComparisonFilter?> Find(Guid draftId, string uniqueKey)
    {
        // Only the database is read: a filter staged, or a snapshot written, since the last save
        // is not found until that save.
        var snapshot = await _helper.FindSnapshot(_context, SnapshotQuery.MakeFindUniqueKeySnapshotQueryString(SnapshotQuery.TargetUniqueKeySetting.CategoryComparisonFilter, false),
            new { draftId = SqliteRepositoryHelper.ToDbId(draftId), uniqueKey });
        return snapshot == null ? null : CategoryComparisonFilter.FromSnapshot(draftId, CategoryComparisonFilter.Snapshot.Deserialize(snapshot));
    }

    public void Update(CategoryComparisonFilter filter)
    {
        _context.Stage(filter);
    }

    public void UndoRedo(CategoryComparisonFilter filter, EventEntity eventEntity, int revision)
    {
        // Writes the filter's present state as the snapshot of revision + 1, with a null property
        // column. WriteSnapshot replaces a row with the same draft, revision, type, property and
        // unique key, so a repeated undo or redo leaves one row.
        _context.WriteSnapshot(EventCategory.CategoryComparisonFilter, eventEntity.DraftId, revision + 1, filter.TypeKey, null, filter.UniqueKey, filter.MakeSnapshot().Serialize());
    }
}
