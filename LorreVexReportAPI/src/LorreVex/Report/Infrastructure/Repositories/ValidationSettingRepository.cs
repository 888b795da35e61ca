/*
 * Bulk-writes the validation settings of a configurator file and reads back those of one file
 * sorted by Order, through the injected ReportContext.
 */
using LorreVex.Report.Domain.Information.ValidationSettingAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ValidationSettingRepository(ReportContext context)
    : IValidationSettingRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ValidationSetting> validationSettings)
    {
        _context.BulkInsert(validationSettings);
    }

    public IEnumerable<ValidationSetting> GetAllInConfiguratorFile(Guid configuratorFileId)
    {
        // Sorting ascending by Order lets callers rely on that sequence. The list is untracked and
        // empty when the file has no settings.
        return _context.ValidationSettings.AsNoTracking().Where(x => x.ConfiguratorFileId == configuratorFileId).OrderBy(x => x.Order).ToList();
    }
}
