/*
 * Holds a possible pairing of a first-side and a second-side EnfId, with field equality and a sort
 * by both IDs.
 */
using System.Diagnostics.CodeAnalysis;

namespace LorreVex.Report.API.Application.PreviewData;

public class CandidatePair
{
    public string? FirstEnfid { get; set; }
    public string? SecondEnfid { get; set; }
}

public static class CandidatePairExtensions
{
    /// <summary>
    /// Ordinal comparison of both IDs; two null IDs count as equal.
    /// </summary>
    public static bool DeepEquals(this CandidatePair self, CandidatePair other)
    {
        return self.FirstEnfid == other.FirstEnfid &&
                self.SecondEnfid == other.SecondEnfid;
    }

    /// <summary>
    /// The key joins the IDs with "-", so a null ID becomes an empty segment, e.g. "A-" when
    /// SecondEnfid is null.
    /// </summary>
    public static IOrderedEnumerable<CandidatePair> SortEx(this IEnumerable<CandidatePair> self)
    {
        return self.OrderBy(x => $"{x.FirstEnfid}-{x.SecondEnfid}");
    }
}

class CandidatePairEqualityComparer : IEqualityComparer<CandidatePair>
{
    public bool Equals(CandidatePair? left, CandidatePair? right)
    {
        return CandidatePairExtensions.DeepEquals(left!, right!);
    }

    public int GetHashCode([DisallowNull] CandidatePair val)
    {
        return val.GetHashCode();
    }
}
