/*
 * Per element type and category counts of properties found same, different, or not comparable.
 */
namespace LorreVex.Report.API.DTO;

public class CategorySummary
{
    public string ElementType { get; set; }
    public string Category { get; set; }
    public int Same { get; set; }
    public int Diff { get; set; }
    public int CantCompare { get; set; }
}
