/*
 * Turns the domain's setting aggregates into the plain shapes the API answers with: enumeration
 * ids become their names, and nested logic becomes a LogicSettingValue. Each setting type can be
 * built from the aggregate or from its snapshot. The aggregate constructor calls MakeSnapshot and
 * passes the result to the snapshot constructor, so both paths share one mapping. MappingSetting,
 * GroupingSetting and ComparingSetting build their logic through LogicSettingValue, which
 * therefore needs a non-null logic in the snapshot.
 */
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Share.Domain;

using LorreVex.Setting.API.DTO;

namespace LorreVex.Setting.API.Controllers;

// The settings as SettingController answers them. They share their names with the domain's
// aggregates, so they stand in the controllers' namespace rather than beside the other DTOs.

/// <summary>
/// The logic a setting uses; Mode, Category and TargetType are names.
/// </summary>
public class LogicSettingValue
{
    public string Mode { get; set; }
    public string Category { get; set; }
    public string TargetType { get; set; }
    public Guid? LogicId { get; set; }
    public List<ParameterValue> Parameters { get; set; }
    public string RawSnippet { get; set; }

    /// <summary>
    /// The snapshot holds Mode, Category and TargetType as enumeration ids. Each is looked up with
    /// Enumeration.FromValue, and only its Name is kept. Parameters are copied into new
    /// ParameterValue objects, with Name going to ParameterName, so the snapshot's parameter list
    /// must not be null.
    /// </summary>
    public LogicSettingValue(LogicSettingSnapshot logic)
    {
        Mode = Enumeration.FromValue<LogicSettingMode>(logic.Mode).Name;
        Category = Enumeration.FromValue<Domain.LogicAggregate.LogicCategory>(logic.Category).Name;
        TargetType = Enumeration.FromValue<Domain.ElementTypeAggregate.ValueType>(logic.TargetType).Name;
        LogicId = logic.LogicId;
        Parameters = logic.Parameters.Select(x => new ParameterValue { ParameterName = x.Name, Value = x.Value }).ToList();
        RawSnippet = logic.RawSnippet;
    }
}

public class ElementTypeSetting
{
    public string TypeKey { get; set; }
    public string ExecutionType { get; set; }
    public bool IsCompared { get; set; }

    /// <summary>
    /// Goes through MakeSnapshot so the mapping lives only in the snapshot constructor below.
    /// </summary>
    public ElementTypeSetting(Domain.ElementTypeSettingAggregate.ElementTypeSetting setting)
        : this(setting.MakeSnapshot())
    {
    }

    public ElementTypeSetting(Domain.ElementTypeSettingAggregate.ElementTypeSetting.Snapshot snapshot)
    {
        TypeKey = snapshot.TypeKey;
        ExecutionType = Enumeration.FromValue<ExecutionType>(snapshot.ExecutionType).Name;
        // Fully qualified because in an expression the simple name ExecutionType would mean this
        // class's string property, not the enumeration. IsCompared is true only when the
        // snapshot's id equals the id of ExecutionType.Compare.
        IsCompared = snapshot.ExecutionType == Domain.ComparingSettingAggregate.ExecutionType.Compare.Id;
    }
}

public class MappingSetting
{
    public string TypeKey { get; set; }
    public string PropertyKey { get; set; }
    public decimal Weight { get; set; }
    public bool Mandatory { get; set; }
    public bool IsEnabled { get; set; }
    public LogicSettingValue Logic { get; set; }

    public MappingSetting(Domain.MappingSettingAggregate.MappingSetting setting)
        : this(setting.MakeSnapshot())
    {
    }

    public MappingSetting(Domain.MappingSettingAggregate.MappingSetting.Snapshot snapshot)
    {
        TypeKey = snapshot.TypeKey;
        PropertyKey = snapshot.PropertyKey;
        Weight = snapshot.Weight;
        Mandatory = snapshot.Mandatory;
        IsEnabled = snapshot.IsEnabled;
        // The logic is converted at once, so a snapshot whose Logic is null cannot be mapped.
        Logic = new LogicSettingValue(snapshot.Logic);
    }
}

public class GroupingSetting
{
    public string TypeKey { get; set; }
    public string PropertyKey { get; set; }
    public bool IsEnabled { get; set; }
    public LogicSettingValue GroupingLogic { get; set; }
    public LogicSettingValue CompareLogic { get; set; }
    public LogicSettingValue SortLogicForFirstModel { get; set; }
    public LogicSettingValue SortLogicForSecondModel { get; set; }

    public GroupingSetting(Domain.GroupingSettingAggregate.GroupingSetting setting)
        : this(setting.MakeSnapshot())
    {
    }

    public GroupingSetting(Domain.GroupingSettingAggregate.GroupingSetting.Snapshot snapshot)
    {
        TypeKey = snapshot.TypeKey;
        PropertyKey = snapshot.PropertyKey;
        IsEnabled = snapshot.IsEnabled;
        // Each of the four logics is converted on its own, and all four must be present in the
        // snapshot.
        GroupingLogic = new LogicSettingValue(snapshot.GroupingLogic);
        CompareLogic = new LogicSettingValue(snapshot.CompareLogic);
        SortLogicForFirstModel = new LogicSettingValue(snapshot.SortLogicForFirstModel);
        SortLogicForSecondModel = new LogicSettingValue(snapshot.SortLogicForSecondModel);
    }
}

public class ComparingSetting
{
    public string TypeKey { get; set; }
    public string PropertyKey { get; set; }
    public string ExecutionType { get; set; }
    public LogicSettingValue Logic { get; set; }

    public ComparingSetting(Domain.ComparingSettingAggregate.ComparingSetting setting)
        : this(setting.MakeSnapshot())
    {
    }

    public ComparingSetting(Domain.ComparingSettingAggregate.ComparingSetting.Snapshot snapshot)
    {
        TypeKey = snapshot.TypeKey;
        PropertyKey = snapshot.PropertyKey;
        // Only the name of the execution type is kept; unlike ElementTypeSetting, there is no
        // IsCompared flag.
        ExecutionType = Enumeration.FromValue<Domain.ComparingSettingAggregate.ExecutionType>(snapshot.ExecutionType).Name;
        Logic = new LogicSettingValue(snapshot.Logic);
    }
}

public class CategoryComparisonFilter
{
    public string TypeKey { get; set; }
    public string Category { get; set; }
    public bool IsEnabled { get; set; }

    public CategoryComparisonFilter(Domain.CategoryComparisonFilterAggregate.CategoryComparisonFilter filter)
        : this(filter.MakeSnapshot())
    {
    }

    public CategoryComparisonFilter(Domain.CategoryComparisonFilterAggregate.CategoryComparisonFilter.Snapshot snapshot)
    {
        // Category is already a string in the snapshot and is copied without any enumeration
        // lookup.
        TypeKey = snapshot.TypeKey;
        Category = snapshot.Category;
        IsEnabled = snapshot.IsEnabled;
    }
}
