/*
 * Bulk-writes instances and reads them back by component or one at a time by id, through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class InstanceRepository(ReportContext context)
    : IInstanceRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<Instance> instances)
    {
        _context.BulkInsert(instances);
    }

    public IEnumerable<Instance> GetAllInComponent(Guid componentId)
    {
        // Matches on OriginalComponentId. Each instance comes untracked, with its owned
        // InstanceProperties rows.
        return _context.Instances.AsNoTracking().Where(x => x.OriginalComponentId == componentId).ToList();
    }

    public ValueTask<Instance?> GetAsync(Guid id)
    {
        // Gives null for an unknown id; the instance found is tracked by the context, so changes
        // to it can be saved.
        return _context.Instances.FindAsync(id);
    }
}
