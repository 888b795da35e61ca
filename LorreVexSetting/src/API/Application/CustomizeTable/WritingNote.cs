using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ExtractionSettingMasterAggregate;
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// The table an export is writing: a row for each element type and each of its properties, by
/// index, which the handlers fill in, and the drafts and revisions the settings are read from.
/// </summary>
public class WritingNote
{
    private readonly Dictionary<ModelSide, (ExtractionSettingMaster Master, Draft Draft, int? Revision)> _extractionSettings = new();

    public Dictionary<string, ElementTypeEntry> ElementType { get; } = new Dictionary<string, ElementTypeEntry>();

    public ValidationSettingMaster ValidationSettingMaster { get; private set; }
    public Draft ValidationSettingDraft { get; private set; }

    /// <summary>
    /// Null reads the draft's newest state.
    /// </summary>
    public int? ValidationSettingRevision { get; private set; }

    public void Note(ValidationSettingMaster master, Draft draft, int? revision)
    {
        ValidationSettingMaster = master;
        ValidationSettingDraft = draft;
        ValidationSettingRevision = revision;
    }

    public void Note(ModelSide side, ExtractionSettingMaster master, Draft draft, int? revision)
    {
        _extractionSettings[side] = (master, draft, revision);
    }

    public (ExtractionSettingMaster Master, Draft Draft, int? Revision) ExtractionSetting(ModelSide side) => _extractionSettings[side];

    /// <summary>
    /// The row of an element type, added after the rows noted before it.
    /// </summary>
    public ElementTypeEntry Note(CustomizeTableRecord record)
    {
        var entry = new ElementTypeEntry(ElementType.Count, record);
        ElementType[record.ElementType] = entry;
        return entry;
    }

    /// <summary>
    /// The row of a property noted for the element type and property of the setting, or null.
    /// </summary>
    public CustomizeTableRecord? FindProperty(string typeKey, string propertyKey)
    {
        return ElementType.TryGetValue(typeKey, out var entry) && entry.Property.TryGetValue(propertyKey, out var property)
            ? property.Record
            : null;
    }

    /// <summary>
    /// The Internal rows the import reads back: the version and the template name made of the two
    /// model identifiers.
    /// </summary>
    public IEnumerable<CustomizeTableRecord> GetMetadata()
    {
        yield return new CustomizeTableRecord { ElementType = "Internal", Property = "version", ResourceId = ValidationSettingMaster.AsfalisVersion };
        yield return new CustomizeTableRecord { ElementType = "Internal", Property = "template_name", ResourceId = $"{ValidationSettingMaster.CadId}_{ValidationSettingMaster.BoilerPartId}" };
    }

    public class ElementTypeEntry(int index, CustomizeTableRecord record)
    {
        public int Index { get; } = index;
        public CustomizeTableRecord Record { get; } = record;
        public Dictionary<string, PropertyEntry> Property { get; } = new Dictionary<string, PropertyEntry>();

        public void Note(CustomizeTableRecord record)
        {
            Property[record.Property] = new PropertyEntry(Property.Count, record);
        }
    }

    public class PropertyEntry(int index, CustomizeTableRecord record)
    {
        public int Index { get; } = index;
        public CustomizeTableRecord Record { get; } = record;
    }
}
