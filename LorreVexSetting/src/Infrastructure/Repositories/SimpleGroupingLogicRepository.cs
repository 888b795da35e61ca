/*
 * Keeps only the setting context for simple grouping logics; a null context fails construction
 * with ArgumentNullException.
 */
using LorreVex.Setting.Domain.SimpleGroupingLogicAggregate;

namespace LorreVex.Setting.Infrastructure.Repositories;

// 単純グルーピングロジックリポジトリ
public class SimpleGroupingLogicRepository(SettingContext context)
    : ISimpleGroupingLogicRepository
{
    private readonly SettingContext _context = context ?? throw new ArgumentNullException(nameof(context));
}
