using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;

/// <summary>
/// One side of a B-rep attribute comparison: the values found, where, and the items they belong to.
/// </summary>
public class BrepAttrResultProperty
{
    public List<string>? Values { get; private set; }
    public BoundingBox? BoundingBox { get; private set; }
    public List<string>? RelatedEnfIds { get; private set; }
    public List<string>? RelatedCadIds { get; private set; }

    protected BrepAttrResultProperty() { }
    public BrepAttrResultProperty(List<string>? values, BoundingBox? boundingBox, List<string>? relatedEnfIds, List<string>? relatedCadIds)
    {
        Values = values;
        BoundingBox = boundingBox;
        RelatedEnfIds = relatedEnfIds;
        RelatedCadIds = relatedCadIds;
    }
}
