namespace LorreVex.Setting.Domain.Common
{
    /// <summary>
    /// One parameter value given to a defined logic, by parameter name.
    /// </summary>
    public class ParameterValueData
    {
        public ParameterValueData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
