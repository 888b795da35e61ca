using LorreVex.Setting.API.DTO;

namespace LorreVex.Setting.API
{
    /// <summary>
    /// A logic of the catalogue, or a simple grouping logic (which has no function name or
    /// category); Category, TargetType, ParameterType and ValueType are names. It shares its name
    /// with the domain's Logic, so it stands in the namespace that holds both the queries and the
    /// controllers.
    /// </summary>
    public class Logic
    {
        public Guid Id { get; set; }
        public string Category { get; set; }
        public string TargetType { get; set; }
        public string DisplayName { get; set; }
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
        public List<LogicParameter> Parameters { get; set; } = new List<LogicParameter>();
    }
}

namespace LorreVex.Setting.API.DTO
{
    public class LogicParameter
    {
        public string DisplayName { get; set; }
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public string ValueType { get; set; }
        public bool IsUserEditable { get; set; }
        public int Order { get; set; }
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// A logic of the Compare category.
    /// </summary>
    public class CompareLogic : Logic
    {
    }

    /// <summary>
    /// A registered element type and its property keys.
    /// </summary>
    public class ElementType
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public List<string> Properties { get; set; } = new List<string>();
    }
}
