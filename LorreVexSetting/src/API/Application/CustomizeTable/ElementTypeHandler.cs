using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Share.Domain;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// Registers element types from the rows of a customize table, and writes the rows of the
/// registered types (name, value type, category, resource id, supported) into an export.
/// </summary>
public class ElementTypeHandler
{
    private readonly IElementTypeRepository _elementTypeRepository;

    public ElementTypeHandler(IElementTypeRepository elementTypeRepository)
    {
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
    }

    /// <summary>
    /// The first row of an unregistered type registers it; later rows of a type registered by this
    /// run add its properties. Types registered before stay as they are.
    /// </summary>
    public Task Read(Dictionary<string, ElementType> typeDictionary, HashSet<string> createdNew, CustomizeTableRecord record)
    {
        if (!typeDictionary.TryGetValue(record.ElementType, out var elementType))
        {
            elementType = _elementTypeRepository.Add(
                new ElementType(record.ElementType, record.Name, record.ResourceId, CustomizeTableRecord.IsYes(record.Supported)));
            typeDictionary[record.ElementType] = elementType;
            createdNew.Add(record.ElementType);
        }
        else if (createdNew.Contains(record.ElementType) && !elementType.HasProperty(record.Property))
        {
            elementType.AddProperty(record.Property, record.Name, Enumeration.FromDisplayName<ValueType>(record.ValueType),
                record.Category, record.ResourceId, CustomizeTableRecord.IsYes(record.Supported));
        }

        return Task.CompletedTask;
    }

    public void Write(WritingNote note, ElementType elementType)
    {
        var entry = note.Note(new CustomizeTableRecord
        {
            ElementType = elementType.Key.Value,
            Name = elementType.Name,
            ResourceId = elementType.ResourceId,
            Supported = CustomizeTableRecord.ToYes(elementType.IsSupported),
        });

        foreach (var property in elementType.Properties.OrderBy(x => x.Index))
        {
            entry.Note(new CustomizeTableRecord
            {
                ElementType = elementType.Key.Value,
                Property = property.Key,
                Name = property.Name,
                ValueType = property.ValueType.Name,
                Category = property.Category,
                ResourceId = property.ResourceId,
                Supported = CustomizeTableRecord.ToYes(property.IsSupported),
            });
        }
    }
}
