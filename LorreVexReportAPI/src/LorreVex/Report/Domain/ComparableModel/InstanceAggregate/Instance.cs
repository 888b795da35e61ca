using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ComparableModel.InstanceAggregate;

/// <summary>
/// A placed occurrence of a component in the assembly tree of a model. The alias index names it
/// within its model; the root instance has no parent.
/// </summary>
public class Instance : Entity, IAggregateRoot
{
    private readonly List<InstanceProperty> _properties = new List<InstanceProperty>();

    public Guid OriginalComponentId { get; private set; }
    public Guid? OriginalInstanceId { get; private set; }
    public Guid? ParentInstanceId { get; private set; }
    public List<Guid> ChildInstanceIds { get; private set; } = new List<Guid>();
    public int AliasIndex { get; private set; }
    public string EnfId { get; private set; }
    public BoundingBox? GlobalBoundingBox { get; private set; }
    public InstanceMatrix? GlobalInstanceMatrix { get; private set; }
    public IReadOnlyCollection<InstanceProperty> Properties => _properties;

    protected Instance() { }
    public Instance(Component originalComponent, Element? originalInstance, Instance? parentInstance, int aliasIndex, string enfId,
        BoundingBox? globalBoundingBox, InstanceMatrix? globalInstanceMatrix, IEnumerable<InstanceProperty> properties)
    {
        Id = Guid.NewGuid();
        OriginalComponentId = originalComponent.Id;
        OriginalInstanceId = originalInstance?.Id;
        ParentInstanceId = parentInstance?.Id;
        AliasIndex = aliasIndex;
        EnfId = enfId;
        GlobalBoundingBox = globalBoundingBox;
        GlobalInstanceMatrix = globalInstanceMatrix;
        _properties.AddRange(properties);
    }

    /// <summary>
    /// Replaces the children, in the order given.
    /// </summary>
    public void SetChildInstanceIds(IEnumerable<Guid> childInstanceIds)
    {
        ChildInstanceIds = childInstanceIds.ToList();
    }
}
