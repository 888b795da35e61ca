/*
 * One element's ids, type, name, bounding box and reference plane, all kept as strings.
 */
namespace LorreVex.Report.API.DTO;

public class Element
{
    public string Id { get; set; }
    public string CadId { get; set; }
    public string ElementType { get; set; }
    public string Name { get; set; }
    public string BoundingBox { get; set; }
    public string ReferencePlane { get; set; }
}
