using LorreVex.Setting.Domain.Common;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.Domain;

namespace LorreVex.Setting.API.Application.CustomizeTable;

/// <summary>
/// Reads and writes the logic cells of the customize table: an empty cell is the default logic,
/// any other text a raw snippet. A defined logic is written as its call with its parameter values.
/// </summary>
public class LogicHandler
{
    private readonly ILogicRepository _logicRepository;

    public LogicHandler(ILogicRepository logicRepository)
    {
        _logicRepository = logicRepository ?? throw new ArgumentNullException(nameof(logicRepository));
    }

    public ILogicSettingData Read(string cell)
    {
        return string.IsNullOrWhiteSpace(cell)
            ? new DefaultLogicSettingData()
            : new RawSnippetLogicSettingData(cell);
    }

    public async Task<string> Write(LogicSettingSnapshot logic)
    {
        var mode = Enumeration.FromValue<LogicSettingMode>(logic.Mode);
        if (mode == LogicSettingMode.RawSnippet)
        {
            return logic.RawSnippet;
        }

        if (mode == LogicSettingMode.DefinedLogic)
        {
            var definedLogic = await _logicRepository.GetAsync(logic.LogicId!.Value);
            return definedLogic!.Serialize(logic.Parameters.Select(x => (x.Name, x.Value)), false, true).Logic;
        }

        return string.Empty;
    }
}
