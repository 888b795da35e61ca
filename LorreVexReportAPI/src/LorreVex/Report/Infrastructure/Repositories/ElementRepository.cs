/*
 * Bulk-writes elements and reads them back by owning component or one at a time by id, through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ElementRepository(ReportContext context)
    : IElementRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<Element> elements)
    {
        _context.BulkInsert(elements);
    }

    public IEnumerable<Element> GetAllInComponent(Guid componentId)
    {
        // Each element comes with its owned rows from ElementProperties. The list is untracked and
        // empty for an unknown component.
        return _context.Elements.AsNoTracking().Where(x => x.OwnerComponentId == componentId).ToList();
    }

    public ValueTask<Element?> GetAsync(Guid id)
    {
        // Gives null for an unknown id; the element it returns is tracked. An element the context
        // already tracks comes back without a query.
        return _context.Elements.FindAsync(id);
    }
}
