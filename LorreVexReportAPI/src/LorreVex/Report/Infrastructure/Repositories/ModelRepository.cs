/*
 * Stages new models and loads one by id through the injected ReportContext.
 */
using LorreVex.Report.Domain.ComparableModel.ModelAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ModelRepository(ReportContext context)
    : IModelRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    public Model Add(Model model)
    {
        // Nothing is written until the context is saved. The entity returned is the instance the
        // context now tracks.
        return _context.Models.Add(model).Entity;
    }

    public ValueTask<Model?> GetAsync(Guid id)
    {
        return _context.Models.FindAsync(id);
    }
}
