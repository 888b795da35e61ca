/*
 * Tracks ValidationConfiguration entities in the EF Core SettingContext. Add and Update only
 * change tracking state, and nothing reaches the database until the caller saves through
 * UnitOfWork, which is the same context.
 */
using LorreVex.Setting.Domain.ValidationConfigurationAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 検証設定リポジトリ
public class ValidationConfigurationRepository(SettingContext context)
    : IValidationConfigurationRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ValidationConfiguration Add(ValidationConfiguration configration)
    {
        return _context.ValidationConfigurations.Add(configration).Entity;
    }

    public ValueTask<ValidationConfiguration?> GetAsync(Guid id)
    {
        // FindAsync returns an instance the context already tracks without querying, and null when
        // no row has this id.
        return _context.ValidationConfigurations.FindAsync(id);
    }

    public void Update(ValidationConfiguration configuration)
    {
        _context.Entry(configuration).State = EntityState.Modified;
    }
}
