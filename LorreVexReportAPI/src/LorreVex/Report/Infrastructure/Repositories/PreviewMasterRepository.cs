using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class PreviewMasterRepository(ReportContext context)
    : IPreviewMasterRepository
{
    /// <summary>
    /// The unit of work is this same context, so saving it commits what Add has staged here.
    /// </summary>
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public PreviewMaster Add(PreviewMaster previewMaster)
    {
        return _context.PreviewMasters.Add(previewMaster).Entity;
    }

    public ValueTask<PreviewMaster?> GetAsync(Guid id)
    {
        return _context.PreviewMasters.FindAsync(id);
    }
}
