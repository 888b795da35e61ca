/*
 * Buffers an uploaded file in memory and looks at its first two bytes to pick one of two import
 * paths. A bare customize table is imported directly, then given a customize utility import with
 * no source. A zip must hold customize_table.csv, whose import creates the configuration; its
 * customize utility and parameter file entries are then imported into that configuration. The
 * result wraps the configuration in the ValidationConfiguration DTO.
 */
using System.IO.Compression;
using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.API.Application.CustomizeUtility;
using LorreVex.Setting.API.Application.ParameterFile;
using LorreVex.Setting.API.DTO;
using LorreVex.Share.API.Application.Commands;

namespace LorreVex.Setting.API.Application.Commands;

/// <summary>
/// Imports a configuration from an uploaded file: a customize table, or a zip holding
/// customize_table.csv with customize_utility.rb and cadvalidator.prm beside it.
/// </summary>
public class ImportSettingCommand
{
    public ImportSettingCommand(IFormFile file, string name, string comment)
    {
        File = file;
        Name = name;
        Comment = comment;
    }

    public IFormFile File { get; }
    public string Name { get; }
    public string Comment { get; }
}

public class ImportSettingCommandHandler : ICommandHandler<ImportSettingCommand, ValidationConfiguration>
{
    private readonly CustomizeTableHandler _customizeTableHandler;
    private readonly CustomizeUtilityHandler _customizeUtilityHandler;
    private readonly ParameterFileHandler _parameterFileHandler;

    public ImportSettingCommandHandler(CustomizeTableHandler customizeTableHandler, CustomizeUtilityHandler customizeUtilityHandler, ParameterFileHandler parameterFileHandler)
    {
        _customizeTableHandler = customizeTableHandler ?? throw new ArgumentNullException(nameof(customizeTableHandler));
        _customizeUtilityHandler = customizeUtilityHandler ?? throw new ArgumentNullException(nameof(customizeUtilityHandler));
        _parameterFileHandler = parameterFileHandler ?? throw new ArgumentNullException(nameof(parameterFileHandler));
    }

    public async Task<ValidationConfiguration> Handle(ImportSettingCommand request, CancellationToken cancellationToken)
    {
        // A MemoryStream lets the handler read the header bytes through GetBuffer and then rewind,
        // which the upload stream itself may not allow.
        using var upload = new MemoryStream();
        await request.File.CopyToAsync(upload, cancellationToken);
        // CopyToAsync leaves the position at the end; without the rewind the table import or
        // ZipArchive would start at end of stream.
        upload.Position = 0;

        // A zip starts with "PK"; anything else is taken as the customize table itself.
        if (upload.Length < 2 || upload.GetBuffer()[0] != 'P' || upload.GetBuffer()[1] != 'K')
        {
            var tableOnly = await _customizeTableHandler.Import(upload, request.Name, request.Comment);
            await _customizeUtilityHandler.Import(tableOnly, null);
            return new ValidationConfiguration(tableOnly);
        }

        using var archive = new ZipArchive(upload, ZipArchiveMode.Read);
        // Matching ignores case but compares the entry's full path, so a file inside a folder of
        // the zip is not found.
        Stream? Open(string name) => archive.Entries.FirstOrDefault(x => x.FullName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Open();

        using var table = Open("customize_table.csv") ?? throw new CustomizeTableImportException("customize_table.csv not found");
        var configuration = await _customizeTableHandler.Import(table, request.Name, request.Comment);

        // A missing customize_utility.rb is not skipped: Open yields null and that null goes to
        // the utility import, as on the table-only path.
        using (var customizeUtility = Open("customize_utility.rb"))
        {
            await _customizeUtilityHandler.Import(configuration, customizeUtility);
        }

        using (var parameterFile = Open("cadvalidator.prm"))
        {
            if (parameterFile != null)
            {
                await _parameterFileHandler.Import(configuration, parameterFile);
            }
        }

        return new ValidationConfiguration(configuration);
    }
}
