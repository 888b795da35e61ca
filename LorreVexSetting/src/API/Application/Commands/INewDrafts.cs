/*
 * Exposes newly created drafts as a read-only collection, each paired with an id.
 */
namespace LorreVex.Setting.API.Application.Commands;

using LorreVex.Setting.API.DTO;

/// <summary>
/// 新規作成されたDraftを保持するためのインターフェース
/// </summary>
public interface INewDrafts
{
    IReadOnlyCollection<(Guid id, Draft draft)> Drafts { get; }
}
