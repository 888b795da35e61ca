/*
 * Per element type counts: same, different, source-only and target-only.
 */
namespace LorreVex.Report.API.DTO;

public class TypeSummary
{
    public string ElementType { get; set; }
    public int Same { get; set; }
    public int Diff { get; set; }
    public int SourceOnly { get; set; }
    public int TargetOnly { get; set; }
}
