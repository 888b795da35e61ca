/*
 * Saves a draft by passing it to the application service's FixDraft and reports the outcome to the
 * caller. The draft is loaded first, and FixDraft returns the draft to report along with whether
 * it is new. A new draft is also listed with its MasterId. A SaveDraftConflictException is caught
 * and turned into an unsuccessful result that carries the draft as it was loaded.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Share.API.Application.Commands;
using Draft = LorreVex.Setting.Domain.DraftAggregate.Draft;

namespace LorreVex.Setting.API.Application.Commands;

public class SaveValidationSettingDraftCommand
{
    public Guid DraftId { get; set; }
}

public class SaveValidationSettingDraftCommandHandler : ICommandHandler<SaveValidationSettingDraftCommand, NewDraftCommandResult<SaveDraftResult>>
{
    private readonly IDraftRepository _draftRepository;
    private readonly ValidationSettingApplicationService _service;
    private readonly ILogger<SaveValidationSettingDraftCommandHandler> _logger;

    public SaveValidationSettingDraftCommandHandler(IDraftRepository draftRepository, 
        ValidationSettingApplicationService service, ILogger<SaveValidationSettingDraftCommandHandler> logger)
    {
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }
    public async Task<NewDraftCommandResult<SaveDraftResult>> Handle(SaveValidationSettingDraftCommand request, CancellationToken cancellationToken)
    {
        var newDrafts = new List<(Guid, LorreVex.Setting.API.DTO.Draft)>();

        // Loaded outside the try block so the catch block can still build its result from it.
        var requestedDraft = await _draftRepository.GetAsync(request.DraftId);
        try
        {
            var (fixedDraft, isNewDraft) = await _service.FixDraft(requestedDraft, cancellationToken);

            var draftDto = new LorreVex.Setting.API.DTO.Draft(fixedDraft);
            
            // Only a newly created draft is added to the list; otherwise the list stays empty.
            if (isNewDraft)
            {
                newDrafts.Add((fixedDraft.MasterId, draftDto));
            }
            
            var result = new SaveDraftResult { Draft = draftDto, Success = true };

            return new NewDraftCommandResult<SaveDraftResult>(result, newDrafts);
        }
        catch(SaveDraftConflictException)
        {
            _logger.LogInformation("Conflict when saving draft: {DraftId}", request.DraftId);
            var result = new SaveDraftResult { Draft = new LorreVex.Setting.API.DTO.Draft(requestedDraft), Success = false };
            return new NewDraftCommandResult<SaveDraftResult>(result, newDrafts);
        }
    }
}
