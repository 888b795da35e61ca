/*
 * Keeps one draft document's lifecycle: its state, its revision number and a counter for event
 * sequence numbers, and records each change as a domain event through the Entity base. Callers
 * wrap edits in TryEdit or TryEditAsync, which check the draft id and that the draft is not Fixed,
 * then bracket the action with BeginEdit and EndEdit. The outermost EndEdit moves an initial state
 * to OnEdit. TryAddNewRevision turns an OnEdit span into a new revision, and TryFix sets Fixed,
 * after which the edit methods throw.
 */
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Share.Domain;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.DraftAggregate
{
    /// <summary>
    /// 自身がマスターであり、ドラフトでもあるドキュメント.
    /// </summary>
    public class Draft: Entity, IAggregateRoot
    {
        public Guid         MasterId   { get; private set; }
        public int          BaseVersion { get; private set; }
        public int          Revision    { get; private set; }
        /// <summary>
        /// Within this class only NextEventSequence advances it, starting from 0.
        /// </summary>
        public int          EventSequence { get; private set; }
        public int          CurrentSequence { get; set; }
        public DraftState   State       { get; private set; }

        public bool         Fixed => State == DraftState.Fixed;


        /// <summary>
        /// Nesting depth of running edit calls: BeginEdit raises it and EndEdit lowers it, and only
        /// the call that takes it from 1 back to 0 may change State.
        /// </summary>
        int _tryEditing = 0;


        protected Draft() { }
        /// <summary>
        /// Starts in DraftInitialState with a fresh Id and Revision 0, and the DraftCreated event
        /// records BaseVersion.
        /// </summary>
        public Draft(Guid masterId, int baseVersion)
        {
            Id          = Guid.NewGuid();
            MasterId    = masterId;
            BaseVersion = baseVersion;
            State       = DraftState.DraftInitialState;

            AddDomainEvent(new DraftCreated(this));
            // Building DraftCreated's header takes the next event sequence, so CurrentSequence is read
            // after that event is added.
            CurrentSequence = EventSequence;
        }


        public int NextEventSequence()
        {
            // Pre-increment, so the first number handed out is 1 and each later call returns one
            // more, e.g. 1, 2, 3.
            return ++EventSequence;
        }

        /// <summary>
        /// Returns false without any change while the draft is still in an initial state, because
        /// nothing has been edited since the last revision. A Fixed draft throws.
        /// </summary>
        public bool TryAddNewRevision()
        {
            if(State == DraftState.Fixed) { throw new SettingDomainException("Failed to add new revision."); }
            // 新しいリビジョンに進ませていいかは、状態次第.
            if(State == DraftState.DraftInitialState || State == DraftState.RevisionInitialState) { return false; }

            // Among the four defined states, only OnEdit gets this far.
            State = DraftState.RevisionInitialState;

            // State is set before this event and Revision is raised after it, so DraftStateChanged
            // carries RevisionInitialState and RevisionAdded carries the new number, e.g. Revision
            // 2 gives NewRevision 3.
            AddDomainEvent(new DraftStateChanged(this));

            Revision++;

            AddDomainEvent(new RevisionAdded(this));

            return true;
        }

        /// <summary>
        /// Sets State and Revision directly, with no state checks and no domain event. A null state
        /// or a missing revision leaves that value as it is.
        /// </summary>
        public void UndoRedo(DraftState state, int? revision = null)
        {
            if(state != null){ this.State = state; }
            if(revision.HasValue) { this.Revision = revision.Value; }
        }

        /// <summary>
        /// Returns true when the draft ends up Fixed, including when it already was. Returns false
        /// only when a draft based on an existing version (BaseVersion above 0) has not been edited
        /// yet.
        /// </summary>
        public bool TryFix()
        {
            if (State == DraftState.Fixed) { return true; }

            // ベースバージョンよりも新しいバージョンを作成中で未編集の場合は、コミットできない.
            if (BaseVersion > 0 && State == DraftState.DraftInitialState) { return false; }
            // An open edit span is first turned into a revision, so its RevisionAdded comes before
            // the final DraftStateChanged. From RevisionInitialState, or from DraftInitialState
            // with BaseVersion 0, the draft goes straight to Fixed with no new revision.
            if (State == DraftState.OnEdit) { TryAddNewRevision(); }

            State = DraftState.Fixed;

            AddDomainEvent(new DraftStateChanged(this));

            return true;
        }

        /// <summary>
        /// All four TryEdit overloads share this pattern: check the token and the Fixed flag, run
        /// the action, then let EndEdit switch the state, so the action itself still sees the state
        /// from before the edit.
        /// </summary>
        public void TryEdit(Guid draftId, Action editAction)
        {
            if (draftId != Id) { throw new SettingDomainException("Token does not match."); }
            if (Fixed) { throw new SettingDomainException("Token has already been fixed."); }

            BeginEdit();
            editAction();
            EndEdit();
        }

        public T TryEdit<T>(Guid draftId, Func<T> editAction)
        {
            if (draftId != Id) { throw new SettingDomainException("Token does not match."); }
            if (Fixed) { throw new SettingDomainException("Token has already been fixed."); }

            BeginEdit();
            var r = editAction();
            EndEdit();

            return r;
        }

        public async Task TryEditAsync(Guid draftId, Func<Task> editAction)
        {
            if (draftId != Id) { throw new SettingDomainException("Token does not match."); }
            if (Fixed) { throw new SettingDomainException("Token has already been fixed."); }

            BeginEdit();
            await editAction();
            EndEdit();
        }

        public async Task<T> TryEditAsync<T>(Guid draftId, Func<Task<T>> editAction)
        {
            if (draftId != Id) { throw new SettingDomainException("Token does not match."); }
            if (Fixed) { throw new SettingDomainException("Token has already been fixed."); }

            BeginEdit();
            var r = await editAction();
            EndEdit();

            return r;
        }

        void BeginEdit()
        {
            // Nested calls are allowed; the depth is only logged.
            if (_tryEditing > 0) { Serilog.Log.Warning("Draft TryEdit Nested: " + _tryEditing.ToString()); }

            _tryEditing++;
        }

        void EndEdit()
        {
            // Only the outermost edit switches state, so nested edits raise at most one
            // DraftStateChanged, and an edit on a draft already OnEdit raises none.
            if (_tryEditing == 1)
            {
                if (State == DraftState.DraftInitialState || State == DraftState.RevisionInitialState)
                {
                    State = DraftState.OnEdit;
                    AddDomainEvent(new DraftStateChanged(this));
                }
            }


            _tryEditing--;
        }

    }
}
