/*
 * Imports a property row's grouping flag as a new grouping setting on the validation draft, with
 * all four grouping logics set to the default. On export it writes each snapshot's enabled flag
 * back to its noted property row. Only the flag goes through the table; no column carries the
 * grouping logics.
 */
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.GroupingSettingAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The grouping flag of a property row; the grouping logics start on their defaults.
/// </summary>
public class GroupingSettingHandler
{
    private readonly IGroupingSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;

    public GroupingSettingHandler(IGroupingSettingRepository repository, ISnapshotQueries snapshotQueries)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
    }

    public Task ReadAndSave(ReadingNote note, CustomizeTableRecord record)
    {
        // Throws KeyNotFoundException when the row's element type has not been noted in the
        // reading note.
        var property = note.ElementTypes[record.ElementType].FindProperty(record.Property);
        _repository.Add(GroupingSetting.CreateNewOnImport(note.DraftForValidationSetting, record.ElementType, property,
            CustomizeTableRecord.IsYes(record.Grouping),
            new DefaultLogicSettingData(), new DefaultLogicSettingData(), new DefaultLogicSettingData(), new DefaultLogicSettingData()));
        return Task.CompletedTask;
    }

    public async Task Write(WritingNote note)
    {
        foreach (var setting in await _snapshotQueries.SearchGroupingSettingSnapshot(note.ValidationSettingDraft.Id, note.ValidationSettingRevision, null))
        {
            // Rows not noted for the setting's type and property are left untouched.
            if (note.FindProperty(setting.TypeKey, setting.PropertyKey) is CustomizeTableRecord record)
            {
                record.Grouping = CustomizeTableRecord.ToYes(setting.IsEnabled);
            }
        }
    }
}
