namespace LorreVex.Report.Domain.Type;

/// <summary>
/// The plane an element is placed on: a point of it and its normal, written as
/// "originX,originY,originZ,normalX,normalY,normalZ".
/// </summary>
public class ReferencePlane
{
    public Point3D Origin { get; }
    public Point3D Normal { get; }

    public ReferencePlane(Point3D origin, Point3D normal)
    {
        Origin = origin ?? throw new ArgumentNullException(nameof(origin));
        Normal = normal ?? throw new ArgumentNullException(nameof(normal));
    }

    /// <summary>
    /// Null gives null; any other text must hold six numbers.
    /// </summary>
    public static ReferencePlane? Parse(string? text)
    {
        if (text == null)
        {
            return null;
        }

        var v = Numbers.Parse(text, 6, nameof(ReferencePlane));
        return new ReferencePlane(new Point3D(v[0], v[1], v[2]), new Point3D(v[3], v[4], v[5]));
    }

    public override string ToString() => Numbers.Format(Origin.ToList().Concat(Normal.ToList()));
}
