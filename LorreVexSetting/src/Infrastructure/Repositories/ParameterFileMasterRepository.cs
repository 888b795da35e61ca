/*
 * Stores parameter file masters as ordinary entity rows through the setting context; nothing is
 * written until the context saves.
 */
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// パラメタファイルマスターリポジトリ
public class ParameterFileMasterRepository(SettingContext context)
    : IParameterFileMasterRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ParameterFileMaster Add(ParameterFileMaster master)
    {
        return _context.ParameterFileMasters.Add(master).Entity;
    }

    public ValueTask<ParameterFileMaster?> GetAsync(Guid id)
    {
        // FindAsync returns an already tracked instance without a query when there is one, and
        // null for an unknown id.
        return _context.ParameterFileMasters.FindAsync(id);
    }
}
