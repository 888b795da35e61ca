/*
 * Reverses a draft's recorded events, newest first, until a target sequence chosen from the
 * request is passed or a step cannot be reversed. Handle runs inside the application service's
 * Edit and reads the current sequence from the event repository. For each event it dispatches on
 * the category to an Undo method that updates the matching aggregate, in several cases from a
 * snapshot in the nearest earlier event of the same kind found by GetPrevSameEventEntities. Each
 * Undo method returns whether the walk may continue, and the reversed events and final sequence go
 * back in the UndoRedoResult.
 */
namespace LorreVex.Setting.API.Application.Commands;

using System.Data.Common;
using Autofac.Core;
using global::Dapper;
using Microsoft.Extensions.Logging;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain;
using LorreVex.Setting.Domain.DomainEvent;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Infrastructure;
using LorreVex.Setting.Infrastructure.Repositories;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Domain;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using Draft = LorreVex.Setting.Domain.DraftAggregate.Draft;

/// <summary>
/// UndoCommandHandler
/// </summary>
public class UndoCommandHandler
    : ICommandHandler<UndoCommand, UndoRedoResult>
{
    /// <summary>
    /// Queried directly rather than through a repository, both for the target sequence in Handle
    /// and for the predecessor search in GetPrevSameEventEntities.
    /// </summary>
    private readonly SettingContext context;

    private readonly IEventRepository _eventRepository;

    private readonly IDraftRepository _draftRepositiory;
    private readonly IElementTypeSettingRepository _elementTypeSettingRepository;
    private readonly IMappingSettingRepository _mappingSettingRepository;
    private readonly IGroupingSettingRepository _groupingSettingRepository;
    private readonly IComparingSettingRepository _comparingSettingRepository;
    private readonly ICategoryComparisonFilterRepository _categoryComparisonFilterRepository;
    private readonly ILogicRepository _logicRepository;

    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<UndoCommandHandler> _logger;

    /// <summary>
    /// constructor
    /// </summary>
    public UndoCommandHandler(
        SettingContext context,
        IEventRepository eventRepository,
        IDraftRepository draftRepositiory,
        IElementTypeSettingRepository elementTypeSettingRepository,
        IMappingSettingRepository mappingSettingRepository,
        IGroupingSettingRepository groupingSettingRepository,
        IComparingSettingRepository comparingSettingRepository,
        ICategoryComparisonFilterRepository categoryComparisonFilterRepository,
        ILogicRepository logicRepository,
        ValidationSettingApplicationService applicationService,
        ConfigurationDomainService domainService,
        ILogger<UndoCommandHandler> logger)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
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

    /// <inheritdoc/>
    public async Task<UndoRedoResult> Handle(UndoCommand request, CancellationToken cancellationToken)
    {
        // The whole walk runs inside Edit: each reversed step is saved by its Undo method as it goes,
        // and the draft's new current sequence is saved by Edit after this lambda returns.
        return await _applicationService.Edit(
            request.DraftId,
            async (draft) =>
            {
                // The walk starts here and moves backwards through GetPrevSequence, not by
                // subtracting one from the sequence.
                var currentSequence = _eventRepository.GetCurrentSequence(draft.Id);

                // 逆コマンドを実施できる一番過去のシーケンス
                var targetSequence =
                    context.Events
                        .Where(x =>
                            x.DraftId == draft.Id
                            && x.Sequence <= request.Sequence
                            && x.Category != EventCategory.Draft.Id)
                        .OrderByDescending(x => x.Sequence)
                        .FirstOrDefault()?.Sequence
                    ?? 1;

                // Collects a DTO for each event actually reversed, newest first, for the result.
                var events = new List<Event>();

                // Every event at or above the target is reversed, the target included, unless a
                // step stops the walk; Draft-category events are skipped when choosing the target,
                // so with events 1 (setting), 2 (draft state), 3 (setting) and request.Sequence 2
                // the target is 1 and, if each step succeeds, all three are reversed, while with
                // no qualifying event the target defaults to 1.
                while (currentSequence >= targetSequence)
                {
                    var eventEntity = _eventRepository.GetEvent(draft.Id, currentSequence);
                    // Category is stored as an integer id and mapped back to the EventCategory
                    // enumeration for the comparisons below.
                    var eventCategory = Enumeration.FromValue<EventCategory>(eventEntity.Category);

                    // Note: シーケンスを戻らずに逆コマンドを実行するパターンもありえるので、
                    // 戻ったかどうかのフラグを使って、外部から指定したシーケンスへの復元を実現する
                    var isPrev = false;

                    // A category with no branch here leaves isPrev false, which ends the walk at
                    // this event.
                    if (eventCategory == EventCategory.Draft)
                    {
                        // Draft events are applied to the loaded draft object; the setting
                        // branches below instead load and save their own aggregate and pass the
                        // draft's revision on.
                        isPrev = UndoDraft(ref draft, eventEntity);
                    }
                    else if (eventCategory == EventCategory.ElementTypeSetting)
                    {
                        isPrev = await UndoElementTypeSetting(eventEntity, draft.Revision);
                    }
                    else if (eventCategory == EventCategory.MappingSetting)
                    {
                        isPrev = await UndoMappingSetting(eventEntity, draft.Revision);
                    }
                    else if (eventCategory == EventCategory.GroupingSetting)
                    {
                        isPrev = await UndoGroupingSetting(eventEntity, draft.Revision);
                    }
                    else if (eventCategory == EventCategory.ComparingSetting)
                    {
                        isPrev = await UndoComparingSetting(eventEntity, draft.Revision);
                    }
                    else if (eventCategory == EventCategory.CategoryComparisonFilter)
                    {
                        isPrev = await UndoCategoryComparisonFilter(eventEntity, draft.Revision);
                    }

                    // Stays null when the step was not reversed or when GetPrevSequence returns no
                    // value; either way the loop breaks and currentSequence keeps this event's
                    // sequence, even if it was just reversed.
                    var prevSequence = default(int?);
                    if (isPrev)
                    {
                        events.Add(new Event(eventEntity));
                        prevSequence = _eventRepository.GetPrevSequence(eventEntity.DraftId, eventEntity.Sequence);
                    }

                    // 戻れなかった場合はループ終了
                    if (!prevSequence.HasValue)
                        break;

                    // 現在のシーケンスを減らす
                    currentSequence = prevSequence.Value;
                }

                // domainに保持しているシーケンスを更新
                draft.CurrentSequence = currentSequence;

                // ドラフト情報を保存
                _draftRepositiory.Update(draft);

                return new UndoRedoResult(
                    new DTO.Draft(draft),
                    currentSequence,
                    events);
            },
            cancellationToken);
    }

    /// <summary>
    /// Reverses one draft-level event and returns whether the walk may continue: false only for
    /// Created, which stops the walk; true for every other type, including types with no branch,
    /// which leave the draft unchanged.
    /// </summary>
    private bool UndoDraft(ref Draft draft, EventEntity eventEntity)
    {
        var eventType = Enumeration.FromValue<DraftDomainEventType>(eventEntity.Type);
        if (eventType == DraftDomainEventType.Created)
        {
            return false;
        }
        else if (eventType == DraftDomainEventType.StateChanged)
        {
            // notCheckType false restricts the search to earlier StateChanged events, so the
            // nearest one supplies the state to go back to.
            var beforeEventEntity = GetPrevSameEventEntities(eventEntity, notCheckType: false).ToList().LastOrDefault();
            // When the nearest earlier StateChanged comes from an older draft of the master, this
            // draft has none before this one, so the state resets to DraftInitialState, as it does
            // when none exists at all.
            if (beforeEventEntity != null && beforeEventEntity.DraftId == eventEntity.DraftId)
            {
                var draftStateChangedData = DraftStateChangedData.Deserialize(beforeEventEntity.Data);
                var state = Enumeration.FromValue<DraftState>(draftStateChangedData.State);
                draft.UndoRedo(state);
            }
            else
            {
                draft.UndoRedo(DraftState.DraftInitialState);
            }
        }
        else if (eventType == DraftDomainEventType.RevisionAdded)
        {
            var revisionAddedData = RevisionAddedData.Deserialize(eventEntity.Data);
            // The previous revision is derived from the event's data: NewRevision 4 restores
            // revision 3.
            draft.UndoRedo(null, revisionAddedData.NewRevision - 1);
        }
        return true;
    }

    /// <summary>
    /// Restores the execution type recorded by the nearest earlier event of the same element type,
    /// then records the step through the repository with the draft's revision and saves
    /// immediately.
    /// </summary>
    private async Task<bool> UndoElementTypeSetting(EventEntity eventEntity, int revision)
    {
        // A missing setting returns false, which stops the whole walk at this event.
        var elementTypeSetting = await _elementTypeSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType);
        if (elementTypeSetting == null)
            return false;

        var beforeEventEntity = GetPrevSameEventEntities(eventEntity).ToList().LastOrDefault();
        if (beforeEventEntity == null)
        {
            // With no earlier snapshot there is no state to go back to, so the step is logged and
            // refused.
            _logger.LogError("Invalid UndoElementTypeSetting Command: {ElementType}, DraftId={DraftId}, Revision={revision}", eventEntity.ElementType, eventEntity.DraftId, revision);
            return false;
        }

        // The predecessor's snapshot is the state to restore; this event's own Data is not read
        // here.
        var elementTypeSettingSnapshot = ElementTypeSetting.Snapshot.Deserialize(beforeEventEntity.Data);
        var executionType = Enumeration.FromValue<ExecutionType>(elementTypeSettingSnapshot.ExecutionType);
        elementTypeSetting.UndoRedo(executionType);

        _elementTypeSettingRepository.UndoRedo(elementTypeSetting, eventEntity, revision);
        await _elementTypeSettingRepository.UnitOfWork.SaveEntitiesAsync();
        return true;
    }

    /// <summary>
    /// Restores weight, mandatory flag, enabled flag and logic from the nearest earlier event for
    /// the same element type and property, or resets the pair when there is none.
    /// </summary>
    private async Task<bool> UndoMappingSetting(EventEntity eventEntity, int revision)
    {
        var mappingSetting = await _mappingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property);
        if (mappingSetting == null)
            return false;

        var beforeEventEntity = GetPrevSameEventEntities(eventEntity).ToList().LastOrDefault();
        var eventType = Enumeration.FromValue<MappingSettingDomainEventType>(eventEntity.Type);
        // For a Created event any predecessor is ignored; with no predecessor the result is the
        // same reset.
        if (eventType == MappingSettingDomainEventType.Created || beforeEventEntity == null)
        {
            // Note: ロジックを持たないペアを作成した時は、ロジック未設定という状態にする
            var mappingSettingSnapshot = MappingSetting.Snapshot.Deserialize(eventEntity.Data);
            // Note: 対象の物性に応じたロジックを未設定として扱うようにする
            var valueType = Enumeration.FromValue<ValueType>(mappingSettingSnapshot.Logic.TargetType);
            // This event's own snapshot is read only for the logic's target type, which decides
            // the value type of the placeholder Score logic.
            var defaultLogic = new LogicSetting(eventEntity.DraftId, LogicCategory.Score, valueType);
            defaultLogic.UndoDefault();

            // Reset state: default weight, not mandatory, not enabled, with the placeholder logic.
            mappingSetting.UndoRedo(MappingWeight.Default, false, false, defaultLogic);
        }
        else
        {
            var mappingSettingSnapshot = MappingSetting.Snapshot.Deserialize(beforeEventEntity.Data);
            // Logic is rebuilt under this event's draft id, so a predecessor taken from an older
            // draft still attaches to the current draft.
            var logic = LogicSetting.FromSnapshot(eventEntity.DraftId, mappingSettingSnapshot.Logic);
            mappingSetting.UndoRedo(new MappingWeight(mappingSettingSnapshot.Weight), mappingSettingSnapshot.Mandatory, mappingSettingSnapshot.IsEnabled, logic);
        }

        _mappingSettingRepository.UndoRedo(mappingSetting, eventEntity, revision);
        await _mappingSettingRepository.UnitOfWork.SaveEntitiesAsync();
        return true;
    }

    /// <summary>
    /// Undoes a grouping toggle without reading snapshots: Enabled or Created turns grouping off,
    /// Disabled turns it on, and any other type leaves the setting as it is but is still recorded
    /// and returns true.
    /// </summary>
    private async Task<bool> UndoGroupingSetting(EventEntity eventEntity, int revision)
    {
        var groupingSetting = await _groupingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property);
        if (groupingSetting == null)
            return false;

        var eventType = Enumeration.FromValue<GroupingSettingDomainEventType>(eventEntity.Type);
        if (eventType == GroupingSettingDomainEventType.Enabled || eventType == GroupingSettingDomainEventType.Created)
        {
            groupingSetting.UndoRedo(false);
        }
        else if (eventType == GroupingSettingDomainEventType.Disabled)
        {
            groupingSetting.UndoRedo(true);
        }

        _groupingSettingRepository.UndoRedo(groupingSetting, eventEntity, revision);
        await _groupingSettingRepository.UnitOfWork.SaveEntitiesAsync();
        return true;
    }

    /// <summary>
    /// Enabled and Disabled are flipped directly; any other event restores execution type and logic
    /// from the nearest earlier event that is not a toggle.
    /// </summary>
    private async Task<bool> UndoComparingSetting(EventEntity eventEntity, int revision)
    {
        var comparingSetting = await _comparingSettingRepository.Find(eventEntity.DraftId, eventEntity.ElementType, eventEntity.Property);
        if (comparingSetting == null)
            return false;

        var eventType = Enumeration.FromValue<ComparingSettingDomainEventType>(eventEntity.Type);
        if (eventType == ComparingSettingDomainEventType.Enabled)
        {
            comparingSetting.UndoRedo(false);
        }
        else if (eventType == ComparingSettingDomainEventType.Disabled)
        {
            comparingSetting.UndoRedo(true);
        }
        else
        {
            var beforeEventEntities = GetPrevSameEventEntities(eventEntity).ToList();

            // Holds the nearest toggle seen while walking back: null if none, true for Enabled,
            // false for Disabled.
            bool? isStateBackTarget = null;

            // 現在見ているイベントから前のロジックを参照する時に、
            // Enabled/Disabledの直後の状態まで状態を主導で戻すために使用する
            for (var i = beforeEventEntities.Count - 1; i >= 0; i--)
            {
                // Predecessors are walked newest first. Example: earlier events Changed(logic A,
                // NotCompare), Disabled, Enabled set isStateBackTarget true at Enabled, keep it
                // through Disabled, then restore logic A with Compare.
                var beforeEventEntity = beforeEventEntities[i];

                if (beforeEventEntity.Type == ComparingSettingDomainEventType.Enabled.Id)
                {
                    // The null-coalescing keeps the first value set, so the nearest toggle wins
                    // over older ones.
                    isStateBackTarget = isStateBackTarget ?? true;
                    continue;
                }
                else if (beforeEventEntity.Type == ComparingSettingDomainEventType.Disabled.Id)
                {
                    isStateBackTarget = isStateBackTarget ?? false;
                    continue;
                }

                var comparingSettingSnapshot = ComparingSetting.Snapshot.Deserialize(beforeEventEntity.Data);

                // Without a later toggle the snapshot's own execution type is used; a toggle after
                // the snapshot overrides it with Compare or NotCompare.
                var executionType =
                    (isStateBackTarget == null)
                        ? Enumeration.FromValue<ExecutionType>(comparingSettingSnapshot.ExecutionType)
                        : (isStateBackTarget.Value) ? ExecutionType.Compare : ExecutionType.NotCompare;

                var logic = LogicSetting.FromSnapshot(eventEntity.DraftId, comparingSettingSnapshot.Logic);
                comparingSetting.UndoRedo(executionType, logic);
                // Only the nearest non-toggle event is applied; if every predecessor is a toggle,
                // or there are none, the setting is left unchanged but still recorded and true is
                // returned.
                break;
            }
        }

        _comparingSettingRepository.UndoRedo(comparingSetting, eventEntity, revision);
        await _comparingSettingRepository.UnitOfWork.SaveEntitiesAsync();
        return true;
    }

    /// <summary>
    /// Undoes a filter toggle by setting enabled to the negation of the IsEnabled stored in this
    /// event's own snapshot; no earlier event is looked up.
    /// </summary>
    private async Task<bool> UndoCategoryComparisonFilter(EventEntity eventEntity, int revision)
    {
        // Filters are found by the event's UniqueKey rather than by element type and property.
        var comparisonFilter = await _categoryComparisonFilterRepository.Find(eventEntity.DraftId, eventEntity.UniqueKey);
        if (comparisonFilter == null)
            return false;

        var snapshot = CategoryComparisonFilter.Snapshot.Deserialize(eventEntity.Data);
        comparisonFilter.UndoRedo(!snapshot.IsEnabled);

        _categoryComparisonFilterRepository.UndoRedo(comparisonFilter, eventEntity, revision);
        await _categoryComparisonFilterRepository.UnitOfWork.SaveEntitiesAsync();
        return true;
    }

    /// <summary>
    /// Matches events of the same master, category, element type and property that come before this
    /// one: any event of a draft on an older base version, or an earlier sequence of the same draft.
    /// Results are ordered by the owning draft's base version, then sequence, so LastOrDefault gives
    /// the nearest predecessor.
    /// </summary>
    private IQueryable<EventEntity> GetPrevSameEventEntities(EventEntity eventEntity, bool notCheckType = true)
    {
        // Example: for an event at sequence 5 of a draft with base version 3, events of the same
        // draft at sequences 1 to 4 match, events of drafts with base version 2 match at any
        // sequence, and events of another draft with base version 3 or higher pass the first
        // filter but are dropped by the second.
        return context.Events
            .Where(x =>
                x.MasterId == eventEntity.MasterId
                && x.Category == eventEntity.Category
                && (notCheckType || x.Type == eventEntity.Type)
                && x.ElementType == eventEntity.ElementType
                && x.Property == eventEntity.Property
                && (x.DraftId != eventEntity.DraftId || x.Sequence < eventEntity.Sequence))
            .Join(
                context.Drafts,
                e => e.DraftId,
                d => d.Id,
                (e, d) => new { Event = e, Version = d.BaseVersion })
            .Where(x => x.Event.DraftId == eventEntity.DraftId
                || x.Version < context.Drafts.Where(d => d.Id == eventEntity.DraftId).Select(d => d.BaseVersion).First())
            .OrderBy(x => x.Version)
            .ThenBy(x => x.Event.Sequence)
            .Select(x => x.Event);
    }
}
