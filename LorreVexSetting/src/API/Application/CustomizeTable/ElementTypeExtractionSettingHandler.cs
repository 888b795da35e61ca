/*
 * Imports one model side's extraction and display name logics of a type row as an element
 * extraction setting on that side's extraction draft. On export it fills the same two columns of
 * the noted type rows from that side's snapshots. One call handles one side, so the first and
 * second model each need a call to fill all four columns.
 */
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.ElementExtractionSettingAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The extraction and display name logics of the type row, for each model.
/// </summary>
public class ElementTypeExtractionSettingHandler
{
    private readonly IElementExtractionSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;
    private readonly LogicHandler _logicHandler;

    public ElementTypeExtractionSettingHandler(IElementExtractionSettingRepository repository, ISnapshotQueries snapshotQueries, LogicHandler logicHandler)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
        _logicHandler = logicHandler ?? throw new ArgumentNullException(nameof(logicHandler));
    }

    public Task ReadAndSave(ReadingNote note, CustomizeTableRecord record, ModelSide side)
    {
        // ModelSide.First picks the first-model columns; any other side picks the second-model
        // ones.
        var (extraction, displayName) = side == ModelSide.First
            ? (record.FirstModelExtraction, record.FirstModelDisplayName)
            : (record.SecondModelExtraction, record.SecondModelDisplayName);
        _repository.Add(ElementExtractionSetting.CreateNewOnImport(note.DraftForExtractionSetting(side), record.ElementType,
            _logicHandler.Read(extraction), _logicHandler.Read(displayName)));
        return Task.CompletedTask;
    }

    public async Task Write(WritingNote note, ModelSide side)
    {
        // The side must have been noted in the writing note beforehand, or the dictionary lookup
        // throws.
        var (_, draft, revision) = note.ExtractionSetting(side);
        foreach (var setting in await _snapshotQueries.SearchElementExtractionSettingSnapshot(draft.Id, revision))
        {
            // Types with no noted type row are skipped.
            if (!note.ElementType.TryGetValue(setting.TypeKey, out var entry))
            {
                continue;
            }

            // Both logics are converted, one after the other, before either column is set.
            var extraction = await _logicHandler.Write(setting.ExtractionLogic);
            var displayName = await _logicHandler.Write(setting.DisplayNameLogic);
            if (side == ModelSide.First)
            {
                (entry.Record.FirstModelExtraction, entry.Record.FirstModelDisplayName) = (extraction, displayName);
            }
            else
            {
                (entry.Record.SecondModelExtraction, entry.Record.SecondModelDisplayName) = (extraction, displayName);
            }
        }
    }
}
