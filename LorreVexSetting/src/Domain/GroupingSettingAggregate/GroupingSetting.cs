/*
 * Covers the life of a grouping setting for one property of one element type inside a draft.
 * CreateNew rejects a duplicate through the domain service, then CreateNewOnImport builds the
 * setting inside the draft's TryEdit. The constructor builds the four logics, fills each one from
 * its data object, and raises a Created event with a full snapshot. Enable and Disable flip
 * IsEnabled inside TryEdit and raise their own events. UndoRedo and FromSnapshot restore state
 * without raising events, and the nested Snapshot carries the keys, the flag and all four logic
 * snapshots as JSON.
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

namespace LorreVex.Setting.Domain.GroupingSettingAggregate
{
    /// <summary>
    /// Aggregate holding, per draft, type key and property key, whether elements are grouped by the
    /// property, with the four core logics of the grouping: group and compare (Compare logics),
    /// and sort for each model (Sort logics), all of the property's value type.
    /// </summary>
    public class GroupingSetting : Entity, IAggregateRoot
    {
        /// <summary>
        /// Together with TypeKey and PropertyKey, this forms the key that CreateNew checks for
        /// duplicates.
        /// </summary>
        public Guid DraftId { get; private set; }
        public string TypeKey { get; private set; }
        public string PropertyKey { get; private set; }
        /// <summary>
        /// After construction, only Enable, Disable and UndoRedo change this flag. Keys and logics
        /// are set only at construction or by FromSnapshot.
        /// </summary>
        public bool IsEnabled { get; private set; }
        /// <summary>
        /// All four logics are bound to the draft and typed by the property's value type. The
        /// grouping and compare logics use the Compare category, and the two sort logics use the
        /// Sort category.
        /// </summary>
        public LogicSetting GroupingLogic { get; private set; }
        public LogicSetting CompareLogic { get; private set; }
        public LogicSetting SortLogicForFirstModel { get; private set; }
        public LogicSetting SortLogicForSecondModel { get; private set; }

        protected GroupingSetting() { }
        /// <summary>
        /// Property supplies both the key that is stored and the value type that each logic is
        /// built with.
        /// </summary>
        protected GroupingSetting(Draft draft, string typeKey, Property property, bool isEnabled,
            ILogicSettingData groupingLogicData, ILogicSettingData compareLogicData,
            ILogicSettingData sortLogicForFirstModelData, ILogicSettingData sortLogicForSecondModelData)
        {
            DraftId = draft.Id;
            TypeKey = typeKey;
            PropertyKey = property.Key;
            IsEnabled = isEnabled;

            // Each logic is first built for the draft with its category and value type, then
            // filled by its data object's Apply. Each pair of lines belongs to one logic.
            GroupingLogic = new LogicSetting(draft.Id, LogicCategory.Compare, property.ValueType);
            groupingLogicData.Apply(draft, GroupingLogic);
            CompareLogic = new LogicSetting(draft.Id, LogicCategory.Compare, property.ValueType);
            compareLogicData.Apply(draft, CompareLogic);
            SortLogicForFirstModel = new LogicSetting(draft.Id, LogicCategory.Sort, property.ValueType);
            sortLogicForFirstModelData.Apply(draft, SortLogicForFirstModel);
            SortLogicForSecondModel = new LogicSetting(draft.Id, LogicCategory.Sort, property.ValueType);
            sortLogicForSecondModelData.Apply(draft, SortLogicForSecondModel);

            // The event comes last because GroupingSettingCreated snapshots every logic; raised
            // earlier, it would read logics that are not yet set or not yet filled.
            AddDomainEvent(new GroupingSettingCreated(draft, this));
        }

        /// <summary>
        /// Rejects a second setting for the same draft, type key and property key before any edit
        /// begins.
        /// </summary>
        public static async Task<GroupingSetting> CreateNew(Draft draft, string typeKey, Property property, bool isEnabled,
            ILogicSettingData groupingLogicData, ILogicSettingData compareLogicData,
            ILogicSettingData sortLogicForFirstModelData, ILogicSettingData sortLogicForSecondModelData,
            DomainService.ConfigurationDomainService service)
        {
            // For example, a second setting with the same type key and property key in the same
            // draft throws here, before TryEdit runs.
            if (await service.IsGroupingSettingExist(draft.Id, typeKey, property.Key)) { throw new SettingDomainException("Grouping setting is already exists."); }

            return CreateNewOnImport(draft, typeKey, property, isEnabled, groupingLogicData, compareLogicData, sortLogicForFirstModelData, sortLogicForSecondModelData);
        }

        /// <summary>
        /// Import path: no duplicate check is made here.
        /// </summary>
        public static GroupingSetting CreateNewOnImport(Draft draft, string typeKey, Property property, bool isEnabled,
            ILogicSettingData groupingLogicData, ILogicSettingData compareLogicData,
            ILogicSettingData sortLogicForFirstModelData, ILogicSettingData sortLogicForSecondModelData)
        {
            // The draft's own id is passed, and the constructor, together with its Created event,
            // runs inside TryEdit.
            return draft.TryEdit(draft.Id, () => new GroupingSetting(draft, typeKey, property, isEnabled,
                groupingLogicData, compareLogicData, sortLogicForFirstModelData, sortLogicForSecondModelData));
        }

        public void Enable(Draft draft)
        {
            // The setting's stored DraftId is passed to TryEdit, not draft.Id.
            draft.TryEdit(DraftId, () =>
            {
                IsEnabled = true;

                // The event is raised after the flag is set, so its snapshot shows the setting as
                // enabled.
                AddDomainEvent(new GroupingSettingEnabled(draft, this));
            });
        }

        public void Disable(Draft draft)
        {
            // This mirrors Enable: the flag is cleared first, and then GroupingSettingDisabled is
            // raised with the new state.
            draft.TryEdit(DraftId, () =>
            {
                IsEnabled = false;

                AddDomainEvent(new GroupingSettingDisabled(draft, this));
            });
        }

        /// <summary>
        /// Restores a state of the history; no event is raised.
        /// </summary>
        public void UndoRedo(bool isEnabled)
        {
            // Only the flag is restored, because enabling and disabling are the only changes this
            // setting makes after creation.
            IsEnabled = isEnabled;
        }

        public Snapshot MakeSnapshot()
        {
            return new Snapshot(this);
        }

        /// <summary>
        /// Rebuilds without raising any domain event, bound to the given draft.
        /// </summary>
        public static GroupingSetting FromSnapshot(Guid draftId, Snapshot snapshot)
        {
            // Each logic is rebuilt from its own snapshot with the same draftId, so the whole
            // setting is bound to the caller's draft. The snapshot holds no draft id.
            return new GroupingSetting()
            {
                DraftId = draftId,
                TypeKey = snapshot.TypeKey,
                PropertyKey = snapshot.PropertyKey,
                IsEnabled = snapshot.IsEnabled,
                GroupingLogic = LogicSetting.FromSnapshot(draftId, snapshot.GroupingLogic),
                CompareLogic = LogicSetting.FromSnapshot(draftId, snapshot.CompareLogic),
                SortLogicForFirstModel = LogicSetting.FromSnapshot(draftId, snapshot.SortLogicForFirstModel),
                SortLogicForSecondModel = LogicSetting.FromSnapshot(draftId, snapshot.SortLogicForSecondModel),
            };
        }

        /// <summary>
        /// The payload of the grouping events. It holds no draft id, so a stored snapshot can be
        /// rebuilt into any draft through FromSnapshot.
        /// </summary>
        public class Snapshot : IDomainEventData
        {
            public string TypeKey { get; private set; }
            public string PropertyKey { get; private set; }
            public bool IsEnabled { get; private set; }
            public LogicSettingSnapshot GroupingLogic { get; private set; }
            public LogicSettingSnapshot CompareLogic { get; private set; }
            public LogicSettingSnapshot SortLogicForFirstModel { get; private set; }
            public LogicSettingSnapshot SortLogicForSecondModel { get; private set; }

            Snapshot() { }
            public Snapshot(GroupingSetting setting)
            {
                TypeKey = setting.TypeKey;
                PropertyKey = setting.PropertyKey;
                IsEnabled = setting.IsEnabled;
                // Each logic contributes its own snapshot, so the payload describes all four
                // logics in addition to the keys and the flag.
                GroupingLogic = setting.GroupingLogic.MakeSnapshot();
                CompareLogic = setting.CompareLogic.MakeSnapshot();
                SortLogicForFirstModel = setting.SortLogicForFirstModel.MakeSnapshot();
                SortLogicForSecondModel = setting.SortLogicForSecondModel.MakeSnapshot();
            }

            /// <summary>
            /// Deserialize reads back JSON in the form that Serialize writes, for use with
            /// FromSnapshot.
            /// </summary>
            public string Serialize() => JSON.Serialize<Snapshot>(this);
            public static Snapshot Deserialize(string json) => JSON.Deserialize<Snapshot>(json);
        }
    }
}
