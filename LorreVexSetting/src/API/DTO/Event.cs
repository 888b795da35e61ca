using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Infrastructure;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.API.DTO;

/// <summary>
/// A stored event of a draft; Category is the category's name and Type the id of its event type.
/// </summary>
public class Event
{
    public Guid DraftId { get; set; }
    public int Sequence { get; set; }
    public int BaseRevision { get; set; }
    public string Category { get; set; }
    public int Type { get; set; }
    public string ElementType { get; set; }
    public string Property { get; set; }
    public string UniqueKey { get; set; }
    public string Data { get; set; }

    public Event(EventEntity entity)
    {
        DraftId = entity.DraftId;
        Sequence = entity.Sequence;
        BaseRevision = entity.BaseRevision;
        Category = Enumeration.FromValue<EventCategory>(entity.Category).Name;
        Type = entity.Type;
        ElementType = entity.ElementType;
        Property = entity.Property;
        UniqueKey = entity.UniqueKey;
        Data = entity.Data;
    }
}

/// <summary>
/// Result of an undo or redo: the draft, the sequence reached and the events undone or redone.
/// </summary>
public class UndoRedoResult
{
    public Draft Draft { get; set; }
    public int Sequence { get; set; }
    public List<Event> Events { get; set; }

    public UndoRedoResult(Draft draft, int sequence, List<Event> events)
    {
        Draft = draft;
        Sequence = sequence;
        Events = events;
    }
}
