/*
 * Bulk-writes geometry difference results and reads back those of one component pair through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class GeomDiffResultRepository(ReportContext context)
    : IGeomDiffResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<GeomDiffResult> geomDiffResults)
    {
        _context.BulkInsert(geomDiffResults);
    }

    public IEnumerable<GeomDiffResult> GetAllInComponent(Guid componentPairId)
    {
        // Each result arrives with its first, second and common property rows from their own
        // tables. The list is untracked and empty when nothing matches.
        return _context.GeomDiffResults.AsNoTracking().Where(x => x.OwnerComponentPairId == componentPairId).ToList();
    }
}
