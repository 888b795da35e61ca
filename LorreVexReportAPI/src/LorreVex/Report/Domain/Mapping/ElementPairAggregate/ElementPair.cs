using LorreVex.Report.Domain.ComparableModel.ElementAggregate;
using LorreVex.Report.Domain.Mapping.ComponentPairAggregate;
using LorreVex.Report.Domain.Type;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Mapping.ElementPairAggregate;

/// <summary>
/// An element of the first model mapped to one of the second, within a component pair; a side is
/// null when the element has no counterpart.
/// </summary>
public class ElementPair : Entity, IAggregateRoot
{
    public Guid OwnerComponentPairId { get; private set; }
    public Guid? FirstElementId { get; private set; }
    public Guid? SecondElementId { get; private set; }
    public Result? Result { get; private set; }

    protected ElementPair() { }
    public ElementPair(ComponentPair ownerComponentPair, Element? firstElement, Element? secondElement, Result? result)
    {
        Id = Guid.NewGuid();
        OwnerComponentPairId = ownerComponentPair.Id;
        FirstElementId = firstElement?.Id;
        SecondElementId = secondElement?.Id;
        Result = result;
    }
}
