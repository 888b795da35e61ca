using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.LogicAggregate;
using System.Collections.Generic;
using System.Linq;

namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// A requested logic choice, applied to a setting's LogicSetting inside a draft edit.
    /// </summary>
    public interface ILogicSettingData
    {
        void Apply(Draft draft, LogicSetting logicSetting);
    }

    /// <summary>
    /// Chooses the default logic.
    /// </summary>
    public class DefaultLogicSettingData : ILogicSettingData
    {
        public void Apply(Draft draft, LogicSetting logicSetting) => logicSetting.UndoDefault();
    }

    /// <summary>
    /// Chooses a defined logic with parameter values.
    /// </summary>
    public class LogicSettingData : ILogicSettingData
    {
        private readonly Logic _logic;
        private readonly List<ParameterValueData> _parameterValues;

        public LogicSettingData(Logic logic, IEnumerable<ParameterValueData> parameterValues)
        {
            _logic = logic;
            _parameterValues = parameterValues.ToList();
        }

        public void Apply(Draft draft, LogicSetting logicSetting)
            => logicSetting.Set(LogicSettingMode.DefinedLogic, _logic.Id, _parameterValues, null);
    }

    /// <summary>
    /// Uses a snippet of logic text as it is.
    /// </summary>
    public class RawSnippetLogicSettingData : ILogicSettingData
    {
        private readonly string _snippet;

        public RawSnippetLogicSettingData(string snippet)
        {
            _snippet = snippet;
        }

        public void Apply(Draft draft, LogicSetting logicSetting)
            => logicSetting.Set(LogicSettingMode.RawSnippet, null, Enumerable.Empty<ParameterValueData>(), _snippet);
    }
}
