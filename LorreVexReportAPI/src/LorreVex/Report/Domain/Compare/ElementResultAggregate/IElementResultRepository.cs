/*
 * Bulk-inserts element results; finds an element pair's result, or null.
 */
namespace LorreVex.Report.Domain.Compare.ElementResultAggregate;

public interface IElementResultRepository
{
    void BulkInsert(IEnumerable<ElementResult> elementResults);

    ElementResult? GetByElementPair(Guid elementPairId);
}
