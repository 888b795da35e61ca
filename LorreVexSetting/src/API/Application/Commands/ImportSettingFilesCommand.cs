/*
 * Runs the same imports as the zip path of the uploaded-file import, but from two streams the
 * caller supplies. The customize table import comes first because it creates the configuration
 * that the customize utility and parameter file imports then receive.
 */
using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.API.Application.CustomizeUtility;
using LorreVex.Setting.API.Application.ParameterFile;
using LorreVex.Setting.API.DTO;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// Imports a configuration from a customize table and a parameter file; its customize utility is
/// empty.
/// </summary>
public class ImportSettingFilesCommand
{
    public ImportSettingFilesCommand(Stream customizeTable, Stream parameterFile, string name, string comment)
    {
        CustomizeTable = customizeTable;
        ParameterFile = parameterFile;
        Name = name;
        Comment = comment;
    }

    public Stream CustomizeTable { get; }
    public Stream ParameterFile { get; }
    public string Name { get; }
    public string Comment { get; }
}

public class ImportSettingFilesCommandHandler : ICommandHandler<ImportSettingFilesCommand, ValidationConfiguration>
{
    private readonly CustomizeTableHandler _customizeTableHandler;
    private readonly CustomizeUtilityHandler _customizeUtilityHandler;
    private readonly ParameterFileHandler _parameterFileHandler;

    public ImportSettingFilesCommandHandler(CustomizeTableHandler customizeTableHandler, CustomizeUtilityHandler customizeUtilityHandler, ParameterFileHandler parameterFileHandler)
    {
        _customizeTableHandler = customizeTableHandler ?? throw new ArgumentNullException(nameof(customizeTableHandler));
        _customizeUtilityHandler = customizeUtilityHandler ?? throw new ArgumentNullException(nameof(customizeUtilityHandler));
        _parameterFileHandler = parameterFileHandler ?? throw new ArgumentNullException(nameof(parameterFileHandler));
    }

    public async Task<ValidationConfiguration> Handle(ImportSettingFilesCommand request, CancellationToken cancellationToken)
    {
        // Neither stream is rewound or disposed here, so the caller keeps ownership and reading
        // starts wherever each stream is positioned.
        var configuration = await _customizeTableHandler.Import(request.CustomizeTable, request.Name, request.Comment);
        // Null stands for no customize utility source, matching the table-only path of the
        // uploaded-file import.
        await _customizeUtilityHandler.Import(configuration, null);
        // Unlike the zip import, the parameter file is not optional: the stream is passed on even
        // when it is null.
        await _parameterFileHandler.Import(configuration, request.ParameterFile);

        return new ValidationConfiguration(configuration);
    }
}
