using LorreVex.Setting.Domain.LogicAggregate;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// The logic a setting uses, fixed to one logic category and one value type; starts on the
    /// default logic.
    /// </summary>
    public class LogicSetting
    {
        public Guid DraftId { get; private set; }
        public LogicCategory Category { get; private set; }
        public ValueType TargetType { get; private set; }
        public LogicSettingMode Mode { get; private set; } = LogicSettingMode.Default;
        public Guid? LogicId { get; private set; }
        public IReadOnlyList<ParameterValueData> Parameters { get; private set; } = new List<ParameterValueData>();
        public string RawSnippet { get; private set; }

        public LogicSetting(Guid draftId, LogicCategory category, ValueType targetType)
        {
            DraftId = draftId;
            Category = category;
            TargetType = targetType;
        }

        /// <summary>
        /// Sets the mode and what it needs; values the mode does not use are cleared.
        /// </summary>
        public void Set(LogicSettingMode mode, Guid? logicId, IEnumerable<ParameterValueData> parameters, string rawSnippet)
        {
            Mode = mode;
            LogicId = mode == LogicSettingMode.DefinedLogic ? logicId : null;
            Parameters = mode == LogicSettingMode.DefinedLogic ? parameters.ToList() : new List<ParameterValueData>();
            RawSnippet = mode == LogicSettingMode.RawSnippet ? rawSnippet : null;
        }

        /// <summary>
        /// Back to the default logic, the state of a setting whose logic was never chosen.
        /// </summary>
        public void UndoDefault()
        {
            Set(LogicSettingMode.Default, null, Enumerable.Empty<ParameterValueData>(), null);
        }

        public LogicSettingSnapshot MakeSnapshot()
        {
            return new LogicSettingSnapshot(this);
        }

        public static LogicSetting FromSnapshot(Guid draftId, LogicSettingSnapshot snapshot)
        {
            var setting = new LogicSetting(
                draftId,
                LogicCategory.FromValue<LogicCategory>(snapshot.Category),
                ValueType.FromValue<ValueType>(snapshot.TargetType));
            setting.ApplySnapshot(snapshot);
            return setting;
        }

        public void ApplySnapshot(LogicSettingSnapshot snapshot)
        {
            Set(LogicSettingMode.FromValue<LogicSettingMode>(snapshot.Mode), snapshot.LogicId, snapshot.Parameters, snapshot.RawSnippet);
        }
    }

    /// <summary>
    /// Serializable state of a LogicSetting; enumerations are kept by id.
    /// </summary>
    public class LogicSettingSnapshot
    {
        public int Category { get; private set; }
        public int TargetType { get; private set; }
        public int Mode { get; private set; }
        public Guid? LogicId { get; private set; }
        public List<ParameterValueData> Parameters { get; private set; } = new List<ParameterValueData>();
        public string RawSnippet { get; private set; }

        LogicSettingSnapshot() { }
        public LogicSettingSnapshot(LogicSetting setting)
        {
            Category = setting.Category.Id;
            TargetType = setting.TargetType.Id;
            Mode = setting.Mode.Id;
            LogicId = setting.LogicId;
            Parameters = setting.Parameters.ToList();
            RawSnippet = setting.RawSnippet;
        }
    }
}
