/*
 * Bulk-writes component results and fetches the result of a single component pair through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.Compare.ComponentResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ComponentResultRepository(ReportContext context)
    : IComponentResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ComponentResult> componentResults)
    {
        _context.BulkInsert(componentResults);
    }

    public ComponentResult? GetByComponentPair(Guid componentPairId)
    {
        // Gives null when the pair has no result. Otherwise it takes the first matching row,
        // untracked; the query sets no order.
        return _context.ComponentResults.AsNoTracking().FirstOrDefault(x => x.ComponentPairId == componentPairId);
    }
}
