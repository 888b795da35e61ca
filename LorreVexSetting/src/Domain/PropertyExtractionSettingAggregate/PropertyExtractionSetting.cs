using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.Domain;
using Jil;
using System;

namespace LorreVex.Setting.Domain.PropertyExtractionSettingAggregate
{
    /// <summary>
    /// Aggregate holding, per draft, type key and property key, the logic that extracts the
    /// property's value from an element of one model.
    /// </summary>
    public class PropertyExtractionSetting : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public string PropertyKey { get; private set; }
        public LogicSetting ExtractionLogic { get; private set; }

        protected PropertyExtractionSetting() { }
        protected PropertyExtractionSetting(Draft draft, string typeKey, Property property, ILogicSettingData extractionLogicData)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            PropertyKey = property.Key;

            ExtractionLogic = new LogicSetting(draft.Id, LogicCategory.ExtractProperty, property.ValueType);
            extractionLogicData.Apply(draft, ExtractionLogic);

            AddDomainEvent(new PropertyExtractionSettingCreated(draft, this));
        }

        /// <summary>
        /// Import path: no duplicate check is made here, so the caller must keep keys unique.
        /// </summary>
        public static PropertyExtractionSetting CreateNewOnImport(Draft draft, string typeKey, Property property, ILogicSettingData extractionLogicData)
        {
            return draft.TryEdit(draft.Id, () => new PropertyExtractionSetting(draft, typeKey, property, extractionLogicData));
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Serializable state carried by this aggregate's events.
        /// </summary>
        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public string PropertyKey { get; private set; }
            public LogicSettingSnapshot ExtractionLogic { get; private set; }

            Snapshot() { }
            public Snapshot(PropertyExtractionSetting setting)
            {
                TypeKey = setting.TypeKey;
                PropertyKey = setting.PropertyKey;
                ExtractionLogic = setting.ExtractionLogic.MakeSnapshot();
            }

            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
