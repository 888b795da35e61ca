namespace LorreVex.Setting.Infrastructure.Repositories;

/// <summary>
/// Reads a draft's event history. Sequences may have gaps (events undone and then replaced), so
/// the neighbours of a sequence are looked up rather than counted.
/// </summary>
public interface IEventRepository
{
    /// <summary>
    /// The draft's current sequence: the newest event not undone.
    /// </summary>
    int GetCurrentSequence(Guid draftId);

    /// <summary>
    /// The nearest earlier sequence of the draft, or null.
    /// </summary>
    int? GetPrevSequence(Guid draftId, int sequence);

    /// <summary>
    /// The nearest later sequence of the draft, or null.
    /// </summary>
    int? GetNextSequence(Guid draftId, int sequence);

    /// <summary>
    /// The draft's newest sequence, or null when it has no event.
    /// </summary>
    int? GetLatestSequence(Guid draftId);

    EventEntity GetEvent(Guid draftId, int sequence);
}
