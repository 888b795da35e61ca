using System.ComponentModel.DataAnnotations.Schema;

namespace LorreVex.Share.Domain;

/// <summary>
/// Base of every entity: an identity and the domain events raised since the last save.
/// </summary>
public abstract class Entity
{
    private List<object>? _domainEvents;

    public Guid Id { get; protected set; }

    /// <summary>
    /// Events in the order they were raised; the unit of work writes and clears them on save.
    /// </summary>
    [NotMapped]
    public IReadOnlyCollection<object> DomainEvents => (_domainEvents ??= new List<object>()).AsReadOnly();

    public void AddDomainEvent(object eventItem)
    {
        (_domainEvents ??= new List<object>()).Add(eventItem);
    }

    public void ClearDomainEvents()
    {
        _domainEvents?.Clear();
    }
}
