using System;

namespace LorreVex.Setting.Domain.ElementTypeAggregate
{
    /// <summary>
    /// Key of an element type, as the customize table and every setting name it.
    /// </summary>
    public class ElementTypeKey : IEquatable<ElementTypeKey>
    {
        public ElementTypeKey(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public bool Equals(ElementTypeKey other) => other is not null && Value == other.Value;
        public override bool Equals(object obj) => Equals(obj as ElementTypeKey);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}
