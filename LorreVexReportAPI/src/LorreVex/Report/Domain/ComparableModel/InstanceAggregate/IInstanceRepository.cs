namespace LorreVex.Report.Domain.ComparableModel.InstanceAggregate;

public interface IInstanceRepository
{
    void BulkInsert(IEnumerable<Instance> instances);

    /// <summary>
    /// The instances whose original component is the given one.
    /// </summary>
    IEnumerable<Instance> GetAllInComponent(Guid componentId);

    ValueTask<Instance?> GetAsync(Guid id);
}
