/*
 * Bulk-writes components and reads them back either by model or one at a time by id, through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ComponentRepository(ReportContext context)
    : IComponentRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<Component> components)
    {
        _context.BulkInsert(components);
    }

    public IEnumerable<Component> GetAllInModel(Guid modelId)
    {
        // The rows are untracked, so changes to them are not saved; an unknown model gives an
        // empty list.
        return _context.Components.AsNoTracking().Where(x => x.ModelId == modelId).ToList();
    }

    /// <summary>
    /// FindAsync looks among the entities the context already tracks before it queries, and it
    /// tracks what it loads. It gives null for an unknown id.
    /// </summary>
    public ValueTask<Component?> GetAsync(Guid id)
    {
        return _context.Components.FindAsync(id);
    }
}
