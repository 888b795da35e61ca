/*
 * Gathers run metadata for a comparison: file, id, size and version details of the first and
 * second models, plus key-value execution properties and named validation settings.
 */
namespace LorreVex.Report.API.DTO;

public class Information
{
    public ModelInfo FirstCadModel { get; set; }
    public ModelInfo SecondCadModel { get; set; }
    public List<ExecutionProperty> ExecutionProperties { get; set; }
    public List<ValidationSetting> ValidationSettings { get; set; }
}

public class ModelInfo
{
    public string CadFile { get; set; }
    public long CadId { get; set; }
    /// <summary>
    /// CadSize may be null where no size is known, while CadId, being non-nullable, defaults to 0.
    /// </summary>
    public long? CadSize { get; set; }
    public string CadVersion { get; set; }
    public string ExecutedCadVersion { get; set; }
}

public class ExecutionProperty
{
    public string Key { get; set; }
    public string Value { get; set; }
}

public class ValidationSetting
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}
