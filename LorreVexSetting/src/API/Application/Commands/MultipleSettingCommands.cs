/*
 * Defines four command types with one shape, and two handlers that enable or disable mapping or
 * comparing settings for each listed property of a type. In each handler both Handle methods
 * funnel into one Change method, which takes the enable or disable step as a delegate. Change
 * hands ValidationSettingApplicationService.Edit the draft id and a callback. The callback
 * receives the draft, finds each setting by draft id, type key and property key, applies the step,
 * marks the setting for update and collects it for the result.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain.ComparingSettingAggregate;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.Exceptions;
using LorreVex.Setting.Domain.MappingSettingAggregate;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// Names several properties of one element type in a draft.
/// </summary>
public class MultipleSettingCommand
{
    public Guid DraftId { get; set; }
    public string TypeKey { get; set; }
    /// <summary>
    /// Starts as an empty list, so a command that sets no keys loops over nothing and its handler
    /// returns an empty collection.
    /// </summary>
    public List<string> PropertyKeys { get; set; } = new List<string>();
}

/// <summary>
/// The four subclasses add no members; their distinct types alone decide which Handle overload
/// receives a request.
/// </summary>
public class EnableMultipleMappingSettingCommand : MultipleSettingCommand
{
}

public class DisableMultipleMappingSettingCommand : MultipleSettingCommand
{
}

public class EnableMultipleComparingSettingCommand : MultipleSettingCommand
{
}

public class DisableMultipleComparingSettingCommand : MultipleSettingCommand
{
}

/// <summary>
/// Enables or disables the mapping settings of several properties in one edit; a property without
/// a mapping setting fails the whole edit.
/// </summary>
public class MultipleMappingSettingCommandHandler
    : ICommandHandler<EnableMultipleMappingSettingCommand, IEnumerable<MappingSetting>>,
      ICommandHandler<DisableMultipleMappingSettingCommand, IEnumerable<MappingSetting>>
{
    private readonly IMappingSettingRepository _repository;
    private readonly ValidationSettingApplicationService _applicationService;

    public MultipleMappingSettingCommandHandler(IMappingSettingRepository repository, ValidationSettingApplicationService applicationService)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
    }

    public Task<IEnumerable<MappingSetting>> Handle(EnableMultipleMappingSettingCommand request, CancellationToken cancellationToken)
        => Change(request, (setting, draft) => setting.Enable(draft), cancellationToken);

    public Task<IEnumerable<MappingSetting>> Handle(DisableMultipleMappingSettingCommand request, CancellationToken cancellationToken)
        => Change(request, (setting, draft) => setting.Disable(draft), cancellationToken);

    /// <summary>
    /// The delegate gets the draft as well as the setting because Enable and Disable on a setting
    /// are called with the draft.
    /// </summary>
    private Task<IEnumerable<MappingSetting>> Change(MultipleSettingCommand request, Action<MappingSetting, Draft> change, CancellationToken cancellationToken)
    {
        return _applicationService.Edit<IEnumerable<MappingSetting>>(request.DraftId, async draft =>
        {
            var settings = new List<MappingSetting>();
            foreach (var propertyKey in request.PropertyKeys)
            {
                // Keys are handled one by one in list order, so when an unknown key throws, the
                // settings before it have already been changed and marked for update; what becomes
                // of them is up to Edit.
                var setting = await _repository.Find(draft.Id, request.TypeKey, propertyKey)
                    ?? throw new SettingDomainException($"Unknown mapping setting ({request.TypeKey}.{propertyKey})");
                change(setting, draft);
                _repository.Update(setting);
                // A key listed twice is looked up, changed and added to the result twice.
                settings.Add(setting);
            }

            return settings;
        }, cancellationToken);
    }
}

/// <summary>
/// Enables (Compare) or disables (NotCompare) the comparing settings of several properties in one
/// edit; a property without a comparing setting fails the whole edit.
/// </summary>
public class MultipleComparingSettingCommandHandler
    : ICommandHandler<EnableMultipleComparingSettingCommand, IEnumerable<ComparingSetting>>,
      ICommandHandler<DisableMultipleComparingSettingCommand, IEnumerable<ComparingSetting>>
{
    private readonly IComparingSettingRepository _repository;
    private readonly ValidationSettingApplicationService _applicationService;

    public MultipleComparingSettingCommandHandler(IComparingSettingRepository repository, ValidationSettingApplicationService applicationService)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
    }

    public Task<IEnumerable<ComparingSetting>> Handle(EnableMultipleComparingSettingCommand request, CancellationToken cancellationToken)
        => Change(request, (setting, draft) => setting.Enable(draft), cancellationToken);

    public Task<IEnumerable<ComparingSetting>> Handle(DisableMultipleComparingSettingCommand request, CancellationToken cancellationToken)
        => Change(request, (setting, draft) => setting.Disable(draft), cancellationToken);

    /// <summary>
    /// Same steps as the mapping handler's Change, against the comparing repository, so the
    /// ordering and duplicate-key behaviour there apply here too.
    /// </summary>
    private Task<IEnumerable<ComparingSetting>> Change(MultipleSettingCommand request, Action<ComparingSetting, Draft> change, CancellationToken cancellationToken)
    {
        return _applicationService.Edit<IEnumerable<ComparingSetting>>(request.DraftId, async draft =>
        {
            var settings = new List<ComparingSetting>();
            foreach (var propertyKey in request.PropertyKeys)
            {
                var setting = await _repository.Find(draft.Id, request.TypeKey, propertyKey)
                    ?? throw new SettingDomainException($"Unknown comparing setting ({request.TypeKey}.{propertyKey})");
                change(setting, draft);
                _repository.Update(setting);
                settings.Add(setting);
            }

            return settings;
        }, cancellationToken);
    }
}
