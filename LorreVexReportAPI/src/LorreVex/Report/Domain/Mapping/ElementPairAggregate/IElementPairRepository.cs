/*
 * Bulk-inserts element pairs and lists the pairs of one component pair.
 */
namespace LorreVex.Report.Domain.Mapping.ElementPairAggregate;

public interface IElementPairRepository
{
    void BulkInsert(IEnumerable<ElementPair> elementPairs);

    IEnumerable<ElementPair> GetAllPairInComponent(Guid componentPairId);
}
