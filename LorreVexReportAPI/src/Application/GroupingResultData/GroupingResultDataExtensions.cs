/*
 * Compares two grouping result sets, either position by position or as unordered collections. In
 * the unordered mode, each result on one side is paired greedily with the first unused equal
 * result on the other side. Candidate pair indices are resolved through each side's own alias
 * list, so the two sides may number their ids differently. The ordered mode compares the results
 * and the alias lists element by element.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorreVex.Report.API.Application.GroupingResultData
{

    public class GroupingResultData
    {
        public string version { get; set; }

        public List<string> PersistentIdAliases { get; set; }

        public List<GroupingResult> GroupingResults { get; set; }

    }

    public static class GroupingResultDataExtensions
    {
        public static bool DeepEquals(this GroupingResultData self, GroupingResultData other, bool ignoreOrder = false)
        {
            if (ignoreOrder)
            {
                // Both counts are checked first. With equal result counts, one match per self
                // result means each other result was used exactly once.
                if (self.GroupingResults.Count != other.GroupingResults.Count)
                {
                    return false;
                }

                if (self.PersistentIdAliases.Count != other.PersistentIdAliases.Count)
                {
                    return false;
                }

                int number_of_same_results = 0;
                // Holds the other results already claimed. GroupingResult declares no Equals, so
                // the set tracks object identity, and two identical result objects can each be
                // claimed once.
                var matched = new HashSet<GroupingResult>();

                foreach (var self_grouping_result in self.GroupingResults)
                {
                    foreach (var other_grouping_result in other.GroupingResults)
                    {
                        if (!matched.Contains(other_grouping_result) && self_grouping_result.DeepEquals(other_grouping_result, true, self.PersistentIdAliases, other.PersistentIdAliases))
                        {
                            matched.Add(other_grouping_result);
                            ++number_of_same_results;
                            // Stops at the first match. As in the pair matching, one other result
                            // satisfies one self result at most.
                            break;
                        }
                    }
                }

                if (number_of_same_results == self.GroupingResults.Count)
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
                // Alias strings must match in the same order here, because the raw candidate
                // indices are compared directly.
                return self.GroupingResults.SequenceEqual(other.GroupingResults, new GroupingResultEqualityComparer())
                    && self.PersistentIdAliases.SequenceEqual(other.PersistentIdAliases);
            }
        }
    }
}
