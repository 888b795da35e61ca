/*
 * Pairs an instance from the first side with its counterpart on the second side. For each side it
 * keeps ids, parent and child instance ids, the component it came from, and the global bounding
 * box and instance matrix, plus one shared result id and outcome. The parent and child ids let a
 * caller walk the instance tree on either side.
 */
namespace LorreVex.Report.API.DTO;

public class InstanceSummary
{
    public InstanceSummary()
    {
    }

    /// <summary>
    /// The copy is shallow: FirstChildInstanceIds and SecondChildInstanceIds are the same list
    /// objects as in the source, so adding a child id through the copy also changes the original.
    /// </summary>
    public InstanceSummary(InstanceSummary other)
    {
        FirstInstanceId = other.FirstInstanceId;
        SecondInstanceId = other.SecondInstanceId;
        FirstInstanceEnfId = other.FirstInstanceEnfId;
        SecondInstanceEnfId = other.SecondInstanceEnfId;
        FirstParentInstanceId = other.FirstParentInstanceId;
        SecondParentInstanceId = other.SecondParentInstanceId;
        FirstChildInstanceIds = other.FirstChildInstanceIds;
        SecondChildInstanceIds = other.SecondChildInstanceIds;
        FirstOriginalComponentId = other.FirstOriginalComponentId;
        SecondOriginalComponentId = other.SecondOriginalComponentId;
        FirstGlobalBoundingBox = other.FirstGlobalBoundingBox;
        SecondGlobalBoundingBox = other.SecondGlobalBoundingBox;
        FirstGlobalInstanceMatrix = other.FirstGlobalInstanceMatrix;
        SecondGlobalInstanceMatrix = other.SecondGlobalInstanceMatrix;
        InstanceResultId = other.InstanceResultId;
        Result = other.Result;
    }

    public string FirstInstanceId { get; set; }
    public string SecondInstanceId { get; set; }
    public string FirstInstanceEnfId { get; set; }
    public string SecondInstanceEnfId { get; set; }
    public string FirstParentInstanceId { get; set; }
    public string SecondParentInstanceId { get; set; }
    public List<string> FirstChildInstanceIds { get; set; }
    public List<string> SecondChildInstanceIds { get; set; }
    public string FirstOriginalComponentId { get; set; }
    public string SecondOriginalComponentId { get; set; }
    public string FirstGlobalBoundingBox { get; set; }
    public string SecondGlobalBoundingBox { get; set; }
    public string FirstGlobalInstanceMatrix { get; set; }
    public string SecondGlobalInstanceMatrix { get; set; }
    public string InstanceResultId { get; set; }
    public string Result { get; set; }
}
