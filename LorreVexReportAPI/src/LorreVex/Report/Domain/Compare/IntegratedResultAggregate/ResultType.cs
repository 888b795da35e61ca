using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Compare.IntegratedResultAggregate;

/// <summary>
/// Which result table an integrated result points into. Stored by Id, so stored ids must not change.
/// </summary>
public class ResultType : Enumeration
{
    public ResultType(int id, string name)
        : base(id, name)
    {
    }

    public static ResultType Component = new ResultType(1, nameof(Component));
    public static ResultType Element   = new ResultType(2, nameof(Element));
    public static ResultType Instance  = new ResultType(3, nameof(Instance));
    public static ResultType GeomDiff  = new ResultType(4, nameof(GeomDiff));
    public static ResultType BrepAttr  = new ResultType(5, nameof(BrepAttr));
}
