namespace LorreVex.Report.Domain.ComparableModel.InstanceAggregate;

/// <summary>
/// One property of an instance: its value as text, the text shown for it and its value type.
/// </summary>
public class InstanceProperty
{
    public Guid Id { get; private set; }
    public string Key { get; private set; }
    public string ValueType { get; private set; }
    public string Value { get; private set; }
    public string DisplayValue { get; private set; }

    protected InstanceProperty() { }
    public InstanceProperty(string key, string valueType, string value, string displayValue)
    {
        Id = Guid.NewGuid();
        Key = key;
        ValueType = valueType;
        Value = value;
        DisplayValue = displayValue;
    }
}
