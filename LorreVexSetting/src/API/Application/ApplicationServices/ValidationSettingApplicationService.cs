/*
 * Wraps draft edits and draft fixing around the draft and master repositories. Edit loads a draft,
 * throws if it is missing, runs the caller's callback on it, registers an update only when the
 * callback moves the draft into OnEdit, and then saves the unit of work. When TryFix succeeds,
 * FixDraft registers the fixed draft, the master's new version and a fresh draft from the master,
 * but saves nothing itself.
 */
namespace LorreVex.Setting.API.Application.ApplicationServices;

using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Share.Domain;

public class SaveDraftConflictException : Exception
{
    public SaveDraftConflictException() { }
}

public class ValidationSettingApplicationService
{
    private readonly IValidationSettingMasterRepository _masterRepository;
    private readonly IDraftRepository _draftRepository;

    public ValidationSettingApplicationService(IValidationSettingMasterRepository masterRepository,
        IDraftRepository draftRepository)
    {
        _masterRepository = masterRepository ?? throw new ArgumentNullException(nameof(masterRepository));
        _draftRepository = draftRepository ?? throw new ArgumentNullException(nameof(draftRepository));
    }

    public async Task<T> Edit<T>(Guid draftId, Func<Draft, Task<T>> edit, CancellationToken cancellationToken)
    {
        var draft = await _draftRepository.GetAsync(draftId);
        if (draft == null)
        {
            throw new Exception("Edit target not found.");
        }

        // Captured before the callback so that only a change into OnEdit made by the callback
        // leads to the Update call below.
        var alreadyModified = draft.State == DraftState.OnEdit;
        
        var result = await edit(draft);

        if (!alreadyModified && draft.State == DraftState.OnEdit)
        {
            _draftRepository.Update(draft);
        }

        await _draftRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);

        return result;
    }

    public async Task<(Draft draft, bool isFixed)> FixDraft(Draft draft, CancellationToken cancellationToken)
    {
        if (!draft.TryFix())
        {
            return (draft, false);
        }

        // Note: 有効化した場合は、自動的に最新リビジョンのドラフトを作成する
        // 排他制御のために、最新のマスターを取得した上でバージョンを更新し新しいドラフトを作成する
        var master = await _masterRepository.GetAsync(draft.MasterId);
        if (!master.TryAddNewVersion(draft))
        {
            // Note: 保存したドラフトのベースバージョンが最新でない場合はエラーをスローする
            throw new SaveDraftConflictException();
        }
        _draftRepository.Update(draft);
        _masterRepository.Update(master);

        // Created from the master after the new version is added; the caller receives this new
        // draft, not the fixed one.
        var newDraft = _draftRepository.Add(master.CreateNewDraft());
        return (newDraft, true);
    }
}
