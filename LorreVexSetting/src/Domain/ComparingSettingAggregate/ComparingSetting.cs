/*
 * Keeps one property's comparison choice inside a draft: an ExecutionType and a LogicSetting fixed
 * to the Compare category and the property's value type. Creation and each edit (Update, Enable,
 * Disable) are passed to draft.TryEdit as lambdas, and each ends by raising an event whose payload
 * is a Snapshot of the state after the change. UndoRedo and FromSnapshot set state without raising
 * events. Snapshot is both the event payload and the JSON form that FromSnapshot rebuilds from.
 */
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.Domain;
using Jil;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ComparingSettingAggregate
{
    /// <summary>
    /// Aggregate holding, per draft, type key and property key, whether the property's values are
    /// compared and the Compare logic of the property's value type. Enabled means Compare and
    /// disabled NotCompare.
    /// </summary>
    public class ComparingSetting : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public string PropertyKey { get; private set; }
        public ExecutionType ExecutionType { get; private set; }
        public LogicSetting Logic { get; private set; }

        protected ComparingSetting() { }
        protected ComparingSetting(Draft draft, string typeKey, Property property, ExecutionType executionType, ILogicSettingData logicData)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            PropertyKey = property.Key;
            ExecutionType = executionType;

            // Logic starts in Default mode, and logicData then picks the mode;
            // RawSnippetLogicSettingData, for example, gives Mode RawSnippet, LogicId null and no
            // parameters.
            Logic = new LogicSetting(draft.Id, LogicCategory.Compare, property.ValueType);
            logicData.Apply(draft, Logic);

            // The event comes last so its snapshot holds the applied logic.
            AddDomainEvent(new ComparingSettingCreated(draft, this));
        }

        /// <summary>
        /// Rejects a second setting for the same draft, type key and property key before any edit
        /// begins.
        /// </summary>
        public static async Task<ComparingSetting> CreateNew(Draft draft, string typeKey, Property property, ExecutionType executionType, ILogicSettingData logicData, DomainService.ConfigurationDomainService service)
        {
            // The check runs before TryEdit, so a duplicate throws SettingDomainException and no
            // setting or event is made.
            if (await service.IsComparingSettingExist(draft.Id, typeKey, property.Key)) { throw new SettingDomainException("Comparing setting is already exists."); }

            return CreateNewOnImport(draft, typeKey, property, executionType, logicData);
        }

        /// <summary>
        /// Import path: no duplicate check is made here.
        /// </summary>
        public static ComparingSetting CreateNewOnImport(Draft draft, string typeKey, Property property, ExecutionType executionType, ILogicSettingData logicData)
        {
            // draft.Id is the id handed to TryEdit, and the constructed setting is what TryEdit
            // returns to the caller.
            return draft.TryEdit(draft.Id, () => new ComparingSetting(draft, typeKey, property, executionType, logicData));
        }

        public void Update(Draft draft, ExecutionType executionType, ILogicSettingData logicData)
        {
            draft.TryEdit(DraftId, () =>
            {
                ExecutionType = executionType;
                // Applies to the existing LogicSetting; Set clears whatever the new mode does not
                // use, so a move from DefinedLogic to Default drops LogicId and the parameters.
                logicData.Apply(draft, Logic);

                AddDomainEvent(new ComparingSettingUpdated(draft, this));
            });
        }

        public void Enable(Draft draft)
        {
            draft.TryEdit(DraftId, () =>
            {
                // Only ExecutionType changes and Logic is kept; a setting on Reference also ends
                // on Compare.
                ExecutionType = ExecutionType.Compare;

                AddDomainEvent(new ComparingSettingEnabled(draft, this));
            });
        }

        public void Disable(Draft draft)
        {
            draft.TryEdit(DraftId, () =>
            {
                ExecutionType = ExecutionType.NotCompare;

                AddDomainEvent(new ComparingSettingDisabled(draft, this));
            });
        }

        /// <summary>
        /// Restores the enabled state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(bool isEnabled)
        {
            // Only Compare or NotCompare can result, e.g. false gives NotCompare; restoring
            // Reference needs the other overload.
            ExecutionType = isEnabled ? ExecutionType.Compare : ExecutionType.NotCompare;
        }

        /// <summary>
        /// Restores a state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(ExecutionType executionType, LogicSetting logic)
        {
            ExecutionType = executionType;
            // The LogicSetting passed in replaces the current object rather than being copied into
            // it.
            Logic = logic;
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static ComparingSetting FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            // The protected parameterless constructor raises no event. ExecutionType.FromValue
            // turns the stored id back into its type, so 2 gives NotCompare. Logic is bound to
            // draftId, because the snapshot holds no draft id.
            return new ComparingSetting()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,
                PropertyKey = snapshot.PropertyKey,
                ExecutionType = ExecutionType.FromValue<ExecutionType>(snapshot.ExecutionType),
                Logic = LogicSetting.FromSnapshot(draftId, snapshot.Logic),
            };
        }

        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public string PropertyKey { get; private set; }
            public int ExecutionType { get; private set; }
            public LogicSettingSnapshot Logic { get; private set; }

            Snapshot() { }
            public Snapshot(ComparingSetting setting)
            {
                TypeKey = setting.TypeKey;
                PropertyKey = setting.PropertyKey;
                // Enumerations are kept by id, so the JSON holds numbers; Logic is its own
                // snapshot with a copied parameter list.
                ExecutionType = setting.ExecutionType.Id;
                Logic = setting.Logic.MakeSnapshot();
            }

            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
