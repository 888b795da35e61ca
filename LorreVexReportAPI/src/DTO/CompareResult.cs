/*
 * One property comparison between a first and second element: raw values, display forms, the
 * owning element id on each side, and the outcome in Result.
 */
namespace LorreVex.Report.API.DTO;

public class CompareResult
{
    public string PropertyKey { get; set; }
    public string FirstValue { get; set; }
    public string SecondValue { get; set; }
    public string FirstDisplayValue { get; set; }
    public string SecondDisplayValue { get; set; }
    public string FirstOwnerElementId { get; set; }
    public string SecondOwnerElementId { get; set; }
    public string Result { get; set; }
}
