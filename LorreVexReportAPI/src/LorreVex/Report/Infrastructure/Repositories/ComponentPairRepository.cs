/*
 * Writes the component pairs of a configurator file in bulk and reads back all pairs of one file
 * through the injected ReportContext.
 */
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ComponentPairRepository(ReportContext context)
    : IComponentPairRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ComponentPair> componentPairs)
    {
        _context.BulkInsert(componentPairs);
    }

    public IEnumerable<ComponentPair> GetAllPairInConfiguratorFile(Guid configuratorFileId)
    {
        // ToList runs the query at once, so the caller gets an untracked list rather than a
        // deferred query. The list is empty when the file has no pairs.
        return _context.ComponentPairs.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).ToList();
    }
}
