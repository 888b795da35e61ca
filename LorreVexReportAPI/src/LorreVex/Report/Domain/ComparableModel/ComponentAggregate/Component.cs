/*
 * Holds one component of a model: its kind, name, the EnfId and CadId strings, geometry type and
 * an optional bounding box. The constructor gives each new component a fresh Guid and keeps only
 * the owning model's Id, not the model object.
 */
using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ComparableModel.ComponentAggregate;

/// <summary>
/// A component of a model; its elements and instances refer to it by id.
/// </summary>
public class Component : Entity, IAggregateRoot
{
    public Guid ModelId { get; private set; }
    public ComponentType Type { get; private set; }
    public string Name { get; private set; }
    public string EnfId { get; private set; }
    public string CadId { get; private set; }
    public string GeometryType { get; private set; }
    public BoundingBox? BoundingBox { get; private set; }

    /// <summary>
    /// Parameterless constructor for building the object without arguments; the public constructor
    /// below is the one that fills every property.
    /// </summary>
    protected Component() { }
    public Component(Model model, ComponentType type, string name, string enfId, string cadId, string geometryType, BoundingBox? boundingBox)
    {
        Id = Guid.NewGuid();
        ModelId = model.Id;
        Type = type;
        Name = name;
        EnfId = enfId;
        CadId = cadId;
        GeometryType = geometryType;
        BoundingBox = boundingBox;
    }
}
