namespace LorreVex.Report.Domain.Compare.GeomDiffResultAggregate;

/// <summary>
/// What both sides of a geometric difference share: the outline of the difference.
/// </summary>
public class GeomDiffResultCommonProperty
{
    public string PolygonInfo { get; private set; }

    protected GeomDiffResultCommonProperty() { }
    public GeomDiffResultCommonProperty(string polygonInfo)
    {
        PolygonInfo = polygonInfo;
    }
}
