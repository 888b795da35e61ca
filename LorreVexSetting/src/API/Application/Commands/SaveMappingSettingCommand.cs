/*
 * Saves a mapping setting, meaning its weight, mandatory flag, enabled flag and logic, for one
 * element-type property within a draft. SaveMappingSettingCommand carries the request, and its
 * handler runs inside the application service's Edit call, which supplies the draft for DraftId.
 * The lambda resolves the element type and property and turns LogicId and LogicParameters into
 * logic data. It then finds the setting by draft id, type key and property key, and either creates
 * it or updates all four values at once, returning the resulting setting.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

public class SaveMappingSettingCommand
{
    public Guid DraftId { get; set; }
    public string TypeKey { get; set; }
    public string PropertyKey { get; set; }
    public decimal Weight { get; set; }
    public bool Mandatory { get; set; }
    public bool IsEnabled { get; set; }
    public Guid? LogicId { get; set; }
    /// <summary>
    /// May be null, in which case the handler uses an empty parameter collection.
    /// </summary>
    public List<ParameterValue> LogicParameters { get; set; }
}

public class SaveMappingSettingCommandHandler : ICommandHandler<SaveMappingSettingCommand, MappingSetting>
{
    private readonly IMappingSettingRepository _mappingSettingRepository;
    private readonly ILogicRepository _logicRepository;
    private readonly IElementTypeRepository _elementTypeRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<SaveMappingSettingCommandHandler> _logger;

    public SaveMappingSettingCommandHandler(IMappingSettingRepository mappingSettingRepository,
        ILogicRepository logicRepository, IElementTypeRepository elementTypeRepository,
        ValidationSettingApplicationService applicationService, ConfigurationDomainService domainService,
        ILogger<SaveMappingSettingCommandHandler> logger)
    {
        _mappingSettingRepository = mappingSettingRepository ?? throw new ArgumentNullException(nameof(mappingSettingRepository));
        _logicRepository = logicRepository ?? throw new ArgumentNullException(nameof(logicRepository));
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
        _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
        _domainService = domainService ?? throw new ArgumentNullException(nameof(domainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<MappingSetting> Handle(SaveMappingSettingCommand request, CancellationToken cancellationToken)
    {
        return await _applicationService.Edit<MappingSetting>(request.DraftId,
                    async draft =>
                    {
                        // The element type is checked first, so an unknown TypeKey throws
                        // SettingDomainException before any logic or setting lookup.
                        var type = await _elementTypeRepository.GetByKeyAsync(request.TypeKey)
                            ?? throw new SettingDomainException("Unknown element type");
                        var property = type.FindProperty(request.PropertyKey);
                        // Logic data is built before the lookup because both the create path and
                        // the update path take it.
                        var logicData = await GetLogicSettingData(request);
                        var mappingSetting = await _mappingSettingRepository.Find(draft.Id, request.TypeKey, request.PropertyKey);

                        if (mappingSetting == null)
                        {
                            mappingSetting = await MappingSetting.CreateNew(draft, request.TypeKey, property, 
                                new MappingWeight(request.Weight), request.Mandatory, request.IsEnabled, logicData,
                                _domainService);
                                
                            _mappingSettingRepository.Add(mappingSetting);
                        }
                        else
                        {
                            // On update, weight, mandatory, enabled and logic data are all
                            // replaced from the request. A request with no LogicId therefore puts
                            // the setting back on default logic data.
                            mappingSetting.Update(draft, new MappingWeight(request.Weight), request.Mandatory, request.IsEnabled, logicData);
                            _mappingSettingRepository.Update(mappingSetting);
                        }
                        
                        return mappingSetting;
                    },cancellationToken);
    }

    /// <summary>
    /// Chooses the logic for the setting. A LogicId that is null or Guid.Empty gives
    /// DefaultLogicSettingData; any other value loads the logic by id and pairs it with the
    /// request's parameter values. For example, LogicId = null makes GetValueOrDefault return
    /// Guid.Empty, which equals default, so default logic data is returned.
    /// </summary>
    private async Task<ILogicSettingData> GetLogicSettingData(SaveMappingSettingCommand command)
    {
        if (command.LogicId.GetValueOrDefault() != default)
        {
            var logic = await _logicRepository.GetAsync(command.LogicId.Value);
            // Each DTO parameter becomes a ParameterValueData built from its name and value, and a
            // null list gives an empty collection.
            var parameterValues = command.LogicParameters?.Select(x => new ParameterValueData(x.ParameterName, x.Value)) ?? [];
            return new LogicSettingData(logic, parameterValues);
        }

        return new DefaultLogicSettingData();
    }
}
