using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.SimpleGroupingLogicAggregate
{
    /// <summary>
    /// Which core logic of a simple grouping logic a parameter is handed to. Stored ids must not
    /// change.
    /// </summary>
    public class GroupingLogicType : Enumeration
    {
        public GroupingLogicType(int id, string name)
            : base(id, name)
        {
        }

        public static GroupingLogicType Grouping           = new GroupingLogicType(1, nameof(Grouping));
        public static GroupingLogicType Compare            = new GroupingLogicType(2, nameof(Compare));
        public static GroupingLogicType SortForFirstModel  = new GroupingLogicType(3, nameof(SortForFirstModel));
        public static GroupingLogicType SortForSecondModel = new GroupingLogicType(4, nameof(SortForSecondModel));
    }
}
