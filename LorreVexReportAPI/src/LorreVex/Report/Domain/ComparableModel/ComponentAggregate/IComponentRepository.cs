/*
 * Bulk-inserts components, lists a model's components and finds one by id.
 */
namespace LorreVex.Report.Domain.ComparableModel.ComponentAggregate;

public interface IComponentRepository
{
    void BulkInsert(IEnumerable<Component> components);

    IEnumerable<Component> GetAllInModel(Guid modelId);

    ValueTask<Component?> GetAsync(Guid id);
}
