using LorreVex.Setting.Domain.PropertyExtractionSettingAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// プロパティ抽出条件設定リポジトリ
public class PropertyExtractionSettingRepository(SettingContext context)
    : IPropertyExtractionSettingRepository
{
    /// <summary>
    /// Add stages the aggregate so the next save writes its events and snapshot.
    /// </summary>
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public PropertyExtractionSetting Add(PropertyExtractionSetting setting)
    {
        _context.Stage(setting);
        return setting;
    }
}
