/*
 * Element type settings are keyed per draft by type key only. Find reads the snapshot row of the
 * Validation target, and UndoRedo writes the setting's present state into its snapshot table.
 */
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 要素種別設定リポジトリ
public class ElementTypeSettingRepository(SettingContext context, IRepositoryHelper helper)
    : IElementTypeSettingRepository
{
    /// <summary>
    /// Settings are not rows of their own: Add and Update stage the aggregate so the next save
    /// writes its events and snapshot, and Find rebuilds it from the newest snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly IRepositoryHelper _helper = helper ?? throw new ArgumentNullException(nameof(helper));
    public IUnitOfWork UnitOfWork => _context;

    public ElementTypeSetting Add(ElementTypeSetting setting)
    {
        _context.Stage(setting);
        return setting;
    }

    public async Task<ElementTypeSetting?> Find(Guid draftId, string typeKey)
    {
        // The query sees saved rows only, so a setting staged or snapshotted since the last save
        // is missing until then.
        var snapshot = await _helper.FindSnapshot(_context, SnapshotQuery.MakeFindElementSettingSnapshotQueryString(SnapshotQuery.TargetElementSetting.Validation, false),
            new { draftId = SqliteRepositoryHelper.ToDbId(draftId), typeKey });
        return snapshot == null ? null : ElementTypeSetting.FromSnapshot(draftId, ElementTypeSetting.Snapshot.Deserialize(snapshot));
    }

    public void Update(ElementTypeSetting setting)
    {
        _context.Stage(setting);
    }

    public void UndoRedo(ElementTypeSetting setting, EventEntity eventEntity, int revision)
    {
        // The property and unique-key columns stay null. The write at revision + 1 replaces an
        // existing row for the same draft and type key, so that revision keeps a single row for
        // the type.
        _context.WriteSnapshot(EventCategory.ElementTypeSetting, eventEntity.DraftId, revision + 1, setting.TypeKey, null, null, setting.MakeSnapshot().Serialize());
    }
}
