/*
 * Bulk-inserts elements, lists one component's elements and finds one by id.
 */
namespace LorreVex.Report.Domain.ComparableModel.ElementAggregate;

public interface IElementRepository
{
    void BulkInsert(IEnumerable<Element> elements);

    IEnumerable<Element> GetAllInComponent(Guid componentId);

    ValueTask<Element?> GetAsync(Guid id);
}
