/*
 * Sets whether an element type is compared within a draft. The handler first checks that DraftId
 * and TypeKey are present, then runs inside the application service's Edit call, which supplies
 * the draft. There it confirms the element type exists and maps IsCompared to an ExecutionType. It
 * then finds the element-type setting by draft id and type key, creating it when absent or
 * updating it otherwise, and returns the setting.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.ElementTypeSettingAggregate;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

public class SaveValidationTypeSettingCommand
{
    public Guid DraftId { get; set; }
    public string TypeKey { get; set; }
    public bool IsCompared { get; set; }
}

public class SaveValidationTypeSettingCommandHandler : ICommandHandler<SaveValidationTypeSettingCommand, ElementTypeSetting>
{
    private readonly IElementTypeSettingRepository _elementTypeSettingRepository;
    private readonly IElementTypeRepository _elementTypeRepository;
    private readonly ValidationSettingApplicationService _applicationService;
    private readonly ConfigurationDomainService _domainService;
    private readonly ILogger<SaveValidationTypeSettingCommandHandler> _logger;

    public SaveValidationTypeSettingCommandHandler(IElementTypeSettingRepository elementTypeSettingRepository, 
        IElementTypeRepository elementTypeRepository, ValidationSettingApplicationService applicationService, 
        ConfigurationDomainService domainService, ILogger<SaveValidationTypeSettingCommandHandler> logger)
    {
        _elementTypeSettingRepository = elementTypeSettingRepository ?? throw new ArgumentNullException(nameof(elementTypeSettingRepository));
        _elementTypeRepository = elementTypeRepository ?? throw new ArgumentNullException(nameof(elementTypeRepository));
        _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
        _domainService = domainService ?? throw new ArgumentNullException(nameof(domainService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ElementTypeSetting> Handle(SaveValidationTypeSettingCommand request, CancellationToken cancellationToken)
    {
        // Both checks run before Edit is called, so a request with Guid.Empty, or with a null or
        // empty TypeKey, fails without loading the draft.
        if (request.DraftId == Guid.Empty)
        {
            throw new SettingDomainException("DraftId is required");
        }

        if (string.IsNullOrEmpty(request.TypeKey))
        {
            throw new SettingDomainException("TypeKey is required");
        }
        
        return await _applicationService.Edit<ElementTypeSetting>(request.DraftId, async draft =>
        {
            // The loaded type serves only as an existence check, and nothing else is read from it.
            var type = await _elementTypeRepository.GetByKeyAsync(request.TypeKey);

            if (type == default)
            {
                throw new SettingDomainException("Unknown element type");
            }

            // true gives ExecutionType.Compare and false gives ExecutionType.NotCompare, so there
            // is no third state.
            var executionType = request.IsCompared ? ExecutionType.Compare : ExecutionType.NotCompare;
            var elementTypeSetting = await _elementTypeSettingRepository.Find(draft.Id, request.TypeKey);
            
            if (elementTypeSetting == default)
            {
                // A missing setting is created with the chosen execution type and then added, with
                // the domain service handed to CreateNew.
                elementTypeSetting = await ElementTypeSetting.CreateNew(draft, request.TypeKey, executionType, _domainService);
                _elementTypeSettingRepository.Add(elementTypeSetting);
            }
            else
            {
                // An existing setting only has its execution type changed for this draft.
                elementTypeSetting.Update(draft, executionType);
                _elementTypeSettingRepository.Update(elementTypeSetting);
            }
            
            return elementTypeSetting;
        },cancellationToken);
    }
}
