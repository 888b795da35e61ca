/*
 * Stores customize utilities as entity rows and finds the one for a draft; additions reach the
 * database when the context saves.
 */
using LorreVex.Setting.Domain.CustomizeUtilityAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// カスタマイズ用ユーティリティリポジトリ
public class CustomizeUtilityRepository(SettingContext context)
    : ICustomizeUtilityRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public CustomizeUtility Add(CustomizeUtility customizeUtility)
    {
        return _context.CustomizeUtilities.Add(customizeUtility).Entity;
    }

    public Task<CustomizeUtility?> FindByDraftId(Guid draftId)
    {
        // Gives the first match for the draft, or null when the draft has none.
        return _context.CustomizeUtilities.FirstOrDefaultAsync(x => x.DraftId == draftId);
    }
}
