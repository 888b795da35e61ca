/*
 * Stages new configurator files and loads one by id through the injected ReportContext.
 */
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Report.Infrastructure.Repositories;

public class ConfiguratorFileRepository(ReportContext context)
    : IConfiguratorFileRepository
{
    private readonly ReportContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Only marks the file as added in the context. The row is written when the context is saved,
    /// for example by SaveEntitiesAsync.
    /// </summary>
    public ConfiguratorFile Add(ConfiguratorFile configuratorFile)
    {
        return _context.ConfiguratorFiles.Add(configuratorFile).Entity;
    }

    public ValueTask<ConfiguratorFile?> GetAsync(Guid id)
    {
        return _context.ConfiguratorFiles.FindAsync(id);
    }
}
