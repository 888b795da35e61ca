/*
 * Element comparison results go in through a bulk insert that skips change tracking, and come out
 * one at a time, looked up by their element pair id, also untracked.
 */
using LorreVex.Report.Domain.Compare.ElementResultAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ElementResultRepository(ReportContext context)
    : IElementResultRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Writes the rows at once on the context's connection, without tracking them.
    /// </summary>
    public void BulkInsert(IEnumerable<ElementResult> elementResults)
    {
        _context.BulkInsert(elementResults);
    }

    public ElementResult? GetByElementPair(Guid elementPairId)
    {
        // Gives null when no result has this pair id.
        return _context.ElementResults.AsNoTracking().FirstOrDefault(x => x.ElementPairId == elementPairId);
    }
}
