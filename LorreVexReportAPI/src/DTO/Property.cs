/*
 * One property's key, raw value, display form, value type and category.
 */
namespace LorreVex.Report.API.DTO;

public class Property
{
    public string PropertyKey { get; set; }
    public string Value { get; set; }
    public string DisplayValue { get; set; }
    public string ValueType { get; set; }
    public string Category { get; set; }
}
