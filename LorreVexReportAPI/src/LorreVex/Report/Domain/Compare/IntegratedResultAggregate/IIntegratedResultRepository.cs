/*
 * Bulk-inserts integrated results; finds one by result type and typed id, or null.
 */
namespace LorreVex.Report.Domain.Compare.IntegratedResultAggregate;

public interface IIntegratedResultRepository
{
    void BulkInsert(IEnumerable<IntegratedResult> integratedResults);

    IntegratedResult? GetByTypedId(ResultType resultType, Guid typedResultId);
}
