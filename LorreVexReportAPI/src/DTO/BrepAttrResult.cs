/*
 * Holds one attribute comparison row between a first and a second component, with per-side detail
 * kept in BrepAttrResultProperty. The copy constructor lets a caller duplicate a row and then
 * change fields on the copy.
 */
namespace LorreVex.Report.API.DTO;

public class BrepAttrResult
{
    public BrepAttrResult()
    {
    }

    /// <summary>
    /// The copy is shallow: strings are immutable, but FirstProperty and SecondProperty are the
    /// same objects as in the source, so editing their lists through one row also changes the
    /// other.
    /// </summary>
    public BrepAttrResult(BrepAttrResult other)
    {
        BrepAttrResultId = other.BrepAttrResultId;
        FirstComponentEnfId = other.FirstComponentEnfId;
        SecondComponentEnfId = other.SecondComponentEnfId;
        BrepAttrType = other.BrepAttrType;
        PropertyKey = other.PropertyKey;
        ValueType = other.ValueType;
        Result = other.Result;
        FirstProperty = other.FirstProperty;
        SecondProperty = other.SecondProperty;
    }

    public string BrepAttrResultId { get; set; }
    public string FirstComponentEnfId { get; set; }
    public string SecondComponentEnfId { get; set; }
    public string BrepAttrType { get; set; }
    public string PropertyKey { get; set; }
    public string ValueType { get; set; }
    public string Result { get; set; }
    public BrepAttrResultProperty FirstProperty { get; set; }
    public BrepAttrResultProperty SecondProperty { get; set; }
}

public class BrepAttrResultProperty
{
    public List<string> Values { get; set; }
    public string BoundingBox { get; set; }
    public List<string> RelatedEnfIds { get; set; }
    public List<string> RelatedCadIds { get; set; }
}
