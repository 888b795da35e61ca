/*
 * Bulk-writes the execution properties of a configurator file and reads them back per file through
 * the injected ReportContext.
 */
using LorreVex.Report.Domain.Information.ExecutionPropertyAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ExecutionPropertyRepository(ReportContext context)
    : IExecutionPropertyRepository
{
    /// <summary>
    /// The null check runs when the repository is built, so a missing context fails at construction
    /// instead of at first use.
    /// </summary>
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ExecutionProperty> executionProperties)
    {
        _context.BulkInsert(executionProperties);
    }

    public IEnumerable<ExecutionProperty> GetAllInConfiguratorFile(Guid configuratorFileId)
    {
        return _context.ExecutionProperties.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).ToList();
    }
}
