/*
 * Says, for one property key, whether the two sides fall in the same group.
 */
namespace LorreVex.Report.API.DTO;

public class GroupingResultProperty
{
    public string PropertyKey { get; set; }
    public bool InSameGroup { get; set; }
}
