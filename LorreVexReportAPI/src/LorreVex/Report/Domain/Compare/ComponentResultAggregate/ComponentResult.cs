using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.ComponentResultAggregate;

/// <summary>
/// The comparison result of one component pair; its outcome is worked out by the summaries.
/// </summary>
public class ComponentResult : Entity, IAggregateRoot
{
    public Guid ConfiguratorFileId { get; private set; }
    public Guid ComponentPairId { get; private set; }

    protected ComponentResult() { }
    public ComponentResult(ConfiguratorFile configuratorFile, ComponentPair componentPair)
    {
        Id = Guid.NewGuid();
        ConfiguratorFileId = configuratorFile.Id;
        ComponentPairId = componentPair.Id;
    }
}
