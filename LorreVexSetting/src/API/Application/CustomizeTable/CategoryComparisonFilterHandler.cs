using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// A filter for each element type and property category the table's rows name, enabled by the
/// category filter flag; an export writes the flag on every row of the category.
/// </summary>
public class CategoryComparisonFilterHandler
{
    private readonly ICategoryComparisonFilterRepository _repository;
    private readonly ISnapshotQueries _snapshotQueries;

    public CategoryComparisonFilterHandler(ICategoryComparisonFilterRepository repository, ISnapshotQueries snapshotQueries)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
    }

    public void ReadAndSave(ReadingNote note)
    {
        foreach (var ((typeKey, category), isEnabled) in note.CategoryFilters)
        {
            _repository.Add(CategoryComparisonFilter.CreateNewOnImport(note.DraftForValidationSetting, typeKey, category, isEnabled));
        }
    }

    public async Task Write(WritingNote note)
    {
        foreach (var filter in await _snapshotQueries.SearchCategoryComparisonFilterSnapshot(note.ValidationSettingDraft.Id, note.ValidationSettingRevision))
        {
            if (!note.ElementType.TryGetValue(filter.TypeKey, out var entry))
            {
                continue;
            }

            foreach (var property in entry.Property.Values.Where(x => x.Record.Category == filter.Category))
            {
                property.Record.CategoryFilter = CustomizeTableRecord.ToYes(filter.IsEnabled);
            }
        }
    }
}
