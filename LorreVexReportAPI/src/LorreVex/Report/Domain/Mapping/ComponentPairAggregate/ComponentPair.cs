using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Mapping.ComponentPairAggregate;

/// <summary>
/// A component of the first model mapped to one of the second; a side is null when the component
/// has no counterpart. The result is null when the file leaves it to the summaries.
/// </summary>
public class ComponentPair : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public Guid? FirstComponentId { get; private set; }
    public Guid? SecondComponentId { get; private set; }
    public Result? Result { get; private set; }

    protected ComponentPair() { }
    public ComponentPair(ConfiguratorFile configuratorFile, Component? firstComponent, Component? secondComponent, Result? result)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        FirstComponentId = firstComponent?.Id;
        SecondComponentId = secondComponent?.Id;
        Result = result;
    }
}
