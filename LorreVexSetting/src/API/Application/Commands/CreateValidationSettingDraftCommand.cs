/*
 * Looks up a validation setting master, has it create a new draft, adds that draft through the
 * draft repository and commits the unit of work before wrapping the added draft in the API's Draft
 * DTO.
 */
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Share.API.Application.Commands;
using Draft = LorreVex.Setting.API.DTO.Draft;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// Opens a new draft on the current version of a validation setting master; Id is the master's.
/// </summary>
public class CreateValidationSettingDraftCommand
{
    public Guid Id { get; set; }
}

/// <summary>
/// Answers null when the master does not exist.
/// </summary>
public class CreateValidationSettingDraftCommandHandler : ICommandHandler<CreateValidationSettingDraftCommand, NewDraftCommandResult<Draft>>
{
    private readonly IValidationSettingMasterRepository _masterRepository;
    private readonly IDraftRepository _draftRepository;

    public CreateValidationSettingDraftCommandHandler(IValidationSettingMasterRepository masterRepository, IDraftRepository draftRepository)
    {
        _masterRepository = masterRepository ?? throw new ArgumentNullException(nameof(masterRepository));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
    }

    public async Task<NewDraftCommandResult<Draft>> Handle(CreateValidationSettingDraftCommand request, CancellationToken cancellationToken)
    {
        if (await _masterRepository.GetAsync(request.Id) is not ValidationSettingMaster master)
        {
            return null;
        }

        var draft = _draftRepository.Add(master.CreateNewDraft());
        // The save runs before the DTO is built, so an exception from SaveEntitiesAsync reaches
        // the caller and no result is produced.
        await _draftRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);

        var draftDto = new Draft(draft);
        // The same DTO is returned twice: as the main result and in a one-element array pairing it
        // with the id of the master it was opened on.
        return new NewDraftCommandResult<Draft>(draftDto, new[] { (master.Id, draftDto) });
    }
}
