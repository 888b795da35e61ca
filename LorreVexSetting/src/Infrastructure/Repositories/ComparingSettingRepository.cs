/*
 * Comparing settings are identified per draft by a type key and a property key. Find rebuilds one
 * from its snapshot row. UndoRedo writes a setting's present state straight into the snapshot
 * table at the revision after the one given.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 比較判定設定リポジトリ
public class ComparingSettingRepository(SettingContext context, IRepositoryHelper helper)
    : IComparingSettingRepository
{
    /// <summary>
    /// Settings are not rows of their own: Add and Update stage the aggregate so the next save
    /// writes its events and snapshot, and Find rebuilds it from the newest snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly IRepositoryHelper _helper = helper ?? throw new ArgumentNullException(nameof(helper));
    public IUnitOfWork UnitOfWork => _context;

    public ComparingSetting Add(ComparingSetting setting)
    {
        _context.Stage(setting);
        return setting;
    }

    public async Task<ComparingSetting?> Find(Guid draftId, string typeKey, string propertyKey)
    {
        // Only the database is read, so a setting staged, or a snapshot written, since the last
        // save is not found until the context saves.
        var snapshot = await _helper.FindSnapshot(_context, SnapshotQuery.MakeFindPropertySettingSnapshotQueryString(SnapshotQuery.TargetPropertySetting.Comparing, false),
            new { draftId = SqliteRepositoryHelper.ToDbId(draftId), typeKey, propertyKey });
        return snapshot == null ? null : ComparingSetting.FromSnapshot(draftId, ComparingSetting.Snapshot.Deserialize(snapshot));
    }

    public void Update(ComparingSetting setting)
    {
        _context.Stage(setting);
    }

    public void UndoRedo(ComparingSetting setting, EventEntity eventEntity, int revision)
    {
        // The unique-key column is left null; a row with the same draft, revision, type and
        // property is overwritten rather than added.
        _context.WriteSnapshot(EventCategory.ComparingSetting, eventEntity.DraftId, revision + 1, setting.TypeKey, setting.PropertyKey, null, setting.MakeSnapshot().Serialize());
    }
}
