/*
 * Score for one property key; Score may be null, and IsCalculated says whether it was computed.
 */
namespace LorreVex.Report.API.DTO;

public class MappingScore
{
    public string PropertyKey { get; set; }
    public double? Score { get; set; }
    public bool IsCalculated { get; set; }
}
