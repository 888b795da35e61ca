/*
 * Names the three kinds of draft event, Created, StateChanged and RevisionAdded, as Enumeration
 * values whose ids 1 to 3 each draft event writes into its header as its event type id.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public class DraftDomainEventType: Enumeration
    {
        public DraftDomainEventType(int id, string name)
            :base(id, name)
        {
        }

        public static DraftDomainEventType Created      = new DraftDomainEventType(1, nameof(Created));
        public static DraftDomainEventType StateChanged = new DraftDomainEventType(2, nameof(StateChanged));
        public static DraftDomainEventType RevisionAdded = new DraftDomainEventType(3, nameof(RevisionAdded));
    }
}
