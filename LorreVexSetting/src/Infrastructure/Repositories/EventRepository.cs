/*
 * Reads a draft's event rows and its current sequence from the setting context; nothing here
 * writes.
 */
namespace LorreVex.Setting.Infrastructure.Repositories;

// イベントリポジトリ
public class EventRepository(SettingContext context)
    : IEventRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));

    public int GetCurrentSequence(Guid draftId)
    {
        // Find checks tracked drafts before the database; the null-forgiving operator means an
        // unknown draft throws instead of returning.
        return _context.Drafts.Find(draftId)!.CurrentSequence;
    }

    public int? GetPrevSequence(Guid draftId, int sequence)
    {
        // Casting to int? makes Max return null over no rows instead of throwing.
        return _context.Events.Where(x => x.DraftId == draftId && x.Sequence < sequence).Max(x => (int?)x.Sequence);
    }

    public int? GetNextSequence(Guid draftId, int sequence)
    {
        return _context.Events.Where(x => x.DraftId == draftId && x.Sequence > sequence).Min(x => (int?)x.Sequence);
    }

    public int? GetLatestSequence(Guid draftId)
    {
        return _context.Events.Where(x => x.DraftId == draftId).Max(x => (int?)x.Sequence);
    }

    public EventEntity GetEvent(Guid draftId, int sequence)
    {
        // First throws when the draft has no event with this sequence.
        return _context.Events.First(x => x.DraftId == draftId && x.Sequence == sequence);
    }
}
