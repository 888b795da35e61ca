/*
 * Stores parameter files as entity rows and finds the one for a draft; additions reach the
 * database when the context saves.
 */
using LorreVex.Setting.Domain.ParameterFileAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// パラメタファイルリポジトリ
public class ParameterFileRepository(SettingContext context)
    : IParameterFileRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ParameterFile Add(ParameterFile parameterFile)
    {
        return _context.ParameterFiles.Add(parameterFile).Entity;
    }

    public Task<ParameterFile?> FindByDraftId(Guid draftId)
    {
        // Gives the first match for the draft, or null when the draft has none.
        return _context.ParameterFiles.FirstOrDefaultAsync(x => x.DraftId == draftId);
    }
}
