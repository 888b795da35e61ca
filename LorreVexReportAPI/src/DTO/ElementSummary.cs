/*
 * Pairs one element from the first side with its counterpart on the second side. For each side it
 * keeps ids, name, owning component, bounding box and reference plane, plus the shared element
 * type and the comparison outcome. The copy constructor duplicates every field so a caller can
 * derive a changed summary from an existing one.
 */
namespace LorreVex.Report.API.DTO;

public class ElementSummary
{
    public ElementSummary()
    {
    }

    /// <summary>
    /// Every field is a string, so the copy is independent of the source, and later changes to
    /// either object do not show in the other.
    /// </summary>
    public ElementSummary(ElementSummary other)
    {
        ElementType = other.ElementType;
        FirstElementId = other.FirstElementId;
        SecondElementId = other.SecondElementId;
        FirstElementEnfId = other.FirstElementEnfId;
        SecondElementEnfId = other.SecondElementEnfId;
        FirstElementCadId = other.FirstElementCadId;
        SecondElementCadId = other.SecondElementCadId;
        FirstElementName = other.FirstElementName;
        SecondElementName = other.SecondElementName;
        FirstOwnerComponentId = other.FirstOwnerComponentId;
        SecondOwnerComponentId = other.SecondOwnerComponentId;
        FirstElementBoundingBox = other.FirstElementBoundingBox;
        SecondElementBoundingBox = other.SecondElementBoundingBox;
        FirstElementReferencePlane = other.FirstElementReferencePlane;
        SecondElementReferencePlane = other.SecondElementReferencePlane;
        ElementResultId = other.ElementResultId;
        Result = other.Result;
    }

    public string ElementType { get; set; }
    public string FirstElementId { get; set; }
    public string SecondElementId { get; set; }
    public string FirstElementEnfId { get; set; }
    public string SecondElementEnfId { get; set; }
    public string FirstElementCadId { get; set; }
    public string SecondElementCadId { get; set; }
    public string FirstElementName { get; set; }
    public string SecondElementName { get; set; }
    public string FirstOwnerComponentId { get; set; }
    public string SecondOwnerComponentId { get; set; }
    public string FirstElementBoundingBox { get; set; }
    public string SecondElementBoundingBox { get; set; }
    public string FirstElementReferencePlane { get; set; }
    public string SecondElementReferencePlane { get; set; }
    /// <summary>
    /// ElementType, ElementResultId and Result are the only fields not split into first and second
    /// sides.
    /// </summary>
    public string ElementResultId { get; set; }
    public string Result { get; set; }
}
