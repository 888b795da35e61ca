using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// What an import has read so far: the drafts the settings go to, the element types met, and the
/// category filter flag of each element type and property category.
/// </summary>
public class ReadingNote
{
    public ReadingNote(Draft draftForValidationSetting, Draft draftForFirstModelExtractionSetting, Draft draftForSecondModelExtractionSetting)
    {
        DraftForValidationSetting = draftForValidationSetting;
        DraftForFirstModelExtractionSetting = draftForFirstModelExtractionSetting;
        DraftForSecondModelExtractionSetting = draftForSecondModelExtractionSetting;
    }

    public Draft DraftForValidationSetting { get; }
    public Draft DraftForFirstModelExtractionSetting { get; }
    public Draft DraftForSecondModelExtractionSetting { get; }

    public Dictionary<string, ElementType> ElementTypes { get; } = new Dictionary<string, ElementType>();

    /// <summary>
    /// The first flag read for a category of an element type wins.
    /// </summary>
    public Dictionary<(string TypeKey, string Category), bool> CategoryFilters { get; } = new Dictionary<(string TypeKey, string Category), bool>();

    public Draft DraftForExtractionSetting(ModelSide side)
        => side == ModelSide.First ? DraftForFirstModelExtractionSetting : DraftForSecondModelExtractionSetting;

    public void Note(ElementType elementType)
    {
        ElementTypes[elementType.Key.Value] = elementType;
    }
}
