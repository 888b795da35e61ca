/*
 * Pairs a command's own result with the drafts it produced, copying the given drafts into a list
 * once when constructed.
 */
using LorreVex.Setting.API.DTO;

namespace LorreVex.Setting.API.Application.Commands;

public class NewDraftCommandResult<T> : INewDrafts
{
    public T CommandResult { get; }

    public IReadOnlyCollection<(Guid id, Draft draft)> Drafts { get; }

    public NewDraftCommandResult(T commandResult, IEnumerable<(Guid id, Draft draft)> drafts)
    {
        CommandResult = commandResult;
        Drafts = drafts.ToList();
    }
}
