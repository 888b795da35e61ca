/*
 * Pairs two components of a configurator file with per-type geometry difference counts. Unlike
 * ComponentSummary, it has no Result, no bounding boxes and no copy constructor.
 */
namespace LorreVex.Report.API.DTO;

public class GeomDiffComponentSummary
{
    public string ConfiguratorFileId { get; set; }
    public string FirstComponentId { get; set; }
    public string SecondComponentId { get; set; }
    public string FirstComponentName { get; set; }
    public string SecondComponentName { get; set; }
    public string FirstComponentType { get; set; }
    public string SecondComponentType { get; set; }
    public string FirstComponentEnfId { get; set; }
    public string SecondComponentEnfId { get; set; }
    public List<GeomDiffTypeSummary> GeomDiffTypeSummaries { get; set; }
}
