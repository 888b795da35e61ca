/*
 * Bulk-writes the grouping results of a configurator file and reads back all results of one file
 * through the injected ReportContext.
 */
using LorreVex.Report.Domain.Mapping.GroupingResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class GroupingResultRepository(ReportContext context)
    : IGroupingResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<GroupingResult> groupingResults)
    {
        _context.BulkInsert(groupingResults);
    }

    public IEnumerable<GroupingResult> GetAllInConfiguratorFile(Guid configuratorFileId)
    {
        // Each result is loaded with its owned candidate pair rows. The list is untracked and
        // empty when the file has none.
        return _context.GroupingResults.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).ToList();
    }
}
