/*
 * Holds one property compared between two paired elements: its key, its value type, both values as
 * text, an enabled flag and an optional snippet.
 */
namespace LorreVex.Report.API.Application;

public class PairElementsProperty
{
    public string Key { get; set; } = default!;
    public string ValueType { get; set; } = default!;
    public string FirstValue { get; set; } = default!;
    public string SecondValue { get; set; } = default!;

    public bool IsEnabled { get; set; }

    public string? LogicSnippet { get; set; }

    public PairElementsProperty()
    { }
}
