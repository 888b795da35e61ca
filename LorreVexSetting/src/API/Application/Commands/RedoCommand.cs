/*
 * Replays a draft's undone history forward, one stored event at a time, inside the application
 * service's Edit wrapper. Handle works out a target sequence from the request and the draft's
 * current sequence. It then steps through each next event, sending it by category to a redo method
 * that restores the draft or the matching setting from the event data. A redo method that returns
 * false stops the walk, and so does a missing next sequence. Each setting redo saves through its
 * repository's unit of work at once, while the draft's CurrentSequence is moved to the last redone
 * sequence and updated once at the end.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Infrastructure;
using LorreVex.Setting.Infrastructure.Repositories;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.API.Application.Commands;


/// <summary>
/// Redo request: Sequence is the event to redo; redo goes up to it and the draft events right after
/// it, stopping before the next non-draft event. The draft's current sequence, already applied,
/// redoes the step after it.
/// </summary>
public class RedoCommand
{
    public Guid DraftId { get; set; }

    public int Sequence { get; set; }
}

public class RedoCommandHandler : ICommandHandler<RedoCommand, UndoRedoResult>
{
    /// <summary>
    /// Queried directly for the draft's events, to find the first non-draft event after the redone
    /// sequence, which bounds how far redo goes.
    /// </summary>
    private readonly SettingContext _context;
    private readonly IEventRepository _eventRepository;
    private readonly IDraftRepository _draftRepositiory;
    private readonly IElementTypeSettingRepository _elementTypeSettingRepository;
    private readonly IMappingSettingRepository _mappingSettingRepository;
    private readonly IGroupingSettingRepository _groupingSettingRepository;
    private readonly IComparingSettingRepository _comparingSettingRepository;
    private readonly ICategoryComparisonFilterRepository _categoryComparisonFilterRepository;
    private readonly ILogicRepository _logicRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly Domain.DomainService.ConfigurationDomainService _domainService;
    private readonly ILogger<RedoCommandHandler> _logger;

    /// <param name="eventRepository">イベントリポジトリのインスタンス。</param>
    /// <param name="draftRepositiory">ドラフトリポジトリのインスタンス。</param>
    /// <param name="applicationService">設定APIアプリケーションサービスのインスタンス。</param>
    /// <param name="logger">ロガー。</param>
    public RedoCommandHandler(SettingContext context, IEventRepository eventRepository, IDraftRepository draftRepositiory, IElementTypeSettingRepository elementTypeSettingRepository, IMappingSettingRepository mappingSettingRepository, IGroupingSettingRepository groupingSettingRepository, IComparingSettingRepository comparingSettingRepository, ICategoryComparisonFilterRepository categoryComparisonFilterRepository, ILogicRepository logicRepository, ValidationSettingApplicationService applicationService, Domain.DomainService.ConfigurationDomainService domainService, ILogger<RedoCommandHandler> logger)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _eventRepository = eventRepository ?? throw new ArgumentNullException(nameof(eventRepository));
        _draftRepositiory = draftRepositiory ?? throw new ArgumentNullException(nameof(draftRepositiory));
        _elementTypeSettingRepository = elementTypeSettingRepository ?? throw new ArgumentNullException(nameof(elementTypeSettingRepository));
        _mappingSettingRepository = mappingSettingRepository ?? throw new ArgumentNullException(nameof(mappingSettingRepository));
        _groupingSettingRepository = groupingSettingRepository ?? throw new ArgumentNullException(nameof(groupingSettingRepository));
        _comparingSettingRepository = comparingSettingRepository ?? throw new ArgumentNullException(nameof(comparingSettingRepository));
        _categoryComparisonFilterRepository = categoryComparisonFilterRepository ?? throw new ArgumentNullException(nameof(categoryComparisonFilterRepository));
        _logicRepository = logicRepository ?? throw new ArgumentNullException(nameof(logicRepository));
        _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
        _domainService = domainService ?? throw new ArgumentNullException(nameof(domainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns the draft DTO, the sequence the draft ends on and the events redone in order; when
    /// nothing can be redone, the list is empty and the sequence is unchanged. An event category
    /// outside the six handled ones also stops the walk.
    /// </summary>
    public async Task<UndoRedoResult> Handle(RedoCommand request, CancellationToken cancellationToken)
    {
        // All redo work runs in the lambda passed to Edit, which receives the draft to change;
        // Edit's result is returned as is.
        return await _applicationService.Edit(
            request.DraftId,
            async draft =>
            {
                // 最新の操作済みSequenceを特定する。
                var currentSequence = _eventRepository.GetCurrentSequence(draft.Id);

                // やり直し対象のシーケンスを算出する。
                var redoneSequence = request.Sequence == currentSequence ? _eventRepository.GetNextSequence(draft.Id, request.Sequence) ?? request.Sequence : request.Sequence;
                // The target is the sequence just before the first non-draft event after the
                // redone one, so the redone event and the draft events right after it are
                // included; with no such later event, the target is the latest sequence. Example
                // with events 1 (setting), 2 (setting), 3 (draft) and 4 (setting), and current
                // sequence 1: a request for 1 equals current, so the redone sequence becomes the
                // next of 1, which is 2. The first non-draft event after 2 is 4, its previous
                // sequence is 3, and the loop redoes 2 and 3.
                var targetSequence = _context.Events
                    .Where(x => x.DraftId == draft.Id && x.Sequence > redoneSequence && x.Category != EventCategory.Draft.Id)
                    .OrderBy(x => x.Sequence)
                    .FirstOrDefault()?.Sequence is int seq
                    ? _eventRepository.GetPrevSequence(draft.Id, seq)
                    : _eventRepository.GetLatestSequence(draft.Id);

                // Collects a DTO for each event that redid successfully, in sequence order, for
                // the response.
                var events = new List<Event>();
                // やり直し対象がなくなるまでループする。
                // （途中でやり直ししてから新しい操作をした場合、やり直し対象に飛び地ができうるので、シーケンス番号ごとに処理を行う。）
                while (targetSequence.HasValue && currentSequence < targetSequence)
                {
                    // 次のシーケンスを算出する。
                    if (_eventRepository.GetNextSequence(draft.Id, currentSequence) is not int nextSequence)
                    {
                        // 次のシーケンスがなくなったのでやり直し完全終了
                        break;
                    }

                    // イベントエンティティを取得
                    var eventEntity = _eventRepository.GetEvent(draft.Id, nextSequence);

                    // やり直し処理の成功フラグ
                    var succeeded = EventCategory.FromValue<EventCategory>(eventEntity.Category) switch
                    {
                        // ドラフトのやり直し
                        EventCategory c when c == EventCategory.Draft => RedoDraft(ref draft, eventEntity),

                        // 要素種別設定のやり直し
                        EventCategory c when c == EventCategory.ElementTypeSetting => await RedoElementTypeSetting(eventEntity, draft.Revision),

                        // マッピング設定のやり直し
                        EventCategory c when c == EventCategory.MappingSetting => await RedoMappingSetting(eventEntity, draft.Revision),

                        // グループ化設定のやり直し
                        EventCategory c when c == EventCategory.GroupingSetting => await RedoGroupingSetting(eventEntity, draft.Revision),

                        // 比較設定のやり直し
                        EventCategory c when c == EventCategory.ComparingSetting => await RedoComparingSetting(eventEntity, draft.Revision),

                        // 比較カテゴリフィルター設定のやり直し
                        EventCategory c when c == EventCategory.CategoryComparisonFilter => await RedoCategoryComparisonFilter(eventEntity, draft.Revision),

                        // 異常
                        _ => false,
                    };

                    // やり直し失敗
                    if (!succeeded)
                    {
                        // やり直し中断
                        break;
                    }

                    // 成功したので、結果に追加
                    events.Add(new Event(eventEntity));

                    // 成功したら次のシーケンスへ
                    currentSequence = nextSequence;
                }

                // 最新のやり直し操作でドラフトの現在のシーケンスを変更。
                draft.CurrentSequence = currentSequence;
                // Only the draft is updated here, since each setting redo has already saved its
                // own change.
                _draftRepositiory.Update(draft);

                // currentSequence is the last sequence actually redone, not the target, so a walk
                // cut short reports where it stopped.
                return new UndoRedoResult(new DTO.Draft(draft), currentSequence, events);
            },
            cancellationToken
        );
    }

    /// <summary>
    /// Returns false only for a Created event, which ends the walk at that point. StateChanged and
    /// RevisionAdded events are applied to the draft, and any other draft event type is passed over
    /// and counted as redone. The revision given to each later setting redo is read from the draft
    /// at that step, after any draft redo before it.
    /// </summary>
    private bool RedoDraft(ref Domain.DraftAggregate.Draft draft, EventEntity eventEntity)
    {
        switch (DraftDomainEventType.FromValue<DraftDomainEventType>(eventEntity.Type))
        {
            case DraftDomainEventType t when t == DraftDomainEventType.Created:
                // ドラフト作成イベントなので、この履歴までやり直し完了。
                return false;

            case DraftDomainEventType t when t == DraftDomainEventType.StateChanged:
                // ドラフト状態変更イベントなので、ドラフトをやり直す。
                var stateData = DraftStateChangedData.Deserialize(eventEntity.Data);
                // The event data stores the state as a raw value, turned back into a DraftState
                // here.
                var newDraftState = DraftState.FromValue<DraftState>(stateData.State);
                draft.UndoRedo(newDraftState);
                break;

            case DraftDomainEventType t when t == DraftDomainEventType.RevisionAdded:
                // ドラフト改訂追加イベントなので、ドラフトをやり直す。
                var revisionData = RevisionAddedData.Deserialize(eventEntity.Data);
                // Passes no state, only the new revision from the event data.
                draft.UndoRedo(null, revisionData.NewRevision);
                break;
        }

        return true;
    }

    /// <summary>
    /// Looks the setting up by draft and element type; a missing setting returns false, which stops
    /// the whole walk rather than skipping this event. Only the execution type is restored from the
    /// snapshot.
    /// </summary>
    private async Task<bool> RedoElementTypeSetting(EventEntity eventEntity, int revision)
    {
        // 要素種別設定の存在を確認し、なければこの履歴までやり直し完了。
        if (await _elementTypeSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType) is not ElementTypeSetting setting)
        {
            return false;
        }

        // 対象の要素種別設定に対し、データのスナップショットで状態を戻す。
        var snapshot = ElementTypeSetting.Snapshot.Deserialize(eventEntity.Data);
        var executionType = ExecutionType.FromValue<ExecutionType>(snapshot.ExecutionType);
        setting.UndoRedo(executionType);

        // やり直しの操作を残しつつ、永続化
        _elementTypeSettingRepository.UndoRedo(setting, eventEntity, revision);
        // Saved immediately, so this step stays persisted even if a later event stops the loop.
        await _elementTypeSettingRepository.UnitOfWork.SaveEntitiesAsync();

        return true;
    }

    /// <summary>
    /// Keyed by draft, element type and property. Weight, mandatory flag, enabled flag and logic
    /// are all restored from the snapshot, with the logic rebuilt for the event's draft.
    /// </summary>
    private async Task<bool> RedoMappingSetting(EventEntity eventEntity, int revision)
    {
        // マッピング設定の存在を確認し、なければこの履歴までやり直し完了。
        if (await _mappingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property) is not MappingSetting setting)
        {
            return false;
        }

        // 対象のマッピング設定に対し、データのスナップショットで状態を戻す。
        var snapshot = MappingSetting.Snapshot.Deserialize(eventEntity.Data);
        var logicSetting = LogicSetting.FromSnapshot(eventEntity.DraftId, snapshot.Logic);
        setting.UndoRedo(new MappingWeight(snapshot.Weight), snapshot.Mandatory, snapshot.IsEnabled, logicSetting);

        // やり直しの操作を残しつつ、永続化
        _mappingSettingRepository.UndoRedo(setting, eventEntity, revision);
        await _mappingSettingRepository.UnitOfWork.SaveEntitiesAsync();

        return true;
    }

    /// <summary>
    /// The first branch wins: an Enabled event or a snapshot with IsEnabled true turns the flag on,
    /// and only otherwise does a Disabled event or a false snapshot turn it off. When neither
    /// settles it, the setting is left as it is, but the event is still recorded, saved and counted
    /// as redone.
    /// </summary>
    private async Task<bool> RedoGroupingSetting(EventEntity eventEntity, int revision)
    {
        // グループ化設定の存在を確認し、なければこの履歴までやり直し完了。
        if (await _groupingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property) is not GroupingSetting setting)
        {
            return false;
        }

        // 対象のグループ化設定に対し、イベントタイプもしくはデータのスナップショットで状態を戻す。
        var eventType = GroupingSettingDomainEventType.FromValue<GroupingSettingDomainEventType>(eventEntity.Type);
        // Grouping events store the whole setting as Data; an empty Data is read as no snapshot.
        var snapshot = string.IsNullOrEmpty(eventEntity.Data) ? null : GroupingSetting.Snapshot.Deserialize(eventEntity.Data);
        if (eventType == GroupingSettingDomainEventType.Enabled || snapshot?.IsEnabled == true) setting.UndoRedo(true);
        else if (eventType == GroupingSettingDomainEventType.Disabled || snapshot?.IsEnabled == false) setting.UndoRedo(false);

        // やり直しの操作を残しつつ、永続化
        _groupingSettingRepository.UndoRedo(setting, eventEntity, revision);
        await _groupingSettingRepository.UnitOfWork.SaveEntitiesAsync();

        return true;
    }

    /// <summary>
    /// Keyed by draft, element type and property like the mapping redo; the snapshot is read only
    /// for events other than Enabled and Disabled.
    /// </summary>
    private async Task<bool> RedoComparingSetting(EventEntity eventEntity, int revision)
    {
        // 比較設定の存在を確認し、なければこの履歴までやり直し完了。
        if (await _comparingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property) is not ComparingSetting setting)
        {
            return false;
        }

        // 対象の比較設定に対し、イベントタイプもしくはデータのスナップショットで状態を戻す。
        var eventType = ComparingSettingDomainEventType.FromValue<ComparingSettingDomainEventType>(eventEntity.Type);
        // Enabled and Disabled events restore only the flag; Created and Updated events carry the whole
        // setting, whose execution type and logic are restored.
        if (eventType == ComparingSettingDomainEventType.Enabled)
        {
            setting.UndoRedo(true);
        }
        else if (eventType == ComparingSettingDomainEventType.Disabled)
        {
            setting.UndoRedo(false);
        }
        else
        {
            var snapshot = ComparingSetting.Snapshot.Deserialize(eventEntity.Data);
            var executionType = ExecutionType.FromValue<ExecutionType>(snapshot.ExecutionType);
            var logicSetting = LogicSetting.FromSnapshot(eventEntity.DraftId, snapshot.Logic);
            setting.UndoRedo(executionType, logicSetting);
        }

        // やり直しの操作を残しつつ、永続化
        _comparingSettingRepository.UndoRedo(setting, eventEntity, revision);
        await _comparingSettingRepository.UnitOfWork.SaveEntitiesAsync();

        return true;
    }

    /// <summary>
    /// Found by draft and the event's UniqueKey, not by type key and category as on save; only the
    /// enabled flag is restored from the snapshot.
    /// </summary>
    private async Task<bool> RedoCategoryComparisonFilter(EventEntity eventEntity, int revision)
    {
        // 比較カテゴリフィルターの存在を確認し、なければこの履歴までやり直し完了。
        if (await _categoryComparisonFilterRepository.Find(eventEntity.DraftId, eventEntity.UniqueKey) is not CategoryComparisonFilter setting)
        {
            return false;
        }

        // 対象の比較カテゴリフィルターに対し、データのスナップショットで状態を戻す。
        var snapshot = CategoryComparisonFilter.Snapshot.Deserialize(eventEntity.Data);
        setting.UndoRedo(snapshot.IsEnabled);

        // やり直しの操作を残しつつ、永続化
        _categoryComparisonFilterRepository.UndoRedo(setting, eventEntity, revision);
        await _categoryComparisonFilterRepository.UnitOfWork.SaveEntitiesAsync();

        return true;
    }
}
