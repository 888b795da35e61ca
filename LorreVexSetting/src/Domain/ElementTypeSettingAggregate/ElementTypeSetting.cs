/*
 * Covers the life of an element type setting inside one draft. CreateNew asks the domain service
 * whether the type key already exists, then hands over to CreateNewOnImport, which builds the
 * setting inside the draft's TryEdit. The constructor raises a Created event and Update raises an
 * Updated event, and each event carries a snapshot of the whole setting. UndoRedo and FromSnapshot
 * set state directly and raise nothing, so replaying history adds no new events.
 */
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Share.Domain;
using Jil;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ElementTypeSettingAggregate
{
    /// <summary>
    /// Aggregate holding, per draft and type key, whether elements of the type are compared.
    /// </summary>
    public class ElementTypeSetting : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public ExecutionType ExecutionType { get; private set; }

        protected ElementTypeSetting() { }
        protected ElementTypeSetting(Draft draft, string typeKey, ExecutionType executionType)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            ExecutionType = executionType;

            // The event is raised last because its constructor snapshots the setting, which needs
            // every field to be set already.
            AddDomainEvent(new ElementTypeSettingCreated(draft, this));
        }

        public static async Task<ElementTypeSetting> CreateNew(Draft draft, string typeKey, ExecutionType executionType, DomainService.ConfigurationDomainService service)
        {
            // The check runs before TryEdit, so a duplicate is rejected before any edit begins.
            if (await service.IsElementTypeSettingExist(draft.Id, typeKey)) { throw new SettingDomainException("Element type setting is already exists."); }

            return CreateNewOnImport(draft, typeKey, executionType);
        }

        public static ElementTypeSetting CreateNewOnImport(Draft draft, string typeKey, ExecutionType executionType)
        {
            // The draft's own id is passed as the draft being edited. The constructor runs inside
            // TryEdit, and its result is returned.
            return draft.TryEdit(draft.Id, () => new ElementTypeSetting(draft, typeKey, executionType));
        }

        public void Update(Draft draft, ExecutionType executionType)
        {
            // The setting's stored DraftId is passed here, not draft.Id, so TryEdit receives the
            // draft that this setting belongs to.
            draft.TryEdit(DraftId, () =>
            {
                ExecutionType = executionType;

                // The event comes after the assignment, so its snapshot carries the new execution
                // type.
                AddDomainEvent(new ElementTypeSettingUpdated(draft, this));
            });
        }

        /// <summary>
        /// Restores a state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(ExecutionType executionType)
        {
            ExecutionType = executionType;
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static ElementTypeSetting FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            // The parameterless constructor adds no event. The snapshot holds no draft id, so the
            // caller's draftId binds the rebuilt setting.
            return new ElementTypeSetting()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,
                ExecutionType = ExecutionType.FromValue<ExecutionType>(snapshot.ExecutionType),
            };
        }

        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            /// <summary>
            /// Holds the Enumeration id, so the JSON stores a number, which FromSnapshot turns back
            /// into an ExecutionType.
            /// </summary>
            public int ExecutionType { get; private set; }

            Snapshot() { }
            public Snapshot(ElementTypeSetting setting)
            {
                TypeKey = setting.TypeKey;
                ExecutionType = setting.ExecutionType.Id;
            }

            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
