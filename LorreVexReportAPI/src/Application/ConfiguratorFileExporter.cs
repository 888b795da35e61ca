/*
 * Exports a stored configurator file as JSON, either to files or to byte arrays. Each export loads
 * a ConfiguratorFile from the repository, passes it to the preview data handler's Export, and
 * serializes the preview data, the grouping result or both with Utf8Json, leaving out null members
 * and writing camelCase names. The initial export finds its file through a preview master's
 * InitialDataId. GetSpecifiedConfiguratorFileId asks a preview master which file matches a set of
 * draft revisions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.API.Application.PreviewData;
using LorreVex.Report.API.Application.GroupingResultData;
using Utf8Json;
using Utf8Json.Resolvers;

namespace LorreVex.Report.API.Application;

public class ConfiguratorFileExporter
{
    private readonly ILogger _logger;
    private readonly IPreviewMasterRepository _previewMasterRepository;
    private readonly IConfiguratorFileRepository _configuratorFileRepository;
    private readonly IPreviewDataHandler _previewDataHandler;

    public ConfiguratorFileExporter(IServiceProvider _serviceProvider)
    {
        _logger = _serviceProvider.GetRequiredService<ILogger<ConfiguratorFileExporter>>();
        _previewMasterRepository = _serviceProvider.GetRequiredService<IPreviewMasterRepository>();
        _configuratorFileRepository = _serviceProvider.GetRequiredService<IConfiguratorFileRepository>();
        _previewDataHandler = _serviceProvider.GetRequiredService<IPreviewDataHandler>();
    }

    /// <summary>
    /// Flattens the four draft and revision pairs in the order validation, first-model extraction,
    /// second-model extraction, customize utility; the Guid? from the preview master is returned as
    /// is.
    /// </summary>
    public async Task<Guid?> GetSpecifiedConfiguratorFileId(Guid previewMasterId, DTO.DraftRevisionSet draftRevisionSet)
    {
        var previewMaster = await _previewMasterRepository.GetAsync(previewMasterId);

        return previewMaster.GetSpecifiedConfiguratorFileId(
            draftRevisionSet.Validation.DraftId,
            draftRevisionSet.Validation.Revision,
            draftRevisionSet.ExtractionForFirstModel.DraftId,
            draftRevisionSet.ExtractionForFirstModel.Revision,
            draftRevisionSet.ExtractionForSecondModel.DraftId,
            draftRevisionSet.ExtractionForSecondModel.Revision,
            draftRevisionSet.CustomizeUtility.DraftId,
            draftRevisionSet.CustomizeUtility.Revision
        );
    }

    public async Task ExportInitialConfiguratorFile(Guid previewMasterId, string configuratorFilePath, string? groupingResultFilePath)
    {
        var previewMaster = await _previewMasterRepository.GetAsync(previewMasterId);
        // The file exported is the preview master's initial data; from here on the steps match
        // ExportConfiguratorFile.
        ConfiguratorFile configuratorFile = await _configuratorFileRepository.GetAsync(previewMaster.InitialDataId);

        var initialExport = await _previewDataHandler.Export(configuratorFile);
        var previewData = initialExport.PreviewData;
        var groupingResultData = initialExport.GroupingResultData;

        // FileMode.Create truncates an existing file at the path, so a repeated export replaces
        // the old content rather than appending.
        using (var streamOutput = new FileStream(configuratorFilePath, FileMode.Create))
        {
            await JsonSerializer.SerializeAsync(streamOutput, previewData, StandardResolver.ExcludeNullCamelCase);
        }

        // The grouping result is written only when a path is given; a null path skips it, and the
        // preview data is still written.
        if (groupingResultFilePath != null)
        {
            using (var streamOutput = new FileStream(groupingResultFilePath, FileMode.Create))
            {
                await JsonSerializer.SerializeAsync(streamOutput, groupingResultData, StandardResolver.ExcludeNullCamelCase);
            }
        }
    }

    public async Task ExportConfiguratorFile(Guid configuratorFileId, string configuratorFilePath, string? groupingResultFilePath)
    {
        // The file is looked up directly by its id, where ExportInitialConfiguratorFile goes
        // through a preview master.
        ConfiguratorFile configuratorFile = await _configuratorFileRepository.GetAsync(configuratorFileId);

        var exported = await _previewDataHandler.Export(configuratorFile);
        var previewData = exported.PreviewData;
        var groupingResultData = exported.GroupingResultData;

        using (var streamOutput = new FileStream(configuratorFilePath, FileMode.Create))
        {
            await JsonSerializer.SerializeAsync(streamOutput, previewData, StandardResolver.ExcludeNullCamelCase);
        }

        if (groupingResultFilePath != null)
        {
            using (var streamOutput = new FileStream(groupingResultFilePath, FileMode.Create))
            {
                await JsonSerializer.SerializeAsync(streamOutput, groupingResultData, StandardResolver.ExcludeNullCamelCase);
            }
        }
    }

    /// <summary>
    /// Gives the serialized preview data in memory instead of writing a file.
    /// </summary>
    public async Task<byte[]> ExportConfiguratorFileToByte(Guid configuratorFileId)
    {
        ConfiguratorFile configuratorFile = await _configuratorFileRepository.GetAsync(configuratorFileId);
        var exported = await _previewDataHandler.Export(configuratorFile);
        var previewData = exported.PreviewData;
        var groupingResultData = exported.GroupingResultData;

        // Only the preview data is returned; the grouping result is built by the export but not
        // used. A file that could not be exported (an unknown id) gives null.
        return previewData is null ? null : JsonSerializer.Serialize(previewData, StandardResolver.ExcludeNullCamelCase);
    }

    public async Task<byte[]> ExportGroupingResultFileToByte(Guid configuratorFileId)
    {
        ConfiguratorFile configuratorFile = await _configuratorFileRepository.GetAsync(configuratorFileId);
        var exported = await _previewDataHandler.Export(configuratorFile);
        var previewData = exported.PreviewData;
        var groupingResultData = exported.GroupingResultData;

        // Only the grouping result is returned; the preview data is built by the export but not
        // used. A file that could not be exported (an unknown id) gives null.
        return groupingResultData is null ? null : JsonSerializer.Serialize(groupingResultData, StandardResolver.ExcludeNullCamelCase);
    }
}
