using CsvHelper.Configuration.Attributes;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// One row of the customize table. The first row of an element type is its type row (type
/// settings and element extraction); each later row names a property (property settings). Rows
/// whose ElementType is "Internal" carry metadata in ResourceId: "version" and "template_name".
/// Flags are "yes" or empty; a logic cell is empty for the default logic, otherwise a snippet.
/// </summary>
public class CustomizeTableRecord
{
    public const string Yes = "yes";

    [Name("element_type")] public string ElementType { get; set; }
    [Name("property")] public string Property { get; set; }
    [Name("name")] public string Name { get; set; }
    [Name("value_type")] public string ValueType { get; set; }
    [Name("category")] public string Category { get; set; }
    [Name("resource_id")] public string ResourceId { get; set; }
    [Name("supported")] public string Supported { get; set; }
    [Name("execution_type")] public string ExecutionType { get; set; }
    [Name("compare_logic")] public string CompareLogic { get; set; }
    [Name("category_filter")] public string CategoryFilter { get; set; }
    [Name("grouping")] public string Grouping { get; set; }
    [Name("mapping")] public string Mapping { get; set; }
    [Name("mapping_weight")] public string MappingWeight { get; set; }
    [Name("mapping_mandatory")] public string MappingMandatory { get; set; }
    [Name("mapping_logic")] public string MappingLogic { get; set; }
    [Name("first_model_extraction")] public string FirstModelExtraction { get; set; }
    [Name("first_model_display_name")] public string FirstModelDisplayName { get; set; }
    [Name("second_model_extraction")] public string SecondModelExtraction { get; set; }
    [Name("second_model_display_name")] public string SecondModelDisplayName { get; set; }

    public static bool IsYes(string value) => string.Equals(value, Yes, StringComparison.OrdinalIgnoreCase);

    public static string ToYes(bool value) => value ? Yes : string.Empty;
}
