/*
 * Reads the execution type of a type row into a new element type setting on the validation draft.
 * On export it writes each snapshot's execution type back onto the noted type row.
 * ReadExecutionType is also used by the comparing settings of property rows.
 */
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The execution type of the type row: whether elements of the type are compared.
/// </summary>
public class ElementTypeSettingHandler
{
    private readonly IElementTypeSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;

    public ElementTypeSettingHandler(IElementTypeSettingRepository repository, ISnapshotQueries snapshotQueries)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
    }

    /// <summary>
    /// An empty execution type is NotCompare.
    /// </summary>
    public static ExecutionType ReadExecutionType(string value)
    {
        // Whitespace counts as empty too, so a cell of "  " also gives NotCompare.
        return string.IsNullOrWhiteSpace(value) ? ExecutionType.NotCompare : Enumeration.FromDisplayName<ExecutionType>(value);
    }

    /// <summary>
    /// Unlike the other handlers' readers, this one returns void, since all of its work is
    /// synchronous.
    /// </summary>
    public void ReadAndSave(ReadingNote note, CustomizeTableRecord record)
    {
        _repository.Add(ElementTypeSetting.CreateNewOnImport(note.DraftForValidationSetting, record.ElementType, ReadExecutionType(record.ExecutionType)));
    }

    public async Task Write(WritingNote note)
    {
        foreach (var setting in await _snapshotQueries.SearchElementTypeSettingSnapshot(note.ValidationSettingDraft.Id, note.ValidationSettingRevision))
        {
            // Only type rows are looked up here; snapshots of types without a row are skipped.
            if (note.ElementType.TryGetValue(setting.TypeKey, out var entry))
            {
                // The stored number is replaced by the Name of its ExecutionType.
                entry.Record.ExecutionType = Enumeration.FromValue<ExecutionType>(setting.ExecutionType).Name;
            }
        }
    }
}
