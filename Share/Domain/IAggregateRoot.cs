namespace LorreVex.Share.Domain;

/// <summary>
/// Marks the entity through which an aggregate is loaded and saved.
/// </summary>
public interface IAggregateRoot
{
}
