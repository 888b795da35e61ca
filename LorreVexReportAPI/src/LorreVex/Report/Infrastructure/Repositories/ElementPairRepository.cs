/*
 * Bulk-writes element pairs and reads back those belonging to one component pair through the
 * injected ReportContext.
 */
using LorreVex.Report.Domain.Mapping.ElementPairAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ElementPairRepository(ReportContext context)
    : IElementPairRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ElementPair> elementPairs)
    {
        _context.BulkInsert(elementPairs);
    }

    public IEnumerable<ElementPair> GetAllPairInComponent(Guid componentPairId)
    {
        // Pairs are matched on OwnerComponentPairId. The list is untracked and empty when the
        // component pair has none.
        return _context.ElementPairs.AsNoTracking().Where(x => x.OwnerComponentPairId == componentPairId).ToList();
    }
}
