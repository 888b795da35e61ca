using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.ElementTypeAggregate
{
    /// <summary>
    /// Kind of value a property holds, and the target type of a logic; Any matches every kind.
    /// Stored ids must not change.
    /// </summary>
    public class ValueType : Enumeration
    {
        public ValueType(int id, string name)
            : base(id, name)
        {
        }

        public static ValueType Any     = new ValueType(1, nameof(Any));
        public static ValueType String  = new ValueType(2, nameof(String));
        public static ValueType Integer = new ValueType(3, nameof(Integer));
        public static ValueType Real    = new ValueType(4, nameof(Real));
        public static ValueType Boolean = new ValueType(5, nameof(Boolean));
    }
}
