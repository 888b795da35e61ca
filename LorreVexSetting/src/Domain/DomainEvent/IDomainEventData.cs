namespace LorreVex.Setting.Domain.DomainEvent
{
    /// <summary>
    /// Payload of an event, stored as the serialized text of its Data column.
    /// </summary>
    public interface IDomainEventData
    {
        string Serialize();
    }
}
