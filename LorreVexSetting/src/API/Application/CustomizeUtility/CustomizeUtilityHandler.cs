/*
 * Imports a configuration's customize utility in these steps: it creates a new master, fixes a
 * fresh draft as its version, stores the stream's bytes under that draft's id, links the master to
 * the configuration, and saves once at the end. Export looks the content up by draft id. ReadAll
 * also serves the parameter file import.
 */
using LorreVex.Setting.Domain.CustomizeUtilityAggregate;
using LorreVex.Setting.Domain.CustomizeUtilityMasterAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;

namespace LorreVex.Setting.API.Application.CustomizeUtility;

/// <summary>
/// Stores the customize utility (customize_utility.rb) of a configuration as the first version of
/// its own master, and reads it back for a draft.
/// </summary>
public class CustomizeUtilityHandler
{
    private readonly ICustomizeUtilityMasterRepository _masterRepository;
    private readonly ICustomizeUtilityRepository _customizeUtilityRepository;
    private readonly IDraftRepository _draftRepository;
    private readonly IValidationConfigurationRepository _configurationRepository;

    public CustomizeUtilityHandler(ICustomizeUtilityMasterRepository masterRepository, ICustomizeUtilityRepository customizeUtilityRepository,
        IDraftRepository draftRepository, IValidationConfigurationRepository configurationRepository)
    {
        _masterRepository = masterRepository ?? throw new ArgumentNullException(nameof(masterRepository));
        _customizeUtilityRepository = customizeUtilityRepository ?? throw new ArgumentNullException(nameof(customizeUtilityRepository));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    /// <summary>
    /// A configuration always has a customize utility: without a file it is empty.
    /// </summary>
    public async Task Import(ValidationConfiguration configuration, Stream? stream)
    {
        // Each import adds a new master rather than reusing one.
        var master = _masterRepository.Add(new CustomizeUtilityMaster());
        var draft = master.CreateNewDraft();
        // The draft is fixed before it is added as the master's version.
        draft.TryFix();
        master.TryAddNewVersion(draft);
        _draftRepository.Add(draft);
        // The content is keyed by the draft id, which is what Export looks up.
        _customizeUtilityRepository.Add(new Domain.CustomizeUtilityAggregate.CustomizeUtility(draft.Id, await ReadAll(stream)));

        configuration.SetCustomizeUtility(master);
        _configurationRepository.Update(configuration);
        // The save comes after the configuration has been pointed at the new master.
        await _configurationRepository.UnitOfWork.SaveEntitiesAsync();
    }

    public async Task<byte[]> Export(Guid draftId)
    {
        // When no content exists for the draft, an empty array is returned instead of null.
        return (await _customizeUtilityRepository.FindByDraftId(draftId))?.Content ?? Array.Empty<byte>();
    }

    internal static async Task<byte[]> ReadAll(Stream? stream)
    {
        // The using declaration disposes the buffer when the method returns, after ToArray has
        // copied its bytes.
        using var buffer = new MemoryStream();
        // A null stream yields an empty array; otherwise copying starts at the stream's current
        // position.
        if (stream != null)
        {
            await stream.CopyToAsync(buffer);
        }

        return buffer.ToArray();
    }
}
