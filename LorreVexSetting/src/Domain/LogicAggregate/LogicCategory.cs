using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.LogicAggregate
{
    /// <summary>
    /// What a logic is for; the names are those of api/v1/logics/{category} and of the templates.
    /// Stored ids must not change.
    /// </summary>
    public class LogicCategory : Enumeration
    {
        public LogicCategory(int id, string name)
            : base(id, name)
        {
        }

        public static LogicCategory ExtractElements = new LogicCategory(1, nameof(ExtractElements));
        public static LogicCategory ExtractProperty = new LogicCategory(2, nameof(ExtractProperty));
        public static LogicCategory Score           = new LogicCategory(3, nameof(Score));
        public static LogicCategory Compare         = new LogicCategory(4, nameof(Compare));
        public static LogicCategory Sort            = new LogicCategory(5, nameof(Sort));
    }
}
