/*
 * Bulk-writes instance results and fetches the result of one instance pair through the injected
 * ReportContext.
 */
using LorreVex.Report.Domain.Compare.InstanceResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class InstanceResultRepository(ReportContext context)
    : IInstanceResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<InstanceResult> instanceResults)
    {
        _context.BulkInsert(instanceResults);
    }

    public InstanceResult? GetByInstancePair(Guid instancePairId)
    {
        // Gives null when the pair has no result. A result found comes untracked, with its owned
        // property result rows.
        return _context.InstanceResults.AsNoTracking().FirstOrDefault(x => x.InstancePairId == instancePairId);
    }
}
