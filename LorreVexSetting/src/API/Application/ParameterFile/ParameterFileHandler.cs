/*
 * Imports a configuration's parameter file the same way as the customize utility. It creates a new
 * master, fixes a fresh draft and adds it as the master's version, stores the stream's bytes under
 * the draft id, links the master to the configuration, and saves once at the end. Export returns
 * the stored bytes for a draft.
 */
using LorreVex.Setting.API.Application.CustomizeUtility;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ParameterFileAggregate;
using LorreVex.Setting.Domain.ParameterFileMasterAggregate;
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;

namespace LorreVex.Setting.API.Application.ParameterFile;

/// <summary>
/// Stores the validator's parameter file (cadvalidator.prm) of a configuration as the first
/// version of its own master, and reads it back for a draft.
/// </summary>
public class ParameterFileHandler
{
    private readonly IParameterFileMasterRepository _masterRepository;
    private readonly IParameterFileRepository _parameterFileRepository;
    private readonly IDraftRepository _draftRepository;
    private readonly IValidationConfigurationRepository _configurationRepository;

    public ParameterFileHandler(IParameterFileMasterRepository masterRepository, IParameterFileRepository parameterFileRepository,
        IDraftRepository draftRepository, IValidationConfigurationRepository configurationRepository)
    {
        _masterRepository = masterRepository ?? throw new ArgumentNullException(nameof(masterRepository));
        _parameterFileRepository = parameterFileRepository ?? throw new ArgumentNullException(nameof(parameterFileRepository));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    public async Task Import(ValidationConfiguration configuration, Stream stream)
    {
        var master = _masterRepository.Add(new ParameterFileMaster());
        var draft = master.CreateNewDraft();
        // The draft is fixed before the master takes it as a version.
        draft.TryFix();
        master.TryAddNewVersion(draft);
        _draftRepository.Add(draft);
        // The stream is read with the customize utility's ReadAll, which copies from the stream's
        // current position.
        _parameterFileRepository.Add(new Domain.ParameterFileAggregate.ParameterFile(draft.Id, await CustomizeUtilityHandler.ReadAll(stream)));

        configuration.SetParameterFile(master);
        _configurationRepository.Update(configuration);
        // Saving happens once, after the configuration has been linked to the master.
        await _configurationRepository.UnitOfWork.SaveEntitiesAsync();
    }

    public async Task<byte[]> Export(Guid draftId)
    {
        // A draft with no parameter file gives an empty array, not null.
        return (await _parameterFileRepository.FindByDraftId(draftId))?.Content ?? Array.Empty<byte>();
    }
}
