/*
 * Raw and display values of one property on the first and second side, with no outcome field.
 */
namespace LorreVex.Report.API.DTO;

public class MappingResult
{
    public string PropertyKey { get; set; }
    public string FirstValue { get; set; }
    public string FirstDisplayValue { get; set; }
    public string SecondValue { get; set; }
    public string SecondDisplayValue { get; set; }
}
