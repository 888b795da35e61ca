/*
 * Element extraction settings are found per draft by type key alone. Find turns the stored
 * snapshot text back into the aggregate through its Snapshot type.
 */
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;
using LorreVex.Setting.Infrastructure.Queries;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 要素抽出条件設定リポジトリ
public class ElementExtractionSettingRepository(SettingContext context, IRepositoryHelper helper)
    : IElementExtractionSettingRepository
{
    /// <summary>
    /// Add stages the aggregate so the next save writes its events and snapshot; Find rebuilds it
    /// from the newest snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    private readonly IRepositoryHelper _helper = helper ?? throw new ArgumentNullException(nameof(helper));
    public IUnitOfWork UnitOfWork => _context;

    public ElementExtractionSetting Add(ElementExtractionSetting setting)
    {
        // The same instance is returned; Stage keeps it only once, however often it is added.
        _context.Stage(setting);
        return setting;
    }

    public async Task<ElementExtractionSetting?> Find(Guid draftId, string typeKey)
    {
        // Only rows saved to the database are read; a setting staged in this context is not seen
        // until it is saved.
        var snapshot = await _helper.FindSnapshot(_context, SnapshotQuery.MakeFindElementSettingSnapshotQueryString(SnapshotQuery.TargetElementSetting.Extraction, false),
            new { draftId = SqliteRepositoryHelper.ToDbId(draftId), typeKey });
        return snapshot == null ? null : ElementExtractionSetting.FromSnapshot(draftId, ElementExtractionSetting.Snapshot.Deserialize(snapshot));
    }
}
