/*
 * Holds, per draft and element type key, two logic settings: one that extracts elements (any value
 * type) and one that yields the element's display name as a string. Creation and updates run
 * inside the draft's TryEdit. They therefore fail on a Fixed draft or a mismatched id, and move
 * the draft to OnEdit. Each raises an event holding a full Snapshot of both logic settings.
 * FromSnapshot rebuilds a setting from a snapshot without events, and PlayBackDomainEvent replays
 * the snapshots of Updated events onto it before binding it to a draft.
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
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorreVex.Setting.Domain.ElementExtractionSettingAggregate
{
    public class ElementExtractionSetting: Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        /// <summary>
        /// Both logic settings are bound to the draft id passed when they are made or rebuilt.
        /// </summary>
        private LogicSetting _extractionLogicSetting;
        private LogicSetting _displayNameLogicSetting;

        protected ElementExtractionSetting() { }
        /// <summary>
        /// Both logic settings are filled before the Created event is raised, so its snapshot holds
        /// the applied data rather than empty settings.
        /// </summary>
        protected ElementExtractionSetting(Draft draft, string typeKey, ILogicSettingData extractionLogicData, ILogicSettingData displayNameLogicData)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;

            _extractionLogicSetting = new LogicSetting(draft.Id, LogicCategory.ExtractElements, ElementTypeAggregate.ValueType.Any);
            extractionLogicData.Apply(draft, _extractionLogicSetting);

            _displayNameLogicSetting = new LogicSetting(draft.Id, LogicCategory.ExtractProperty, ElementTypeAggregate.ValueType.String);
            displayNameLogicData.Apply(draft, _displayNameLogicSetting);


            AddDomainEvent(new ElementExtractionSettingCreated(draft, this));
        }

        public static async Task<ElementExtractionSetting> CreateNew(Draft draft, string typeKey, ILogicSettingData extractionLogicData, ILogicSettingData displayNameLogicData, DomainService.ConfigurationDomainService service)
        {
            // A setting with the same draft id and type key must not already exist; this check is
            // what makes CreateNew async.
            if (await service.IsElementExtractionSettingExist(draft.Id, typeKey)) { throw new SettingDomainException("Element extraction setting is already exists."); }

            // Built inside TryEdit so the creation counts as an edit of the draft. TryEdit throws
            // for a Fixed draft before anything is built.
            return draft.TryEdit(draft.Id, () => new ElementExtractionSetting(draft, typeKey, extractionLogicData, displayNameLogicData));
        }

        /// <summary>
        /// Same as CreateNew but without the existence check, so a duplicate type key is not
        /// rejected here.
        /// </summary>
        public static ElementExtractionSetting CreateNewOnImport(Draft draft, string typeKey, ILogicSettingData extractionLogicData, ILogicSettingData displayNameLogicData)
        {
            return draft.TryEdit(draft.Id, () => new ElementExtractionSetting(draft, typeKey, extractionLogicData, displayNameLogicData));
        }

        public void Update(Draft draft, ILogicSettingData extractionLogicData, ILogicSettingData displayNameLogicData)
        {
            // Passes the stored DraftId, so a draft other than the one this setting is bound to
            // throws a token mismatch before either logic setting changes.
            draft.TryEdit(DraftId, () => 
            {
                extractionLogicData.Apply(draft, _extractionLogicSetting);
                displayNameLogicData.Apply(draft, _displayNameLogicSetting);

                // Raised after both Apply calls, so the snapshot holds the updated logic.
                AddDomainEvent(new ElementExtractionSettingUpdated(draft, this));
            });
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static ElementExtractionSetting FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            // The snapshot holds no draft id, so the given draftId is used for the setting and for
            // both logic settings.
            return new ElementExtractionSetting()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,

                _extractionLogicSetting = LogicSetting.FromSnapshot(draftId, snapshot.ExtractionLogic),
                _displayNameLogicSetting = LogicSetting.FromSnapshot(draftId, snapshot.DisplayNameLogic),
            };
        }

        /// <summary>
        /// Skips events of other categories or other type keys. Of the rest, only Updated events
        /// are applied, in the order given; Created events are ignored. DraftId is rebound
        /// afterwards, even when no event matched.
        /// </summary>
        public void PlayBackDomainEvent(Guid draftId, IEnumerable<IConfigurationDomainEvent> events)
        {
            foreach (var e in events)
            {
                if (e.Category != EventCategory.ElementExtractionSetting) { continue; }
                if (e.ElementType != this.TypeKey) { continue; }

                if (e is ElementExtractionSettingUpdated updated) { ApplySnapshot(updated.ConcreteData); }
            }

            this.DraftId = draftId;
        }

        private void ApplySnapshot(Snapshot snapshot)
        {
            // During playback this cannot fire, because an Updated event's ElementType is copied
            // from its snapshot's TypeKey and was already matched.
            if (snapshot.TypeKey != this.TypeKey) { throw new SettingDomainException($"Target missmatch ElementType=({TypeKey} : {snapshot.TypeKey})"); }

            _extractionLogicSetting.ApplySnapshot(snapshot.ExtractionLogic);
            _displayNameLogicSetting.ApplySnapshot(snapshot.DisplayNameLogic);
        }

        /// <summary>
        /// Event payload for Created and Updated: the type key plus a snapshot of each logic
        /// setting, written and read as JSON with Jil.
        /// </summary>
        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public LogicSettingSnapshot ExtractionLogic { get; private set; }
            public LogicSettingSnapshot DisplayNameLogic { get; private set; }

            Snapshot() { }
            /// <summary>
            /// Takes both logic snapshots at this moment, so an event stores the setting as it was
            /// when the event was built.
            /// </summary>
            public Snapshot(ElementExtractionSetting setting)
            {
                TypeKey = setting.TypeKey;
                ExtractionLogic = setting._extractionLogicSetting.MakeSnapshot();
                DisplayNameLogic = setting._displayNameLogicSetting.MakeSnapshot();
            }

            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
