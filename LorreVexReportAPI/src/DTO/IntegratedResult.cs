/*
 * Links an id to a result of a given ResultType through its ResultId.
 */
namespace LorreVex.Report.API.DTO;

public class IntegratedResult
{
    public string Id { get; set; }
    public string ResultType { get; set; }
    public string ResultId { get; set; }
}
