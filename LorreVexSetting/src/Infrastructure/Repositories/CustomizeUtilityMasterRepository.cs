/*
 * Stores customize utility masters as ordinary entity rows through the setting context; nothing is
 * written until the context saves.
 */
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// カスタマイズ用ユーティリティマスターリポジトリ
public class CustomizeUtilityMasterRepository(SettingContext context)
    : ICustomizeUtilityMasterRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public CustomizeUtilityMaster Add(CustomizeUtilityMaster master)
    {
        return _context.CustomizeUtilityMasters.Add(master).Entity;
    }

    public ValueTask<CustomizeUtilityMaster?> GetAsync(Guid id)
    {
        // FindAsync returns an already tracked instance without a query when there is one, and
        // null for an unknown id.
        return _context.CustomizeUtilityMasters.FindAsync(id);
    }
}
