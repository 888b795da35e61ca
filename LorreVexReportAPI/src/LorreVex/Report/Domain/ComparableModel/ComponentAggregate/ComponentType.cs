using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.ComparableModel.ComponentAggregate;

/// <summary>
/// Kind of a component: a part holds geometry, an assembly holds instances of other components.
/// Files name it by Name; the database keeps it by Id, so stored ids must not change.
/// </summary>
public class ComponentType : Enumeration
{
    public ComponentType(int id, string name)
        : base(id, name)
    {
    }

    public static ComponentType Part     = new ComponentType(1, nameof(Part));
    public static ComponentType Assembly = new ComponentType(2, nameof(Assembly));
}
