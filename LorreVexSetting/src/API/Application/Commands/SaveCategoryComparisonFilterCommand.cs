/*
 * Creates or updates the enabled flag of one category comparison filter in a draft, inside the
 * application service's Edit wrapper. The filter is looked up by draft, type key and category.
 * When none exists, a new one is built through the configuration domain service and added;
 * otherwise the existing one is updated with the draft and the new flag. The setting is returned
 * in both cases.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain.CategoryComparisonFilterAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Share.API.Application.Commands;
using System;
using System.Threading.Tasks;

namespace LorreVex.Setting.API.Application.Commands;


public class SaveCategoryComparisonFilterCommand
{
    public Guid DraftId { get; set; }

    /// <summary>
    /// TypeKey and Category, together with DraftId, form the lookup key, so a repeated request with
    /// the same three values updates the filter rather than creating another.
    /// </summary>
    public string TypeKey { get; set; }

    public string Category { get; set; }

    public bool IsEnabled { get; set; }
}

public class SaveCategoryComparisonFilterCommandHandler : ICommandHandler<SaveCategoryComparisonFilterCommand, CategoryComparisonFilter>
{
    private readonly ICategoryComparisonFilterRepository _categoryComparisonFilterRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<SaveCategoryComparisonFilterCommandHandler> _logger;

    public SaveCategoryComparisonFilterCommandHandler(ICategoryComparisonFilterRepository categoryComparisonFilterRepository, ValidationSettingApplicationService settingService, ConfigurationDomainService configurationDomainService, ILogger<SaveCategoryComparisonFilterCommandHandler> logger)
    {
        _categoryComparisonFilterRepository = categoryComparisonFilterRepository ?? throw new ArgumentNullException(nameof(categoryComparisonFilterRepository));
        _applicationService = settingService ?? throw new ArgumentNullException(nameof(settingService));
        _domainService = configurationDomainService ?? throw new ArgumentNullException(nameof(configurationDomainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Unlike the redo handler, this lambda makes no SaveEntitiesAsync call itself; it only hands
    /// the setting to the repository's Add or Update.
    /// </summary>
    public async Task<CategoryComparisonFilter> Handle(SaveCategoryComparisonFilterCommand request, CancellationToken cancellationToken)
    {
        return await _applicationService.Edit(
            request.DraftId,
            async draft =>
            {
                // 比較カテゴリフィルター取得
                if (await _categoryComparisonFilterRepository.Find(draft.Id, request.TypeKey, request.Category) is not CategoryComparisonFilter setting)
                {
                    // 比較カテゴリフィルターを作成
                    setting = await CategoryComparisonFilter.CreateNew(draft, request.TypeKey, request.Category, request.IsEnabled, _domainService);
                    _categoryComparisonFilterRepository.Add(setting);
                }
                else
                {
                    // 比較カテゴリフィルター更新
                    setting.Update(draft, request.IsEnabled);
                    // Only IsEnabled can change on an existing filter; the type key and category
                    // just select it.
                    _categoryComparisonFilterRepository.Update(setting);
                }

                return setting;
            },
            cancellationToken
        );
    }
}
