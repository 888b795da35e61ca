/*
 * Per-BrepAttrType counts of rows found same, different, or present only on the source or target
 * side.
 */
namespace LorreVex.Report.API.DTO;

public class BrepAttrTypeSummary
{
    public string BrepAttrType { get; set; }
    public int Same { get; set; }
    public int Diff { get; set; }
    public int SourceOnly { get; set; }
    public int TargetOnly { get; set; }
}
