namespace LorreVex.Setting.API.DTO;

/// <summary>
/// A value for a parameter of a logic, by the parameter's name.
/// </summary>
public class ParameterValue
{
    public string ParameterName { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// The logic text a mapping setting runs for one property.
/// </summary>
public class LogicSnippet
{
    public string PropertyKey { get; set; }
    public string Snippet { get; set; }

    public LogicSnippet(string propertyKey, string snippet)
    {
        PropertyKey = propertyKey;
        Snippet = snippet;
    }
}
