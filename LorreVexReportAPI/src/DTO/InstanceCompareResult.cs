/*
 * One property comparison between a first and second instance: raw and display values, the owning
 * instance id on each side, and the outcome.
 */
namespace LorreVex.Report.API.DTO;

public class InstanceCompareResult
{
    public string PropertyKey { get; set; }
    public string FirstValue { get; set; }
    public string SecondValue { get; set; }
    public string FirstDisplayValue { get; set; }
    public string SecondDisplayValue { get; set; }
    public string FirstOwnerInstanceId { get; set; }
    public string SecondOwnerInstanceId { get; set; }
    public string Result { get; set; }
}
