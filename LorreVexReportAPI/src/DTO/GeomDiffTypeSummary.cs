/*
 * Count of geometry differences found for one difference type.
 */
namespace LorreVex.Report.API.DTO;

public class GeomDiffTypeSummary
{
    public string GeomDiffType { get; set; }
    public int Diff { get; set; }
}
