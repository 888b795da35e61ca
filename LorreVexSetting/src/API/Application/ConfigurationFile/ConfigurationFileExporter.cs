/*
 * Resolves, for one validation configuration, the draft behind each of its masters and turns those
 * drafts into a zip or a set of revision numbers. Master ids come from the configuration and
 * masters from their repositories. The two FindDraft overloads map a master plus a version, or
 * plus an optional draft id and revision, to a (draft, revision) pair. Export works from versions,
 * while ExportDraft and GetRevisions go through FindDrafts and its fixed four-element array. Zip
 * writes the table bytes and the utility and parameter file exports into one in-memory archive.
 */
using System.IO.Compression;
using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.API.Application.CustomizeUtility;
using LorreVex.Setting.API.Application.ParameterFile;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using Draft = LorreVex.Setting.Domain.DraftAggregate.Draft;
using ValidationConfiguration = LorreVex.Setting.Domain.ValidationConfigurationAggregate.ValidationConfiguration;

namespace LorreVex.Setting.API.Application.ConfigurationFile;

/// <summary>
/// Builds the files of a configuration: customize.zip (customize_table.csv, customize_utility.rb
/// and, when the configuration has one, cadvalidator.prm) by versions or by draft revisions, and
/// the revision set of its drafts. A (draft id, revision) pair left out means the draft of the
/// master's current version; a revision left out means the draft's newest state. Each method
/// answers null for an unknown configuration or draft.
/// </summary>
public class ConfigurationFileExporter
{
    private readonly IValidationConfigurationRepository _configurationRepository;
    private readonly IValidationSettingMasterRepository _validationSettingMasterRepository;
    private readonly IExtractionSettingMasterRepository _extractionSettingMasterRepository;
    private readonly ICustomizeUtilityMasterRepository _customizeUtilityMasterRepository;
    private readonly IParameterFileMasterRepository _parameterFileMasterRepository;
    private readonly IDraftRepository _draftRepository;
    /// <summary>
    /// The three handlers produce the bytes of the table, the utility and the parameter file; this
    /// class only chooses drafts and packs them.
    /// </summary>
    private readonly CustomizeTableHandler _customizeTableHandler;
    private readonly CustomizeUtilityHandler _customizeUtilityHandler;
    private readonly ParameterFileHandler _parameterFileHandler;

    public ConfigurationFileExporter(
        IValidationConfigurationRepository configurationRepository,
        IValidationSettingMasterRepository validationSettingMasterRepository,
        IExtractionSettingMasterRepository extractionSettingMasterRepository,
        ICustomizeUtilityMasterRepository customizeUtilityMasterRepository,
        IParameterFileMasterRepository parameterFileMasterRepository,
        IDraftRepository draftRepository,
        CustomizeTableHandler customizeTableHandler,
        CustomizeUtilityHandler customizeUtilityHandler,
        ParameterFileHandler parameterFileHandler)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _validationSettingMasterRepository = validationSettingMasterRepository ?? throw new ArgumentNullException(nameof(validationSettingMasterRepository));
        _extractionSettingMasterRepository = extractionSettingMasterRepository ?? throw new ArgumentNullException(nameof(extractionSettingMasterRepository));
        _customizeUtilityMasterRepository = customizeUtilityMasterRepository ?? throw new ArgumentNullException(nameof(customizeUtilityMasterRepository));
        _parameterFileMasterRepository = parameterFileMasterRepository ?? throw new ArgumentNullException(nameof(parameterFileMasterRepository));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
        _customizeTableHandler = customizeTableHandler ?? throw new ArgumentNullException(nameof(customizeTableHandler));
        _customizeUtilityHandler = customizeUtilityHandler ?? throw new ArgumentNullException(nameof(customizeUtilityHandler));
        _parameterFileHandler = parameterFileHandler ?? throw new ArgumentNullException(nameof(parameterFileHandler));
    }

    public async Task<DraftRevisionSet?> GetRevisions(Guid configurationId,
        (Guid? draftId, int? revision) validationSetting,
        (Guid? draftId, int? revision) firstModelExtractionSetting,
        (Guid? draftId, int? revision) secondModelExtractionSetting,
        (Guid? draftId, int? revision) customizeUtility,
        (Guid? draftId, int? revision) parameterFile)
    {
        if (await _configurationRepository.GetAsync(configurationId) is not ValidationConfiguration configuration)
        {
            return null;
        }

        // Uses the same lookup as ExportDraft, so both methods resolve the same drafts for the
        // same arguments and answer null in the same cases.
        if (await FindDrafts(configuration, validationSetting, firstModelExtractionSetting, secondModelExtractionSetting, customizeUtility) is not { } drafts)
        {
            return null;
        }

        // A null revision falls back to the draft's current Revision, so every entry carries a
        // number; for example (id, null) on a draft at revision 4 gives DraftRevision(id, 4).
        var revisions = drafts.Select(x => new DraftRevision(x.Draft.Id, x.Revision ?? x.Draft.Revision)).ToList();
        // Indices 0 to 3 follow the order FindDrafts builds its array in, so the two must change
        // together.
        return new DraftRevisionSet
        {
            Validation = revisions[0],
            ExtractionForFirstModel = revisions[1],
            ExtractionForSecondModel = revisions[2],
            CustomizeUtility = revisions[3],
        };
    }

    public async Task<byte[]?> Export(Guid configurationId,
        int? validationSettingVersion,
        int? firstModelExtractionSettingVersion,
        int? secondModelExtractionSettingVersion,
        int? customizeUtilityVersion,
        int? parameterFileVersion)
    {
        if (await _configurationRepository.GetAsync(configurationId) is not ValidationConfiguration configuration)
        {
            return null;
        }

        // Versions reach the table export paired with a null revision, so each setting's chosen
        // version is exported in its draft's newest state.
        var table = await _customizeTableHandler.Export(configuration,
            (validationSettingVersion, null), (firstModelExtractionSettingVersion, null), (secondModelExtractionSettingVersion, null));
        // A configuration with no customize utility or parameter file id yields null here, which
        // Zip turns into an empty customize_utility.rb or no cadvalidator.prm entry.
        var customizeUtility = await FindDraft(await FindCustomizeUtilityMaster(configuration), customizeUtilityVersion);
        var parameterFile = await FindDraft(await FindParameterFileMaster(configuration), parameterFileVersion);

        return await Zip(table, customizeUtility, parameterFile);
    }

    public async Task<byte[]?> ExportDraft(Guid configurationId,
        (Guid? draftId, int? revision) validationSetting,
        (Guid? draftId, int? revision) firstModelExtractionSetting,
        (Guid? draftId, int? revision) secondModelExtractionSetting,
        (Guid? draftId, int? revision) customizeUtility,
        (Guid? draftId, int? revision) parameterFile)
    {
        if (await _configurationRepository.GetAsync(configurationId) is not ValidationConfiguration configuration)
        {
            return null;
        }

        if (await FindDrafts(configuration, validationSetting, firstModelExtractionSetting, secondModelExtractionSetting, customizeUtility) is not { } drafts)
        {
            return null;
        }

        // Entries 0 to 2 go to the table export and entry 3, the customize utility draft, to Zip.
        var table = await _customizeTableHandler.Export(configuration, drafts[0], drafts[1], drafts[2]);
        // The parameter file is resolved outside FindDrafts, so a configuration without one still
        // exports; an unresolved parameter file only drops its entry.
        return await Zip(table, drafts[3], await FindDraft(await FindParameterFileMaster(configuration), parameterFile));
    }

    public async Task<byte[]?> ExportCustomizeUtility(Guid configurationId, (Guid? draftId, int? revision) customizeUtility)
    {
        // The positional pattern fails on null, so an unknown configuration, a configuration
        // without a utility id, no master found or no draft found all give null.
        if (await _configurationRepository.GetAsync(configurationId) is not ValidationConfiguration configuration
            || await FindDraft(await FindCustomizeUtilityMaster(configuration), customizeUtility) is not (Draft draft, _))
        {
            return null;
        }

        return await _customizeUtilityHandler.Export(draft.Id);
    }

    private async Task<byte[]> Zip(byte[] table, (Draft Draft, int? Revision)? customizeUtility, (Draft Draft, int? Revision)? parameterFile)
    {
        using var buffer = new MemoryStream();
        // leaveOpen is true so that disposing the archive, which completes the zip's central
        // directory, leaves buffer open for ToArray afterwards.
        using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        {
            await AddEntry(archive, "customize_table.csv", table);
            // The utility entry is always written, empty when no utility draft was found, while
            // the parameter file entry is added only when one was found.
            await AddEntry(archive, "customize_utility.rb", customizeUtility == null ? Array.Empty<byte>() : await _customizeUtilityHandler.Export(customizeUtility.Value.Draft.Id));
            if (parameterFile != null)
            {
                await AddEntry(archive, "cadvalidator.prm", await _parameterFileHandler.Export(parameterFile.Value.Draft.Id));
            }
        }

        return buffer.ToArray();
    }

    private static async Task AddEntry(ZipArchive archive, string name, byte[] content)
    {
        // Disposing the entry stream before returning matters: in Create mode a ZipArchive allows
        // only one entry open for writing, and the next CreateEntry would fail.
        using var stream = archive.CreateEntry(name).Open();
        await stream.WriteAsync(content);
    }

    /// <summary>
    /// The drafts of the validation setting, of each model's extraction setting and of the customize
    /// utility, in that order; null when one of them is missing.
    /// </summary>
    private async Task<(Draft Draft, int? Revision)[]?> FindDrafts(ValidationConfiguration configuration,
        (Guid? draftId, int? revision) validationSetting,
        (Guid? draftId, int? revision) firstModelExtractionSetting,
        (Guid? draftId, int? revision) secondModelExtractionSetting,
        (Guid? draftId, int? revision) customizeUtility)
    {
        // Each await finishes before the next element starts, so the four lookups run one after
        // another in the listed order.
        var drafts = new[]
        {
            await FindDraft(await _validationSettingMasterRepository.GetAsync(configuration.ValidationSettingId), validationSetting),
            await FindDraft(await _extractionSettingMasterRepository.GetAsync(configuration.FirstModelExtractionSettingId), firstModelExtractionSetting),
            await FindDraft(await _extractionSettingMasterRepository.GetAsync(configuration.SecondModelExtractionSettingId), secondModelExtractionSetting),
            await FindDraft(await FindCustomizeUtilityMaster(configuration), customizeUtility),
        };
        // One unresolved master or draft voids the whole array, which makes GetRevisions and
        // ExportDraft answer null; otherwise the nullable wrappers are unwrapped.
        return drafts.Any(x => x == null) ? null : drafts.Select(x => x!.Value).ToArray();
    }

    private async Task<CustomizeUtilityMaster?> FindCustomizeUtilityMaster(ValidationConfiguration configuration)
        => configuration.CustomizeUtilityId is Guid id ? await _customizeUtilityMasterRepository.GetAsync(id) : null;

    private async Task<ParameterFileMaster?> FindParameterFileMaster(ValidationConfiguration configuration)
        => configuration.ParameterFileId is Guid id ? await _parameterFileMasterRepository.GetAsync(id) : null;

    /// <summary>
    /// The draft of a version, capped at the master's current one; null without a master.
    /// </summary>
    private async Task<(Draft Draft, int? Revision)?> FindDraft(VersionedMaster? master, int? version)
    {
        if (master == null)
        {
            return null;
        }

        // A null version becomes int.MaxValue and a too-high one is capped: with master.Version at
        // 3, a request of 5 or null selects 3 and a request of 2 selects 2. First throws when no
        // entry of Versions has the target version.
        var targetVersion = Math.Min(master.Version, version ?? int.MaxValue);
        // The version's draft goes on with a null revision, so callers get that draft's newest
        // state.
        return await FindDraft(master, (master.Versions.First(x => x.Version == targetVersion).DraftId, null));
    }

    /// <summary>
    /// The given draft, or the draft of the master's current version; null without a master or
    /// when the draft does not exist.
    /// </summary>
    private async Task<(Draft Draft, int? Revision)?> FindDraft(VersionedMaster? master, (Guid? draftId, int? revision) target)
    {
        if (master == null)
        {
            return null;
        }

        // Without a draft id the entry for master.Version supplies one; First throws if Versions
        // has no such entry.
        var draftId = target.draftId ?? master.Versions.First(x => x.Version == master.Version).DraftId;
        // The requested revision passes through unchanged, null included, for callers to resolve
        // against the draft.
        return await _draftRepository.GetAsync(draftId) is Draft draft ? (draft, target.revision) : null;
    }
}
