/*
 * Describes one paired set of components, first and second side, from a configurator file. For
 * each side it keeps names, types, ids, geometry type and bounding box, alongside a shared result
 * id, the outcome, and three lists of per-type counts. The copy constructor lets a caller clone a
 * summary and adjust fields on the clone.
 */
namespace LorreVex.Report.API.DTO;

public class ComponentSummary
{
    public ComponentSummary()
    {
    }

    /// <summary>
    /// The copy is shallow: the three summary lists are the same list objects as in the source, so
    /// adding to or editing an entry through the copy also changes the original.
    /// </summary>
    public ComponentSummary(ComponentSummary other)
    {
        ConfiguratorFileId = other.ConfiguratorFileId;
        FirstComponentId = other.FirstComponentId;
        SecondComponentId = other.SecondComponentId;
        FirstComponentName = other.FirstComponentName;
        SecondComponentName = other.SecondComponentName;
        FirstComponentType = other.FirstComponentType;
        SecondComponentType = other.SecondComponentType;
        FirstComponentEnfId = other.FirstComponentEnfId;
        SecondComponentEnfId = other.SecondComponentEnfId;
        FirstComponentCadId = other.FirstComponentCadId;
        SecondComponentCadId = other.SecondComponentCadId;
        FirstComponentGeometryType = other.FirstComponentGeometryType;
        SecondComponentGeometryType = other.SecondComponentGeometryType;
        FirstComponentBoundingBox = other.FirstComponentBoundingBox;
        SecondComponentBoundingBox = other.SecondComponentBoundingBox;
        ComponentResultId = other.ComponentResultId;
        Result = other.Result;
        TypeSummaries = other.TypeSummaries;
        GeomDiffTypeSummaries = other.GeomDiffTypeSummaries;
        BrepAttrTypeSummaries = other.BrepAttrTypeSummaries;
    }

    public string ConfiguratorFileId { get; set; }
    public string FirstComponentId { get; set; }
    public string SecondComponentId { get; set; }
    public string FirstComponentName { get; set; }
    public string SecondComponentName { get; set; }
    public string FirstComponentType { get; set; }
    public string SecondComponentType { get; set; }
    public string FirstComponentEnfId { get; set; }
    public string SecondComponentEnfId { get; set; }
    public string FirstComponentCadId { get; set; }
    public string SecondComponentCadId { get; set; }
    public string FirstComponentGeometryType { get; set; }
    public string SecondComponentGeometryType { get; set; }
    public string FirstComponentBoundingBox { get; set; }
    public string SecondComponentBoundingBox { get; set; }
    public string ComponentResultId { get; set; }
    public string Result { get; set; }
    /// <summary>
    /// None of these three lists is initialised here, so each stays null until a caller assigns it.
    /// </summary>
    public List<TypeSummary> TypeSummaries { get; set; }
    public List<GeomDiffTypeSummary> GeomDiffTypeSummaries { get; set; }
    public List<BrepAttrTypeSummary> BrepAttrTypeSummaries { get; set; }
}
