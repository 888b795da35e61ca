/*
 * Wraps SettingContext for ValidationSettingMaster entities, in the same way as the configuration
 * repository. Its changes stay pending in the context until they are saved through UnitOfWork.
 */
using LorreVex.Setting.Domain.ValidationSettingMasterAggregate;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 検証設定リポジトリ
public class ValidationSettingMasterRepository(SettingContext context)
    : IValidationSettingMasterRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
    public IUnitOfWork UnitOfWork => _context;

    public ValidationSettingMaster Add(ValidationSettingMaster master)
    {
        return _context.ValidationSettingMasters.Add(master).Entity;
    }

    public ValueTask<ValidationSettingMaster?> GetAsync(Guid id)
    {
        return _context.ValidationSettingMasters.FindAsync(id);
    }

    public void Update(ValidationSettingMaster master)
    {
        // Setting Modified attaches an untracked entity and marks all of its properties, so the
        // next save updates every column.
        _context.Entry(master).State = EntityState.Modified;
    }
}
