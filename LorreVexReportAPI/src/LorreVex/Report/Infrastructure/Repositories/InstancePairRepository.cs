/*
 * Bulk-writes instance pairs and reads back every pair of one configurator file through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.Mapping.InstancePairAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class InstancePairRepository(ReportContext context)
    : IInstancePairRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<InstancePair> instancePairs)
    {
        _context.BulkInsert(instancePairs);
    }

    public IEnumerable<InstancePair> GetAllPairInConfiguratorFile(Guid configuratorFileId)
    {
        // Pairs are selected by ConfiguratorFileId, not by component pair. The list is untracked
        // and empty when the file has none.
        return _context.InstancePairs.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).ToList();
    }
}
