using System.Reflection;

namespace LorreVex.Share.Domain;

/// <summary>
/// Class-based enumeration: each value is a public static field of the derived type, stored by Id
/// and shown by Name.
/// </summary>
public abstract class Enumeration : IComparable
{
    public int Id { get; private set; }
    public string Name { get; private set; }

    protected Enumeration(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public override string ToString() => Name;

    public static IEnumerable<T> GetAll<T>() where T : Enumeration
    {
        return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Select(f => f.GetValue(null))
            .OfType<T>();
    }

    public override bool Equals(object? obj)
    {
        return obj is Enumeration other && GetType() == other.GetType() && Id == other.Id;
    }

    public override int GetHashCode() => Id.GetHashCode();

    public int CompareTo(object? other) => Id.CompareTo(((Enumeration)other!).Id);

    /// <summary>
    /// Throws InvalidOperationException when no value has the id.
    /// </summary>
    public static T FromValue<T>(int value) where T : Enumeration
    {
        return Parse<T, int>(value, "value", item => item.Id == value);
    }

    /// <summary>
    /// The name must match exactly; throws InvalidOperationException when none does.
    /// </summary>
    public static T FromDisplayName<T>(string displayName) where T : Enumeration
    {
        return Parse<T, string>(displayName, "display name", item => item.Name == displayName);
    }

    private static T Parse<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
    {
        return GetAll<T>().FirstOrDefault(predicate)
            ?? throw new InvalidOperationException($"'{value}' is not a valid {description} in {typeof(T)}");
    }
}
