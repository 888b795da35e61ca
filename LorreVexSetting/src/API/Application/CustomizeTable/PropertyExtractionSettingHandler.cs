/*
 * Imports one model side's extraction logic of a property row as a property extraction setting on
 * that side's extraction draft. On export it writes each snapshot's logic into the same side's
 * column of the noted property row. Each call covers one side, so the two sides need separate
 * calls.
 */
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.PropertyExtractionSettingAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The extraction logic of a property row, for each model.
/// </summary>
public class PropertyExtractionSettingHandler
{
    private readonly IPropertyExtractionSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;
    private readonly LogicHandler _logicHandler;

    public PropertyExtractionSettingHandler(IPropertyExtractionSettingRepository repository, ISnapshotQueries snapshotQueries, LogicHandler logicHandler)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
        _logicHandler = logicHandler ?? throw new ArgumentNullException(nameof(logicHandler));
    }

    public Task ReadAndSave(ReadingNote note, CustomizeTableRecord record, ModelSide side)
    {
        // Throws KeyNotFoundException when the row's element type is not yet in the reading note.
        var property = note.ElementTypes[record.ElementType].FindProperty(record.Property);
        // Any side other than ModelSide.First reads the second-model column.
        var extraction = side == ModelSide.First ? record.FirstModelExtraction : record.SecondModelExtraction;
        _repository.Add(PropertyExtractionSetting.CreateNewOnImport(note.DraftForExtractionSetting(side), record.ElementType, property,
            _logicHandler.Read(extraction)));
        return Task.CompletedTask;
    }

    public async Task Write(WritingNote note, ModelSide side)
    {
        // Throws KeyNotFoundException if the side was not noted in the writing note.
        var (_, draft, revision) = note.ExtractionSetting(side);
        foreach (var setting in await _snapshotQueries.SearchPropertyExtractionSettingSnapshot(draft.Id, revision, null))
        {
            // Settings without a noted property row are skipped.
            if (note.FindProperty(setting.TypeKey, setting.PropertyKey) is CustomizeTableRecord record)
            {
                var extraction = await _logicHandler.Write(setting.ExtractionLogic);
                if (side == ModelSide.First)
                {
                    record.FirstModelExtraction = extraction;
                }
                else
                {
                    record.SecondModelExtraction = extraction;
                }
            }
        }
    }
}
