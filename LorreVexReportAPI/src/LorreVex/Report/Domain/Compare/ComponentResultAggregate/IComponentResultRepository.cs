/*
 * Bulk-inserts component results; finds a pair's result, or null.
 */
namespace LorreVex.Report.Domain.Compare.ComponentResultAggregate;

public interface IComponentResultRepository
{
    void BulkInsert(IEnumerable<ComponentResult> componentResults);

    ComponentResult? GetByComponentPair(Guid componentPairId);
}
