/*
 * Holds one preview: the setting configuration it belongs to, a draft id and revision for each of
 * four drafts (validation, extraction for the first model, extraction for the second model,
 * customize utility), and the id of the configurator file built from them.
 * PreviewMaster.AddPreview builds it, and GetSpecifiedConfiguratorFileId matches previews on all
 * eight draft values but not on SettingConfigurationId.
 */
namespace LorreVex.Report.Domain.PreviewMasterAggregate;

/// <summary>
/// A configurator file built for one setting configuration at one revision of each of its four
/// drafts.
/// </summary>
public class Preview
{
    /// <summary>
    /// Not part of the match in GetSpecifiedConfiguratorFileId, which returns the first added
    /// preview whose draft values match.
    /// </summary>
    public Guid SettingConfigurationId { get; private set; }
    public Guid ValidationDraftId { get; private set; }
    /// <summary>
    /// Each revision pairs with the draft id above it; a lookup needs both to match.
    /// </summary>
    public int ValidationRevision { get; private set; }
    public Guid ExtractionForFirstModelDraftId { get; private set; }
    public int ExtractionForFirstModelRevision { get; private set; }
    public Guid ExtractionForSecondModelDraftId { get; private set; }
    public int ExtractionForSecondModelRevision { get; private set; }
    public Guid CustomizeUtilityDraftId { get; private set; }
    public int CustomizeUtilityRevision { get; private set; }
    /// <summary>
    /// Only the id is kept, not the configurator file itself.
    /// </summary>
    public Guid ConfiguratorFileId { get; private set; }

    protected Preview() { }
    /// <summary>
    /// Each draft id is followed by its revision; swapping two Guid or two int arguments still
    /// compiles but stores the wrong values.
    /// </summary>
    public Preview(Guid settingConfigurationId,
        Guid validationDraftId, int validationRevision,
        Guid extractionForFirstModelDraftId, int extractionForFirstModelRevision,
        Guid extractionForSecondModelDraftId, int extractionForSecondModelRevision,
        Guid customizeUtilityDraftId, int customizeUtilityRevision,
        Guid configuratorFileId)
    {
        SettingConfigurationId = settingConfigurationId;
        ValidationDraftId = validationDraftId;
        ValidationRevision = validationRevision;
        ExtractionForFirstModelDraftId = extractionForFirstModelDraftId;
        ExtractionForFirstModelRevision = extractionForFirstModelRevision;
        ExtractionForSecondModelDraftId = extractionForSecondModelDraftId;
        ExtractionForSecondModelRevision = extractionForSecondModelRevision;
        CustomizeUtilityDraftId = customizeUtilityDraftId;
        CustomizeUtilityRevision = customizeUtilityRevision;
        ConfiguratorFileId = configuratorFileId;
    }
}
