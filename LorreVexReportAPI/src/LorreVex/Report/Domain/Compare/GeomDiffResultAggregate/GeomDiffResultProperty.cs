/*
 * Holds what one side of a geometric difference shows: the feature, the minimum and maximum
 * distance as text, the optional point of the maximum distance with its display text, an optional
 * local box, and optional lists of related ids, distances, feature names and relevant volume ids.
 * The constructor stores each argument as given and checks nothing.
 */
using LorreVex.Report.Domain.Type;

namespace LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;

/// <summary>
/// What a geometric difference looks like on one side: the feature, the distances, the local box
/// and the items it relates to.
/// </summary>
public class GeomDiffResultProperty
{
    public string Feature { get; private set; }
    public string MinDist { get; private set; }
    public string MaxDist { get; private set; }
    public Point3D? MaxDistCod { get; private set; }
    public string MaxDistCodForDisplay { get; private set; }
    public BoundingBox? LocalMMBox { get; private set; }
    public List<string>? RelatedEnfIds { get; private set; }
    public List<string>? RelatedCadIds { get; private set; }
    /// <summary>
    /// Nothing ties its length to RelatedEnfIds; the constructor does not check that the two lists
    /// line up.
    /// </summary>
    public List<double>? DistancesToRelatedEnfId { get; private set; }
    public List<string>? FeatureNames { get; private set; }
    public List<string>? RelevantVolumeEnfIds { get; private set; }

    protected GeomDiffResultProperty() { }
    /// <summary>
    /// Each list reference is kept as passed, not copied, so later changes the caller makes to
    /// those lists show through these properties.
    /// </summary>
    public GeomDiffResultProperty(string feature, string minDist, string maxDist, Point3D? maxDistCod, string maxDistCodForDisplay,
        BoundingBox? localMMBox, List<string>? relatedEnfIds, List<string>? relatedCadIds, List<double>? distancesToRelatedEnfId,
        List<string>? featureNames, List<string>? relevantVolumeEnfIds)
    {
        Feature = feature;
        MinDist = minDist;
        MaxDist = maxDist;
        MaxDistCod = maxDistCod;
        MaxDistCodForDisplay = maxDistCodForDisplay;
        LocalMMBox = localMMBox;
        RelatedEnfIds = relatedEnfIds;
        RelatedCadIds = relatedCadIds;
        DistancesToRelatedEnfId = distancesToRelatedEnfId;
        FeatureNames = featureNames;
        RelevantVolumeEnfIds = relevantVolumeEnfIds;
    }
}
