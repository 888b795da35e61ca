using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.ComparingSettingAggregate
{
    /// <summary>
    /// Whether an element type or property is compared, left out, or only used as a reference.
    /// Requests and the customize table give the name. Stored ids must not change.
    /// </summary>
    public class ExecutionType : Enumeration
    {
        public ExecutionType(int id, string name)
            : base(id, name)
        {
        }

        public static ExecutionType Compare    = new ExecutionType(1, nameof(Compare));
        public static ExecutionType NotCompare = new ExecutionType(2, nameof(NotCompare));
        public static ExecutionType Reference  = new ExecutionType(3, nameof(Reference));
    }
}
