/*
 * Records one geometry difference between two components: its type and numeric id, per-side detail
 * in GeomDiffResultProperty, and data common to both sides in GeomDiffResultCommonProperty.
 */
namespace LorreVex.Report.API.DTO;

public class GeomDiffResult
{
    public GeomDiffResult()
    {
    }

    /// <summary>
    /// The copy is shallow: FirstProperty, SecondProperty and CommonProperty are shared with the
    /// source, including all their lists.
    /// </summary>
    public GeomDiffResult(GeomDiffResult other)
    {
        GeomDiffResultId = other.GeomDiffResultId;
        GeomDiffType = other.GeomDiffType;
        GeomDiffId = other.GeomDiffId;
        FirstComponentEnfId = other.FirstComponentEnfId;
        SecondComponentEnfId = other.SecondComponentEnfId;
        FirstProperty = other.FirstProperty;
        SecondProperty = other.SecondProperty;
        CommonProperty = other.CommonProperty;
    }

    public string GeomDiffResultId { get; set; }
    public string GeomDiffType { get; set; }
    /// <summary>
    /// GeomDiffId is the only numeric identifier here; every other id is a string.
    /// </summary>
    public long GeomDiffId { get; set; }
    public string FirstComponentEnfId { get; set; }
    public string SecondComponentEnfId { get; set; }
    public GeomDiffResultProperty FirstProperty { get; set; }
    public GeomDiffResultProperty SecondProperty { get; set; }
    public GeomDiffResultCommonProperty CommonProperty { get; set; }
}

public class GeomDiffResultProperty
{
    public string Feature { get; set; }
    /// <summary>
    /// Distances and boxes are kept as strings; only DistancesToRelatedEnfId holds numbers.
    /// </summary>
    public string MinDist { get; set; }
    public string MaxDist { get; set; }
    public string MaxDistCod { get; set; }
    public string MaxDistCodForDisplay { get; set; }
    public string LocalMMBox { get; set; }
    public List<string> RelatedEnfIds { get; set; }
    public List<string> RelatedCadIds { get; set; }
    public List<double> DistancesToRelatedEnfId { get; set; }
    public List<string> FeatureNames { get; set; }
    public List<string> RelevantVolumeEnfIds { get; set; }
}

public class GeomDiffResultCommonProperty
{
    public string PolygonInfo { get; set; }
}
