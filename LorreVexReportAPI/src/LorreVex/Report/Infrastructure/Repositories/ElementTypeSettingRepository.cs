/*
 * Bulk-writes the element type settings of a configurator file and reads back all settings of one
 * file through the injected ReportContext.
 */
using LorreVex.Report.Domain.ElementTypeSettingAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ElementTypeSettingRepository(ReportContext context)
    : IElementTypeSettingRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ElementTypeSetting> elementTypeSettings)
    {
        _context.BulkInsert(elementTypeSettings);
    }

    public IEnumerable<ElementTypeSetting> GetAllInConfiguratorFile(Guid configuratorFileId)
    {
        // The rows are untracked, and ToList materializes them so the query does not run again on
        // each enumeration. The list is empty when the file has none.
        return _context.ElementTypeSettings.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).ToList();
    }
}
