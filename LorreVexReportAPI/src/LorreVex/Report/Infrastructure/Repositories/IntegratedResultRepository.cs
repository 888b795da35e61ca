/*
 * Bulk-writes integrated results and finds one by its ResultType together with its TypedResultId,
 * through the injected ReportContext.
 */
using LorreVex.Report.Domain.Compare.IntegratedResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class IntegratedResultRepository(ReportContext context)
    : IIntegratedResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<IntegratedResult> integratedResults)
    {
        _context.BulkInsert(integratedResults);
    }

    public IntegratedResult? GetByTypedId(ResultType resultType, Guid typedResultId)
    {
        // Both values must match. ResultType is stored as its id, so the comparison runs on that
        // integer column; the method gives null when nothing matches.
        return _context.IntegratedResults.AsNoTracking().FirstOrDefault(x => x.ResultType == resultType && x.TypedResultId == typedResultId);
    }
}
