/*
 * Loads logics by id from the setting context, which also serves as the unit of work that saves
 * them.
 */
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Infrastructure.Repositories;

// ロジックリポジトリ
public class LogicRepository(SettingContext context)
    : ILogicRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ValueTask<Logic?> GetAsync(Guid id)
    {
        return _context.Logics.FindAsync(id);
    }
}
