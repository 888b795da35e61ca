/*
 * Carries the draft id and sequence number of an undo request.
 */
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

public class UndoCommand
{
    public Guid DraftId { get; set; }
    public int Sequence { get; set; }
}
