namespace LorreVex.Setting.API.DTO;

/// <summary>
/// A configuration and the masters it is made of; ValidationSettingDraft is set when a draft was
/// opened with it.
/// </summary>
public class ValidationConfiguration
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid ValidationSettingId { get; set; }
    public Guid FirstModelExtractionSettingId { get; set; }
    public Guid SecondModelExtractionSettingId { get; set; }
    public Guid? CustomizeUtilityId { get; set; }
    public Guid? ParameterFileId { get; set; }
    public Draft ValidationSettingDraft { get; set; }

    public ValidationConfiguration()
    {
    }

    public ValidationConfiguration(Domain.ValidationConfigurationAggregate.ValidationConfiguration configuration)
    {
        Id = configuration.Id;
        Name = configuration.Name;
        Comment = configuration.Comment;
        CreatedAt = configuration.CreatedAt;
        ValidationSettingId = configuration.ValidationSettingId;
        FirstModelExtractionSettingId = configuration.FirstModelExtractionSettingId;
        SecondModelExtractionSettingId = configuration.SecondModelExtractionSettingId;
        CustomizeUtilityId = configuration.CustomizeUtilityId;
        ParameterFileId = configuration.ParameterFileId;
    }
}

/// <summary>
/// One line of the configuration list, with the newest version of its validation setting.
/// </summary>
public class ValidationConfigrationSummary
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid ValidationSettingId { get; set; }
    public int ValidationSettingVersion { get; set; }
}
