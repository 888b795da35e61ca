/*
 * Adds, loads and updates drafts as ordinary tracked rows of the setting context.
 */
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// ドラフトリポジトリ
public class DraftRepository(SettingContext context)
    : IDraftRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public Draft Add(Draft draft)
    {
        return _context.Drafts.Add(draft).Entity;
    }

    public ValueTask<Draft?> GetAsync(Guid id)
    {
        return _context.Drafts.FindAsync(id);
    }

    public void Update(Draft draft)
    {
        // Marks every column modified, attaching the draft if it was not tracked, so the next save
        // writes the whole row.
        _context.Entry(draft).State = EntityState.Modified;
    }
}
