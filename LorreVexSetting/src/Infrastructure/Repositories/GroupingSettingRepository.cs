/*
 * Grouping settings are identified per draft by a type key and a property key. Find rebuilds one
 * from its snapshot row. UndoRedo writes a setting's present state straight into the snapshot
 * table at the revision after the one given.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// グルーピング設定リポジトリ
public class GroupingSettingRepository(SettingContext context, IRepositoryHelper helper)
    : IGroupingSettingRepository
{
    /// <summary>
    /// Settings are not rows of their own: Add and Update stage the aggregate so the next save
    /// writes its events and snapshot, and Find rebuilds it from the newest snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly IRepositoryHelper _helper = helper ?? throw new ArgumentNullException(nameof(helper));
    public IUnitOfWork UnitOfWork => _context;

    public GroupingSetting Add(GroupingSetting setting)
    {
        _context.Stage(setting);
        return setting;
    }

    public async Task<GroupingSetting?> Find(Guid draftId, string typeKey, string propertyKey)
    {
        // Only the database is read, so a setting staged, or a snapshot written, since the last
        // save is not found until the context saves.
        var snapshot = await _helper.FindSnapshot(_context, SnapshotQuery.MakeFindPropertySettingSnapshotQueryString(SnapshotQuery.TargetPropertySetting.Grouping, false),
            new { draftId = SqliteRepositoryHelper.ToDbId(draftId), typeKey, propertyKey });
        return snapshot == null ? null : GroupingSetting.FromSnapshot(draftId, GroupingSetting.Snapshot.Deserialize(snapshot));
    }

    public void Update(GroupingSetting setting)
    {
        _context.Stage(setting);
    }

    public void UndoRedo(GroupingSetting setting, EventEntity eventEntity, int revision)
    {
        // The unique-key column is left null; a row with the same draft, revision, type and
        // property is overwritten rather than added.
        _context.WriteSnapshot(EventCategory.GroupingSetting, eventEntity.DraftId, revision + 1, setting.TypeKey, setting.PropertyKey, null, setting.MakeSnapshot().Serialize());
    }
}
