/*
 * Creates or updates the comparing setting for one property of an element type in a draft, inside
 * the application service's Edit wrapper. Handle resolves the element type and property, builds
 * the logic data and parses the execution type before looking for an existing setting, so an
 * unknown element type fails before anything is created or changed. A found setting is updated
 * with the draft, execution type and logic data. Otherwise one is created through the
 * configuration domain service and added, and the setting is returned either way.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// 比較設定保存コマンド。
/// </summary>
public class SaveComparingSettingCommand
{
    /// <summary>
    /// ドラフトID。
    /// </summary>
    public Guid DraftId { get; set; }

    /// <summary>
    /// 要素種別キー。
    /// </summary>
    public string TypeKey { get; set; }

    /// <summary>
    /// プロパティキー。
    /// </summary>
    public string PropertyKey { get; set; }

    /// <summary>
    /// 実行タイプ。
    /// </summary>
    public string ExecutionType { get; set; }

    /// <summary>
    /// ロジック。
    /// </summary>
    public Guid? LogicId { get; set; }

    /// <summary>
    /// パラメーター値リスト。
    /// </summary>
    public List<ParameterValue> LogicParameters { get; set; }
}

/// <summary>
/// 比較設定保存コマンドハンドラ。
/// </summary>
 public class SaveComparingSettingCommandHandler : ICommandHandler<SaveComparingSettingCommand, ComparingSetting>
{
    private readonly IComparingSettingRepository _comparingSettingRepository;
    private readonly ILogicRepository _logicRepository;
    private readonly IElementTypeRepository _elementTypeRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<SaveComparingSettingCommandHandler> _logger;

    /// <summary>
    /// 比較設定保存コマンドハンドラのコンストラクタ。
    /// </summary>
    /// <param name="comparingSettingRepository">比較設定リポジトリのインスタンス。</param>
    /// <param name="logicRepository">ロジックリポジトリのインスタンス。</param>
    /// <param name="elementTypeRepository">要素種別リポジトリのインスタンス。</param>
    /// <param name="settingService">設定APIアプリケーションサービスのインスタンス。</param>
    /// <param name="logger">ロガー。</param>
    public SaveComparingSettingCommandHandler(IComparingSettingRepository comparingSettingRepository, ILogicRepository logicRepository, IElementTypeRepository elementTypeRepository, ValidationSettingApplicationService settingService, ConfigurationDomainService configurationDomainService, ILogger<SaveComparingSettingCommandHandler> logger)
    {
        _comparingSettingRepository = comparingSettingRepository ?? throw new ArgumentNullException(nameof(comparingSettingRepository));
        _logicRepository = logicRepository ?? throw new ArgumentNullException(nameof(logicRepository));
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
        _applicationService = settingService ?? throw new ArgumentNullException(nameof(settingService));
        _domainService = configurationDomainService ?? throw new ArgumentNullException(nameof(configurationDomainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// 比較設定保存コマンドを処理する。
    /// </summary>
    /// <param name="request">処理するコマンド。</param>
    /// <param name="cancellationToken">操作をキャンセルするための通知を伝達するキャンセレーショントークン。</param>
    /// <returns>結果。</returns>
    public async Task<ComparingSetting> Handle(SaveComparingSettingCommand request, CancellationToken cancellationToken)
    {
        // Everything runs in the lambda passed to Edit, which supplies the draft whose id is used
        // for the lookup.
        return await _applicationService.Edit(
            request.DraftId,
            async draft =>
            {
                // 要素情報の取得
                var elementType = await _elementTypeRepository.GetByKeyAsync(request.TypeKey)
                    ?? throw new SettingDomainException("Unknown element type");
                // The resolved property is used only when creating; updating an existing setting
                // does not take it.
                var property = elementType.FindProperty(request.PropertyKey);
                var logicData = await GetLogicSettingData(request);
                // The request carries the execution type's display name, matched with
                // FromDisplayName, while the redo handler reads stored values with FromValue.
                var executionType = ExecutionType.FromDisplayName<ExecutionType>(request.ExecutionType);

                // 比較設定取得
                if ((await _comparingSettingRepository.Find(draft.Id, request.TypeKey, request.PropertyKey)) is not ComparingSetting setting)
                {
                    // 比較設定を作成
                    setting = await ComparingSetting.CreateNew(draft, request.TypeKey, property, executionType, logicData, _domainService);
                    // A new setting starts from the resolved property, the parsed execution type
                    // and the logic data, with the domain service passed to CreateNew.
                    _comparingSettingRepository.Add(setting);
                }
                else
                {
                    // 比較設定更新
                    setting.Update(draft, executionType, logicData);
                    // The type key and property key are not passed to Update; they only select
                    // which setting is changed.
                    _comparingSettingRepository.Update(setting);
                }

                return setting;
            },
            cancellationToken
        );
    }

    /// <summary>
    /// A LogicId that is null or Guid.Empty both become default through GetValueOrDefault, giving
    /// DefaultLogicSettingData and ignoring any parameters sent. Otherwise the logic is fetched and
    /// each parameter is paired by name with its value.
    /// </summary>
    private async Task<ILogicSettingData> GetLogicSettingData(SaveComparingSettingCommand command)
    {
        if (command.LogicId.GetValueOrDefault() != default)
        {
            var logic = await _logicRepository.GetAsync(command.LogicId.Value);
            // A null parameter list becomes an empty collection, so a logic sent without
            // parameters still builds its setting data.
            var logicParameterValueData = command.LogicParameters?.Select(x => new ParameterValueData(x.ParameterName, x.Value)) ?? [];
            return new LogicSettingData(logic, logicParameterValueData);
        }
        else
        {
            return new DefaultLogicSettingData();
        }
    }
}
