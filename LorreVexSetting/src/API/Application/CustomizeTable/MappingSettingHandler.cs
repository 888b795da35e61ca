/*
 * Turns a property row's mapping columns into a new mapping setting on the validation draft. On
 * export it writes the enabled flag, weight, mandatory flag and logic of each snapshot back onto
 * its noted property row. Weights are parsed and printed with the invariant culture, so the text
 * does not depend on the server's culture.
 */
using System.Globalization;
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.MappingSettingAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The mapping columns of a property row: enabled flag, weight (empty is the default weight),
/// mandatory flag and Score logic.
/// </summary>
public class MappingSettingHandler
{
    private readonly IMappingSettingRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;
    private readonly LogicHandler _logicHandler;

    public MappingSettingHandler(IMappingSettingRepository repository, ISnapshotQueries snapshotQueries, LogicHandler logicHandler)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
        _logicHandler = logicHandler ?? throw new ArgumentNullException(nameof(logicHandler));
    }

    public Task ReadAndSave(ReadingNote note, CustomizeTableRecord record)
    {
        // Throws KeyNotFoundException when the row's element type has not been noted in the
        // reading note.
        var property = note.ElementTypes[record.ElementType].FindProperty(record.Property);
        // A blank cell gives MappingWeight.Default. "1.5" becomes 1.5, and text that decimal.Parse
        // rejects throws FormatException.
        var weight = string.IsNullOrWhiteSpace(record.MappingWeight)
            ? MappingWeight.Default
            : new MappingWeight(decimal.Parse(record.MappingWeight, CultureInfo.InvariantCulture));
        // The factory takes the mandatory flag before the enabled flag, the reverse of the
        // record's column order.
        _repository.Add(MappingSetting.CreateNewOnImport(note.DraftForValidationSetting, record.ElementType, property, weight,
            CustomizeTableRecord.IsYes(record.MappingMandatory), CustomizeTableRecord.IsYes(record.Mapping), _logicHandler.Read(record.MappingLogic)));
        return Task.CompletedTask;
    }

    public async Task Write(WritingNote note)
    {
        foreach (var setting in await _snapshotQueries.SearchMappingSettingSnapshot(note.ValidationSettingDraft.Id, note.ValidationSettingRevision, null))
        {
            if (note.FindProperty(setting.TypeKey, setting.PropertyKey) is CustomizeTableRecord record)
            {
                record.Mapping = CustomizeTableRecord.ToYes(setting.IsEnabled);
                // The weight is written in the invariant format that the import parses.
                record.MappingWeight = setting.Weight.ToString(CultureInfo.InvariantCulture);
                record.MappingMandatory = CustomizeTableRecord.ToYes(setting.Mandatory);
                record.MappingLogic = await _logicHandler.Write(setting.Logic);
            }
        }
    }
}
