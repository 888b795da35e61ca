/*
 * Keeps, for one draft, type key and property key, the weight, mandatory flag, enabled flag and
 * Score logic used when mapping elements. CreateNew asks the domain service whether the setting
 * exists, then goes through CreateNewOnImport, whose constructor call runs inside the draft's
 * TryEdit and raises MappingSettingCreated. Update, Enable and Disable change fields inside
 * TryEdit and raise MappingSettingUpdated. UndoRedo and FromSnapshot set state directly without an
 * event, and Snapshot is the JSON state both events carry.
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

namespace LorreVex.Setting.Domain.MappingSettingAggregate
{
    /// <summary>
    /// Aggregate holding, per draft, type key and property key, how the property counts when
    /// elements of the two models are mapped: weight, mandatory flag, enabled flag and the Score
    /// logic of the property's value type.
    /// </summary>
    public class MappingSetting : Entity, IAggregateRoot
    {
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public string PropertyKey { get; private set; }
        public MappingWeight Weight { get; private set; }
        public bool Mandatory { get; private set; }
        public bool IsEnabled { get; private set; }
        public LogicSetting Logic { get; private set; }

        protected MappingSetting() { }
        /// <summary>
        /// The Logic is created for the Score category and the property's value type. logicData is
        /// applied to it before the Created event is raised, so the event's snapshot, taken when
        /// the event is built, already carries the applied logic.
        /// </summary>
        protected MappingSetting(Draft draft, string typeKey, Property property, MappingWeight weight, bool mandatory, bool isEnabled, ILogicSettingData logicData)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            PropertyKey = property.Key;
            Weight = weight;
            Mandatory = mandatory;
            IsEnabled = isEnabled;

            Logic = new LogicSetting(draft.Id, LogicCategory.Score, property.ValueType);
            logicData.Apply(draft, Logic);

            AddDomainEvent(new MappingSettingCreated(draft, this));
        }

        /// <summary>
        /// Rejects a second setting for the same draft, type key and property key before any edit
        /// begins.
        /// </summary>
        public static async Task<MappingSetting> CreateNew(Draft draft, string typeKey, Property property, MappingWeight weight, bool mandatory, bool isEnabled, ILogicSettingData logicData, DomainService.ConfigurationDomainService service)
        {
            // The existence check is awaited before any edit, so a duplicate throws
            // SettingDomainException and nothing is created.
            if (await service.IsMappingSettingExist(draft.Id, typeKey, property.Key)) { throw new SettingDomainException("Mapping setting is already exists."); }

            return CreateNewOnImport(draft, typeKey, property, weight, mandatory, isEnabled, logicData);
        }

        /// <summary>
        /// Import path: no duplicate check is made here.
        /// </summary>
        public static MappingSetting CreateNewOnImport(Draft draft, string typeKey, Property property, MappingWeight weight, bool mandatory, bool isEnabled, ILogicSettingData logicData)
        {
            // The setting is built inside the delegate handed to the draft's TryEdit, and the
            // method returns what that call returns.
            return draft.TryEdit(draft.Id, () => new MappingSetting(draft, typeKey, property, weight, mandatory, isEnabled, logicData));
        }

        public void Update(Draft draft, MappingWeight weight, bool mandatory, bool isEnabled, ILogicSettingData logicData)
        {
            draft.TryEdit(DraftId, () =>
            {
                Weight = weight;
                Mandatory = mandatory;
                IsEnabled = isEnabled;
                // Weight and the flags are replaced outright, but the existing Logic object is
                // kept and logicData is applied to it. The Updated event follows, so its snapshot
                // shows the new values.
                logicData.Apply(draft, Logic);

                AddDomainEvent(new MappingSettingUpdated(draft, this));
            });
        }

        public void Enable(Draft draft) => SetEnabled(draft, true);

        public void Disable(Draft draft) => SetEnabled(draft, false);

        /// <summary>
        /// Enable and Disable both raise MappingSettingUpdated, not a distinct event, even when the
        /// flag already had the requested value.
        /// </summary>
        private void SetEnabled(Draft draft, bool isEnabled)
        {
            draft.TryEdit(DraftId, () =>
            {
                IsEnabled = isEnabled;

                AddDomainEvent(new MappingSettingUpdated(draft, this));
            });
        }

        /// <summary>
        /// Restores a state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(MappingWeight weight, bool mandatory, bool isEnabled, LogicSetting logic)
        {
            // Logic is replaced by the given object rather than having data applied to it, and
            // TryEdit is not involved.
            Weight = weight;
            Mandatory = mandatory;
            IsEnabled = isEnabled;
            Logic = logic;
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static MappingSetting FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            // DraftId comes from the argument, since the snapshot holds no draft id. Weight is
            // rebuilt from the stored decimal: 0.5m becomes new MappingWeight(0.5m).
            return new MappingSetting()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,
                PropertyKey = snapshot.PropertyKey,
                Weight = new MappingWeight(snapshot.Weight),
                Mandatory = snapshot.Mandatory,
                IsEnabled = snapshot.IsEnabled,
                Logic = LogicSetting.FromSnapshot(draftId, snapshot.Logic),
            };
        }

        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public string PropertyKey { get; private set; }
            public decimal Weight { get; private set; }
            public bool Mandatory { get; private set; }
            public bool IsEnabled { get; private set; }
            public LogicSettingSnapshot Logic { get; private set; }

            Snapshot() { }
            public Snapshot(MappingSetting setting)
            {
                TypeKey = setting.TypeKey;
                PropertyKey = setting.PropertyKey;
                // Only the weight's decimal Value is kept, which is why FromSnapshot wraps it in a
                // new MappingWeight.
                Weight = setting.Weight.Value;
                Mandatory = setting.Mandatory;
                IsEnabled = setting.IsEnabled;
                Logic = setting.Logic.MakeSnapshot();
            }

            /// <summary>
            /// Serialize and Deserialize round-trip this type as JSON through the Jil library.
            /// </summary>
            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
