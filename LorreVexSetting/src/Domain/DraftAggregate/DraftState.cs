/*
 * Defines the four draft states as Enumeration values: DraftInitialState on creation,
 * RevisionInitialState after a new revision, OnEdit after the first finished edit, and Fixed, in
 * which Draft refuses edits and new revisions.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    public class DraftState: Enumeration
    {
        public DraftState(int id, string name)
            : base(id, name)
        {
        }

        public static DraftState DraftInitialState    = new DraftState(1, nameof(DraftInitialState));
        public static DraftState RevisionInitialState = new DraftState(2, nameof(RevisionInitialState));
        public static DraftState OnEdit               = new DraftState(3, nameof(OnEdit));
        public static DraftState Fixed                = new DraftState(4, nameof(Fixed));
    }
}
