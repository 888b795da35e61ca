/*
 * Creates or updates the grouping setting for one element-type property inside a draft. Handle
 * passes its work to the application service's Edit call, which hands the draft for DraftId to the
 * lambda. The lambda resolves the element type and property, then looks up an existing setting by
 * draft id, type key and property key. It either builds a new setting or switches the existing
 * one's enabled state, tells the repository to Add or Update it, and returns it as the command
 * result.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Setting.Domain.GroupingSettingAggregate;
using LorreVex.Setting.Domain.SimpleGroupingLogicAggregate;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

public class SaveGroupingSettingCommandHandler : ICommandHandler<SaveGroupingSettingCommand, GroupingSetting>
{
    private readonly IGroupingSettingRepository _groupingSettingRepository;
    private readonly ISimpleGroupingLogicRepository _simpleLogicRepository;
    private readonly IElementTypeRepository _elementTypeRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<SaveGroupingSettingCommandHandler> _logger;

    /// <summary>
    /// All six dependencies are required, and a null one throws ArgumentNullException at
    /// construction.
    /// </summary>
    public SaveGroupingSettingCommandHandler(IGroupingSettingRepository groupingSettingRepository, ISimpleGroupingLogicRepository simpleLogicRepository, IElementTypeRepository elementTypeRepository, ValidationSettingApplicationService settingService, ConfigurationDomainService domainService, ILogger<SaveGroupingSettingCommandHandler> logger)
    {
        _groupingSettingRepository = groupingSettingRepository ?? throw new ArgumentNullException(nameof(groupingSettingRepository));
        _simpleLogicRepository = simpleLogicRepository ?? throw new ArgumentNullException(nameof(simpleLogicRepository));
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
        _applicationService = settingService ?? throw new ArgumentNullException(nameof(settingService));
        _domainService = domainService ?? throw new ArgumentNullException(nameof(domainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<GroupingSetting> Handle(SaveGroupingSettingCommand request, CancellationToken cancellationToken)
    {
        return await _applicationService.Edit<GroupingSetting>(request.DraftId, async draft => 
        {
            // An unknown TypeKey stops the edit with a SettingDomainException before any grouping
            // setting is read or written.
            var type = await _elementTypeRepository.GetByKeyAsync(request.TypeKey)
                ?? throw new SettingDomainException("Unknown element type");
            // The property is resolved before the lookup so a new setting can be built from it.
            var property = type.FindProperty(request.PropertyKey);
            var groupingSetting = await _groupingSettingRepository.Find(draft.Id, request.TypeKey, request.PropertyKey);

            if (groupingSetting == null)
            {
                // A new setting starts with four fresh DefaultLogicSettingData values and the
                // requested enabled flag, and the draft and domain service are passed through to
                // CreateNew.
                groupingSetting = await GroupingSetting.CreateNew(draft, request.TypeKey, property, request.IsEnabled,
                    new DefaultLogicSettingData(), new DefaultLogicSettingData(), new DefaultLogicSettingData(),
                    new DefaultLogicSettingData(), _domainService);
                
                _groupingSettingRepository.Add(groupingSetting);
            }
            else
            {
                // For an existing setting only the enabled state changes. Its logic data is left
                // as it is, and the resolved property is not used on this path.
                if (request.IsEnabled)
                {
                    groupingSetting.Enable(draft);
                }
                else
                {
                    groupingSetting.Disable(draft);
                }
                
                _groupingSettingRepository.Update(groupingSetting);
            }
            
            return groupingSetting;
        },cancellationToken);
    }
}
