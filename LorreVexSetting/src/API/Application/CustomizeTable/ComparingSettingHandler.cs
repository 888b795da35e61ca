/*
 * Imports a property row's execution type and compare logic as a new comparing setting on the
 * validation draft, and records the row's category filter flag in the reading note. On export it
 * walks the comparing setting snapshots of the noted draft and revision and fills in the matching
 * property rows. Those rows must already be noted in the writing note, or nothing is written.
 */
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The comparing columns of a property row: execution type and Compare logic. The row's category
/// and category filter flag are noted for the category comparison filters.
/// </summary>
public class ComparingSettingHandler
{
    private readonly IComparingSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;
    private readonly LogicHandler _logicHandler;

    public ComparingSettingHandler(IComparingSettingRepository repository, ISnapshotQueries snapshotQueries, LogicHandler logicHandler)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
        _logicHandler = logicHandler ?? throw new ArgumentNullException(nameof(logicHandler));
    }

    public Task ReadAndSave(ReadingNote note, CustomizeTableRecord record)
    {
        // The dictionary indexer throws KeyNotFoundException if the row's element type has not yet
        // been noted in the reading note.
        var property = note.ElementTypes[record.ElementType].FindProperty(record.Property);
        _repository.Add(ComparingSetting.CreateNewOnImport(note.DraftForValidationSetting, record.ElementType, property,
            ElementTypeSettingHandler.ReadExecutionType(record.ExecutionType), _logicHandler.Read(record.CompareLogic)));

        // Rows without a category add no filter. Because TryAdd keeps the first value, a later row
        // with the same type and category, say Wall and Fire, leaves the earlier flag in place.
        if (!string.IsNullOrWhiteSpace(record.Category))
        {
            note.CategoryFilters.TryAdd((record.ElementType, record.Category), CustomizeTableRecord.IsYes(record.CategoryFilter));
        }

        // All of the work is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }

    public async Task Write(WritingNote note)
    {
        foreach (var setting in await _snapshotQueries.SearchComparingSettingSnapshot(note.ValidationSettingDraft.Id, note.ValidationSettingRevision, null))
        {
            // Settings whose type or property has no noted row are skipped.
            if (note.FindProperty(setting.TypeKey, setting.PropertyKey) is CustomizeTableRecord record)
            {
                record.ExecutionType = Enumeration.FromValue<ExecutionType>(setting.ExecutionType).Name;
                // Logics are converted one at a time, each awaited inside the loop.
                record.CompareLogic = await _logicHandler.Write(setting.Logic);
            }
        }
    }
}
