using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// Closes the current revision of a draft, so later edits go to the next one.
/// </summary>
public class AddNewRevisionCommand
{
    public Guid DraftId { get; set; }
}

/// <summary>
/// A draft without an edit since its last revision keeps its revision.
/// </summary>
public class AddNewRevisionCommandHandler : ICommandHandler<AddNewRevisionCommand, Draft>
{
    private readonly IDraftRepository _draftRepository;

    public AddNewRevisionCommandHandler(IDraftRepository draftRepository)
    {
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
    }

    public async Task<Draft> Handle(AddNewRevisionCommand request, CancellationToken cancellationToken)
    {
        var draft = await _draftRepository.GetAsync(request.DraftId)
            ?? throw new Domain.Exceptions.SettingDomainException("Draft not found.");

        if (draft.TryAddNewRevision())
        {
            _draftRepository.Update(draft);
            await _draftRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
        }

        return draft;
    }
}
