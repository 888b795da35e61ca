/*
 * Stores brep attribute results in bulk and reads back those of one component pair, all through
 * the injected ReportContext.
 */
using LorreVex.Report.Domain.Compare.BrepAttrResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class BrepAttrResultRepository(ReportContext context)
    : IBrepAttrResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<BrepAttrResult> brepAttrResults)
    {
        _context.BulkInsert(brepAttrResults);
    }

    public IEnumerable<BrepAttrResult> GetAllInComponent(Guid componentPairId)
    {
        // Each result comes with its owned first and second property rows, which ReportContext
        // maps to tables of their own. The list is untracked, so edits are not saved, and it is
        // empty when the pair has none.
        return _context.BrepAttrResults.AsNoTracking().Where(x => x.OwnerComponentPairId == componentPairId).ToList();
    }
}
