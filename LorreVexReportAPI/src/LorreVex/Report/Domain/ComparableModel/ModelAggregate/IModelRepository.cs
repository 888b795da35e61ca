/*
 * Adds a model, returning it, and finds one by id.
 */
namespace LorreVex.Report.Domain.ComparableModel.ModelAggregate;

public interface IModelRepository
{
    Model Add(Model model);

    ValueTask<Model?> GetAsync(Guid id);
}
