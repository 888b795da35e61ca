/*
 * Stores extraction setting masters as ordinary entity rows through the setting context; nothing
 * is written until the context saves.
 */
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 抽出設定マスターリポジトリ
public class ExtractionSettingMasterRepository(SettingContext context)
    : IExtractionSettingMasterRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ExtractionSettingMaster Add(ExtractionSettingMaster master)
    {
        return _context.ExtractionSettingMasters.Add(master).Entity;
    }

    public ValueTask<ExtractionSettingMaster?> GetAsync(Guid id)
    {
        // FindAsync returns an already tracked instance without a query when there is one, and
        // null for an unknown id.
        return _context.ExtractionSettingMasters.FindAsync(id);
    }
}
