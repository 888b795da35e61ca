/*
 * Bulk-inserts instance results; finds an instance pair's result, or null.
 */
namespace LorreVex.Report.Domain.Compare.InstanceResultAggregate;

public interface IInstanceResultRepository
{
    void BulkInsert(IEnumerable<InstanceResult> instanceResults);

    InstanceResult? GetByInstancePair(Guid instancePairId);
}
