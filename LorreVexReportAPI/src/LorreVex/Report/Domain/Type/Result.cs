using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.Type;

/// <summary>
/// Outcome of comparing two items or one property of them. Files name it by Name; the database
/// and the summary queries keep it by Id, so stored ids must not change.
/// </summary>
public class Result : Enumeration
{
    public Result(int id, string name)
        : base(id, name)
    {
    }

    public static Result Same        = new Result(1, nameof(Same));
    public static Result Diff        = new Result(2, nameof(Diff));
    public static Result SourceOnly  = new Result(3, nameof(SourceOnly));
    public static Result TargetOnly  = new Result(4, nameof(TargetOnly));
    public static Result CantCompare = new Result(5, nameof(CantCompare));
    public static Result NotCompare  = new Result(6, nameof(NotCompare));
}
