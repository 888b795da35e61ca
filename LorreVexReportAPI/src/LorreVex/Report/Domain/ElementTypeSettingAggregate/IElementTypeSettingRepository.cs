/*
 * Bulk-inserts element type settings and lists all settings of one configurator file.
 */
namespace LorreVex.Report.Domain.ElementTypeSettingAggregate;

public interface IElementTypeSettingRepository
{
    void BulkInsert(IEnumerable<ElementTypeSetting> elementTypeSettings);

    IEnumerable<ElementTypeSetting> GetAllInConfiguratorFile(Guid configuratorFileId);
}
