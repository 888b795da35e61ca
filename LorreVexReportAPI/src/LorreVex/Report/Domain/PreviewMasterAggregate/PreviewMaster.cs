/*
 * Holds an imported comparison: its name, comment, the two CAD ids, the id of the configurator
 * file it was first imported with, and a list of previews. AddPreview appends a preview tied to
 * another configurator file's id, and GetSpecifiedConfiguratorFileId searches the previews by the
 * eight draft id and revision values to return that file's id. Callers see the previews read-only
 * and add to them only through AddPreview.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.PreviewMasterAggregate;

/// <summary>
/// An imported comparison of two CAD models: the configurator file it was imported with (its
/// initial data) and the previews later built from it, one per set of setting draft revisions.
/// </summary>
public class PreviewMaster : Entity, IAggregateRoot
{
    /// <summary>
    /// Kept in insertion order; the lookup takes the first match, so an earlier preview hides any
    /// later one with the same draft values.
    /// </summary>
    private readonly List<Preview> _previews = new List<Preview>();

    public string Name { get; private set; }
    public string Comment { get; private set; }
    public long FirstCadId { get; private set; }
    public long SecondCadId { get; private set; }
    /// <summary>
    /// Only the id of the initial configurator file; the constructor does not check its models
    /// against FirstCadId and SecondCadId.
    /// </summary>
    public Guid InitialDataId { get; private set; }
    public IReadOnlyCollection<Preview> Previews => _previews;

    protected PreviewMaster() { }
    /// <summary>
    /// Keeps only initialData.Id; the preview list starts empty.
    /// </summary>
    public PreviewMaster(string name, string comment, long firstCadId, long secondCadId, ConfiguratorFile initialData)
    {
        Id = Guid.NewGuid();
        Name = name;
        Comment = comment;
        FirstCadId = firstCadId;
        SecondCadId = secondCadId;
        InitialDataId = initialData.Id;
    }

    /// <summary>
    /// Appends without checking for an existing preview with the same draft values; such a
    /// duplicate stays in the list but the lookup never reaches it.
    /// </summary>
    public void AddPreview(Guid settingConfigurationId,
        Guid validationDraftId, int validationRevision,
        Guid extractionForFirstModelDraftId, int extractionForFirstModelRevision,
        Guid extractionForSecondModelDraftId, int extractionForSecondModelRevision,
        Guid customizeUtilityDraftId, int customizeUtilityRevision,
        ConfiguratorFile configuratorFile)
    {
        _previews.Add(new Preview(settingConfigurationId, validationDraftId, validationRevision,
            extractionForFirstModelDraftId, extractionForFirstModelRevision,
            extractionForSecondModelDraftId, extractionForSecondModelRevision,
            customizeUtilityDraftId, customizeUtilityRevision, configuratorFile.Id));
    }

    /// <summary>
    /// The configurator file of the preview built from exactly these draft revisions; null when
    /// there is none.
    /// </summary>
    public Guid? GetSpecifiedConfiguratorFileId(
        Guid validationDraftId, int validationRevision,
        Guid extractionForFirstModelDraftId, int extractionForFirstModelRevision,
        Guid extractionForSecondModelDraftId, int extractionForSecondModelRevision,
        Guid customizeUtilityDraftId, int customizeUtilityRevision)
    {
        // Every one of the eight values must match exactly. For instance, with previews A
        // (validation revision 3) and B (validation revision 4) and all other values equal, asking
        // for revision 4 returns B's file id; asking for 5 finds nothing, and the ?. turns the
        // missing preview into null.
        return _previews.FirstOrDefault(x =>
            x.ValidationDraftId == validationDraftId && x.ValidationRevision == validationRevision &&
            x.ExtractionForFirstModelDraftId == extractionForFirstModelDraftId && x.ExtractionForFirstModelRevision == extractionForFirstModelRevision &&
            x.ExtractionForSecondModelDraftId == extractionForSecondModelDraftId && x.ExtractionForSecondModelRevision == extractionForSecondModelRevision &&
            x.CustomizeUtilityDraftId == customizeUtilityDraftId && x.CustomizeUtilityRevision == customizeUtilityRevision)?.ConfiguratorFileId;
    }
}
