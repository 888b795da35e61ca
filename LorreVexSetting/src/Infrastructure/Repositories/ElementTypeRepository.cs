/*
 * Element types are plain rows: they are added, listed, found by key or all removed, with changes
 * written when the context saves.
 */
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 要素種別リポジトリ
public class ElementTypeRepository(SettingContext context)
    : IElementTypeRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ElementType Add(ElementType elementType)
    {
        return _context.ElementTypes.Add(elementType).Entity;
    }

    public async Task<IEnumerable<ElementType>> GetAll()
    {
        return await _context.ElementTypes.ToListAsync();
    }

    public Task<ElementType?> GetByKeyAsync(string key)
    {
        // The key column holds the Value of ElementTypeKey, so comparing with a wrapped key lets
        // the conversion apply; the unique index allows at most one match.
        var typeKey = new ElementTypeKey(key);
        return _context.ElementTypes.FirstOrDefaultAsync(x => x.Key == typeKey);
    }

    public void Clear()
    {
        _context.ElementTypes.RemoveRange(_context.ElementTypes);
    }
}
