/*
 * Adds preview masters, finds one by id, and exposes a unit of work.
 */
using LorreVex.Share.Domain;

namespace LorreVex.Report.Domain.PreviewMasterAggregate;

public interface IPreviewMasterRepository
{
    IUnitOfWork UnitOfWork { get; }

    PreviewMaster Add(PreviewMaster previewMaster);

    ValueTask<PreviewMaster?> GetAsync(Guid id);
}
