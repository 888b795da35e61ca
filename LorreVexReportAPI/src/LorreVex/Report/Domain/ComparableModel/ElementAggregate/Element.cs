/*
 * Holds one element of a component: its type string, name, optional EnfId, CadId, optional
 * bounding box and reference plane, and the properties extracted for it. The constructor stores
 * only the owner component's Id and moves the given properties into a private list that callers
 * see read-only.
 */
using LorreVex.Report.Domain.ComparableModel.ComponentAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ComparableModel.ElementAggregate;

/// <summary>
/// An element of a component, of an element type named by the validation settings, with the
/// properties the validator extracted.
/// </summary>
public class Element : Entity, IAggregateRoot
{
    /// <summary>
    /// Backing list for Properties; only the constructor fills it, and nothing shown removes from
    /// it.
    /// </summary>
    private readonly List<ElementProperty> _properties = new List<ElementProperty>();

    public Guid OwnerComponentId { get; private set; }
    public string Type { get; private set; }
    public string Name { get; private set; }
    public string? EnfId { get; private set; }
    public string CadId { get; private set; }
    public BoundingBox? BoundingBox { get; private set; }
    public ReferencePlane? ReferencePlane { get; private set; }
    public IReadOnlyCollection<ElementProperty> Properties => _properties;

    protected Element() { }
    public Element(Component ownerComponent, string type, string name, string? enfId, string cadId,
        BoundingBox? boundingBox, ReferencePlane? referencePlane, IEnumerable<ElementProperty> properties)
    {
        Id = Guid.NewGuid();
        OwnerComponentId = ownerComponent.Id;
        Type = type;
        Name = name;
        EnfId = enfId;
        CadId = cadId;
        BoundingBox = boundingBox;
        ReferencePlane = referencePlane;
        // AddRange enumerates the sequence once; an empty sequence leaves the element with no
        // properties, and a null one throws.
        _properties.AddRange(properties);
    }
}
