/*
 * Describes one grouping result and decides when two of them are equal. CandidatePairs is a flat
 * list read two ints at a time, and each int is an index into the persist-id alias list that the
 * enclosing data passes in. When both alias lists are supplied with ignoreOrder, pairs are
 * compared by the alias strings they resolve to, in any order. Otherwise the raw int lists must
 * match element by element.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorreVex.Report.API.Application.GroupingResultData
{
    public class GroupingResult
    {
        public string ElementType { get; set; }

        public string PropertyKey { get; set; }

        public List<int> CandidatePairs { get; set; }
    }

    public static class GroupingResultExtensions
    {
        public static bool DeepEquals(this GroupingResult self, GroupingResult other, bool ignoreOrder = false,
                List<string> selfPersistIdAliases = null, List<string> otherPersistIdAliases = null)
        {
            if (self.ElementType != other.ElementType)
            {
                return false;
            }

            if (self.PropertyKey != other.PropertyKey)
            {
                return false;
            }

            // Without both alias lists this path is skipped, so
            // GroupingResultEqualityComparer(true), which passes none, still compares
            // CandidatePairs in order.
            if (ignoreOrder && (selfPersistIdAliases != null) && (otherPersistIdAliases != null))
            {
                // それぞれのPersistIdの相手側の候補の探索するのはN^2のオーダーになる。
                // しかし、判定したい内容はどちらのモータで見ても結果は同じになるため、こまかく必要に応じてDiff判定を行わない
                // 例：
                // [-1]
                // [-1, 2]
                // 1test : 1でCompare.
                // 2test : 2につき,2test001.json で調査
                // 内容は同じだが、Exportした段階ではRelationが逆になる。
                // [-1]
                // [-1, 1]
                // 2test : 2でCompareした結果
                // 1test : 1test001.json で調査
                // 内容は同じだが、Exportした段階ではRelationが逆になる。
                if ((self.CandidatePairs.Count != other.CandidatePairs.Count))
                {
                    return false;
                }

                int number_of_same_candidate_pairs = 0;
                // Integer division: a list of 5 ints gives size 2, and the fifth int is never
                // read. Each index must lie inside its alias list, or the list indexer throws.
                int size = self.CandidatePairs.Count / 2;
                var matched = new bool[size];

                for (int idx0 = 0; idx0 < size; ++idx0)
                {

                    for (int idx1 = 0; idx1 < size; ++idx1)
                    {
                        if (matched[idx1])
                            continue;
                        // Example: self pair [0,1] with aliases [a,b] resolves to (a,b), and other
                        // pair [1,0] with aliases [b,a] also resolves to (a,b), so they match.
                        // Order inside a pair still counts, so (b,a) would not match.
                        if (selfPersistIdAliases[self.CandidatePairs[2 * idx0]] != otherPersistIdAliases[other.CandidatePairs[2 * idx1]])
                            continue;
                        if (selfPersistIdAliases[self.CandidatePairs[(2 * idx0) + 1]] != otherPersistIdAliases[other.CandidatePairs[(2 * idx1) + 1]])
                            continue;
                        matched[idx1] = true;
                        ++number_of_same_candidate_pairs;
                        break;
                    }

                }

                // Counts the self pairs that found a match; each other pair matches one self pair
                // at most, so self [(x,y),(x,y)] does not match other [(x,y),(z,w)].
                if (number_of_same_candidate_pairs == size)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                // A null other list gives false, while a null self list makes SequenceEqual throw.
                return other.CandidatePairs != null && self.CandidatePairs.SequenceEqual(other.CandidatePairs);
            }
        }
    }

    internal class GroupingResultEqualityComparer : System.Collections.Generic.IEqualityComparer<GroupingResult>
    {
        private bool _ignoreOrder;

        public GroupingResultEqualityComparer(bool ignoreOrder = false) => _ignoreOrder = ignoreOrder;

        public bool Equals(GroupingResult left, GroupingResult right)
            => left.DeepEquals(right, _ignoreOrder);

        /// <summary>
        /// SequenceEqual only calls Equals, so this identity-based hash is not used by the
        /// comparisons here.
        /// </summary>
        public int GetHashCode(GroupingResult val)
            => val.GetHashCode();
    }
}
