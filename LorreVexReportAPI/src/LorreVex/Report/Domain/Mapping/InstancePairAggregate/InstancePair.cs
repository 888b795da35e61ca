using LorreVex.Report.Domain.ComparableModel.InstanceAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Mapping.InstancePairAggregate;

/// <summary>
/// An instance of the first model mapped to one of the second; a side is null when the instance
/// has no counterpart.
/// </summary>
public class InstancePair : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public Guid? FirstInstanceId { get; private set; }
    public Guid? SecondInstanceId { get; private set; }
    public Result? Result { get; private set; }

    protected InstancePair() { }
    public InstancePair(ConfiguratorFile configuratorFile, Instance? firstInstance, Instance? secondInstance, Result? result)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        FirstInstanceId = firstInstance?.Id;
        SecondInstanceId = secondInstance?.Id;
        Result = result;
    }
}
