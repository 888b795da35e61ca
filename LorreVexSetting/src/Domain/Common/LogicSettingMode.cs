using LorreVex.Share.Domain;

namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// How a setting chooses its logic: the default logic of its category and value type, a
    /// defined logic with parameter values, or a raw snippet. Stored ids must not change.
    /// </summary>
    public class LogicSettingMode : Enumeration
    {
        public LogicSettingMode(int id, string name)
            : base(id, name)
        {
        }

        public static LogicSettingMode Default      = new LogicSettingMode(1, nameof(Default));
        public static LogicSettingMode DefinedLogic = new LogicSettingMode(2, nameof(DefinedLogic));
        public static LogicSettingMode RawSnippet   = new LogicSettingMode(3, nameof(RawSnippet));
    }
}
