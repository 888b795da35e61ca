using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.LogicAggregate
{
    /// <summary>
    /// Whether a logic parameter takes a value or the key of a property. Stored ids must not change.
    /// </summary>
    public class ParameterType : Enumeration
    {
        public ParameterType(int id, string name)
            : base(id, name)
        {
        }

        public static ParameterType Value    = new ParameterType(1, nameof(Value));
        public static ParameterType Property = new ParameterType(2, nameof(Property));
    }
}
