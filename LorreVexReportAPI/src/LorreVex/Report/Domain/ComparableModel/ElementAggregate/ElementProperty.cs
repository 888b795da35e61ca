namespace LorreVex.Report.Domain.ComparableModel.ElementAggregate;

/// <summary>
/// One property of an element: its value as text, the text shown for it, its value type and its
/// category.
/// </summary>
public class ElementProperty
{
    public Guid Id { get; private set; }
    public string Key { get; private set; }
    public string ValueType { get; private set; }
    public string Category { get; private set; }
    public string Value { get; private set; }
    public string DisplayValue { get; private set; }

    protected ElementProperty() { }
    public ElementProperty(string key, string valueType, string category, string value, string displayValue)
    {
        Id = Guid.NewGuid();
        Key = key;
        ValueType = valueType;
        Category = category;
        Value = value;
        DisplayValue = displayValue;
    }
}
