/*
 * Serves the api/v1/report HTTP endpoints: it imports and exports configurator files and zipped
 * project bundles, answers read-only lookups through IConfiguratorFileQueries, and computes
 * mapping scores and preview updates inside temporary work folders. Writes go through
 * ICommandDispatcher as ImportConfiguratorFileCommand or AddPreviewCommand, and settings data
 * comes from SettingServiceQueries at the URL given by the -e option. Work-folder endpoints pass
 * their steps to WorkFolderHandler.RunOnTempFolder as a callback and map its Success flag to 200
 * or 400. A project import runs in a fixed order: copy the zip, check index.json's version, upload
 * the customize table, import the configurator data, then add a preview from the fetched revision.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using LorreVex.Report.API;
using LorreVex.Report.API.Application;
using LorreVex.Report.API.Application.Commands;
using LorreVex.Report.API.DTO;
using LorreVex.Report.API.Infrastructure;
using LorreVex.Report.API.Queries;

using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Utils;

using System.Diagnostics;
using System.IO.Compression;

using Utf8Json;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;

namespace LorreVex.Report.API.Controllers;

/// <summary>
/// Each action's Route is appended to this prefix, so configuratorFiles/import is served at
/// api/v1/report/configuratorFiles/import, and elements/{componentId} at api/v1/report/elements/
/// followed by the id.
/// </summary>
[Route("api/v1/report")]
public class ReportController : Controller
{
    /// <summary>
    /// Its ApplicationStopping token is passed to AddPreviewCommand and to the checker run, so
    /// those steps can stop early when the host shuts down; it is also handed to
    /// MappingScoreHandler.
    /// </summary>
    private readonly IHostApplicationLifetime _lifetime;
    /// <summary>
    /// Sends the import and add-preview commands; each Send names the command type and the result
    /// type it expects back.
    /// </summary>
    private readonly ICommandDispatcher _commandDispatcher;
    private readonly ILogger<ReportController> _logger;
    /// <summary>
    /// Handed to every helper this controller creates, including the CadValidatorExecutor made for
    /// each preview update.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Backs the read-only lookup endpoints and is also shared with the mapping score handler.
    /// </summary>
    private readonly IConfiguratorFileQueries _queries;
    /// <summary>
    /// Source of the option read by the constructor (cvWorkFolder) and of the -a and -e options
    /// read per request by GetArgumentValue.
    /// </summary>
    private readonly CommandLineApplication _commandLineApp;
    /// <summary>
    /// Produces the configurator, grouping result and initial configurator file exports, and looks
    /// up an existing configurator file for a revision set.
    /// </summary>
    private readonly ConfiguratorFileExporter _configuratorFileExporter;
    private readonly SettingServiceQueries _settingServiceQueries;
    /// <summary>
    /// Holds the cvWorkFolder value; all five work-folder endpoints run their steps through it.
    /// </summary>
    private readonly WorkFolderHandler _workFolderHandler;
    /// <summary>
    /// Computes element and component mapping scores; it shares this controller's
    /// SettingServiceQueries instance and its queries object.
    /// </summary>
    private readonly MappingScoreHandler _mappingScoreHandler;

    /// <summary>
    /// Builds the helper objects once per controller instance from the injected services. Only the
    /// cvWorkFolder option is read here, while -a and -e are read per request, so a missing one
    /// fails that request rather than construction.
    /// </summary>
    public ReportController(IHostApplicationLifetime lifetime,
                            ICommandDispatcher commandDispatcher,
                            ILogger<ReportController> logger,
                            IServiceProvider serviceProvider,
                            IConfiguratorFileQueries queries,
                            CommandLineApplication commandLineApp)
    {
        // Read before the null checks below, so a missing commandLineApp or a missing
        // "cvWorkFolder" option throws NullReferenceException here instead of
        // ArgumentNullException.
        var cvWorkFolder = commandLineApp.Options.FirstOrDefault(x => x.LongName == "cvWorkFolder").Value();

        _lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
        _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _queries = queries ?? throw new ArgumentNullException(nameof(queries));
        _commandLineApp = commandLineApp ?? throw new ArgumentNullException(nameof(commandLineApp));
        _configuratorFileExporter = new ConfiguratorFileExporter(_serviceProvider);
        _settingServiceQueries = new SettingServiceQueries(_serviceProvider);
        _workFolderHandler = new WorkFolderHandler(_serviceProvider, cvWorkFolder);
        // This line has to stay after _settingServiceQueries is assigned, because the handler is
        // given that field; if it were moved earlier, the handler would receive null.
        _mappingScoreHandler = new MappingScoreHandler(_lifetime, _serviceProvider, _queries, _settingServiceQueries);
    }

    /// <summary>
    /// Accepts a multipart upload of a validator result file and an optional grouping result file,
    /// with the form and body size limits lifted so large uploads are not rejected by the defaults.
    /// name and comment are passed to the command as given, and are null when omitted from the
    /// query. A missing validatorResultFile makes OpenReadStream throw, which the catch turns into
    /// a 400.
    /// </summary>
    [Route("configuratorFiles/import")]
    [HttpPost()]
    [ProducesResponseType(typeof(Guid), 200)]
    [ProducesResponseType(400)]
    [RequestFormLimits(ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = long.MaxValue)]
    [DisableRequestSizeLimit]
    public async Task<ActionResult> ImportConfiguratorFile(IFormFile validatorResultFile, IFormFile groupingResultFile, [FromQuery] string name, [FromQuery] string comment)
    {
        try
        {
            // Declared before the branches so both Send calls can assign it and the return after
            // the using block can read it.
            PreviewMaster previewMaster;
            // The command is awaited inside the using blocks, so the streams are still open while
            // it reads them and are closed only after it returns.
            using (var validatorResultStream = validatorResultFile.OpenReadStream())
            {
                // An empty grouping file upload counts as absent, and the command then receives
                // null grouping data.
                if (groupingResultFile != null && groupingResultFile.Length > 0)
                {
                    using (var groupingResultStream = groupingResultFile.OpenReadStream())
                    {
                        previewMaster = await _commandDispatcher.Send<ImportConfiguratorFileCommand, PreviewMaster>(new ImportConfiguratorFileCommand
                        {
                            Name = name,
                            Comment = comment,
                            ValidatorResultFileData = validatorResultStream,
                            GroupingResultFileData = groupingResultStream,
                        });
                    }
                }
                else
                {
                    // Same command as above except that no grouping data is passed;
                    // RegardUsingEnfAsCantCompare is left at its default, unlike the project file
                    // import, which sets it to true.
                    previewMaster = await _commandDispatcher.Send<ImportConfiguratorFileCommand, PreviewMaster>(new ImportConfiguratorFileCommand
                    {
                        Name = name,
                        Comment = comment,
                        ValidatorResultFileData = validatorResultStream,
                        GroupingResultFileData = null,
                    });
                }
            }
            // The response is the id of the initial configurator file, not the PreviewMaster id.
            return Ok(previewMaster.InitialDataId);
        }
        catch (Exception ex)
        {
            // Only the message and stack trace are logged, and the client gets a 400 without any
            // body.
            _logger.LogError("Failed to import configurator file: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest();
        }
    }

    /// <summary>
    /// Returns the stored configurator data of one configurator file as a JSON download; the
    /// exporter hands back the whole byte array, so the entire file is in memory before the
    /// response starts.
    /// </summary>
    [Route("configuratorFiles/export")]
    [HttpGet()]
    [ProducesResponseType(typeof(FileStreamResult), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> ExportConfiguratorFile([FromQuery] Guid configuratorFileId)
    {
        try
        {
            // A null result from the exporter (an unknown id) gives the 404.
            var configuratorFile = await _configuratorFileExporter.ExportConfiguratorFileToByte(configuratorFileId);
            if (configuratorFile is null)
            {
                return NotFound();
            }
            // File with a byte array and a download name sends the data as an attachment named
            // configurator.json with the application/json content type.
            return File(configuratorFile, "application/json", "configurator.json");
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to export configurator file: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest();
        }
    }

    /// <summary>
    /// Works like the configurator export but asks the exporter for the grouping result data and
    /// names the download grouping_result.json; the key is still a configurator file id.
    /// </summary>
    [Route("groupingResultFiles/export")]
    [HttpGet()]
    [ProducesResponseType(typeof(FileStreamResult), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> ExportGroupingResultFile([FromQuery] Guid configuratorFileId)
    {
        try
        {
            var groupingResultFile = await _configuratorFileExporter.ExportGroupingResultFileToByte(configuratorFileId);
            if (groupingResultFile is null)
            {
                return NotFound();
            }
            return File(groupingResultFile, "application/json", "grouping_result.json");
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to export grouping result file: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest();
        }
    }

    /// <summary>
    /// Imports a zip bundle made by ExportProjectFile, or an older bundle without index.json. It
    /// returns the new preview master id, the id of the configurator file added from the uploaded
    /// settings, the uploaded configuration and the bundle metadata. The whole zip goes to the
    /// setting service, while its configurator.json and optional grouping_result.json become a new
    /// preview master.
    /// </summary>
    [Route("projectFile/import")]
    [HttpPost()]
    [ProducesResponseType(typeof(IEnumerable<ProjectFile>), 200)]
    [ProducesResponseType(typeof(string), 400)]
    [RequestFormLimits(ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = long.MaxValue)]
    [DisableRequestSizeLimit]
    // プロジェクトファイルをインポートする
    public async Task<ActionResult> ImportProjectFile(IFormFile file, [FromQuery] string name, [FromQuery] string comment)
    {
        // GetTempFileName creates an empty file right away; the finally block deletes it on every
        // path, including failures inside the work folder callback.
        var filePath = Path.GetTempFileName();
        // Timing covers the whole request, failures included, and is logged in the finally block.
        Stopwatch sw = new();
        sw.Start();

        try
        {
            // Read inside the try, so a -e option without a value ends as a 400 whose body is
            // "argument -e is not set.", and the temp file is still removed.
            var settingServiceUrl = this.GetArgumentValue("e");

            // The zip is written to filePath, not into workFolder, so its cleanup depends on the
            // finally block below rather than on the work folder handler.
            var workFolderHandlerResult = await _workFolderHandler.RunOnTempFolder<ProjectFile>(async workFolder =>
            {
                using (var stream = file.OpenReadStream())
                {
                    // FileMode.Create truncates the empty file GetTempFileName made. This
                    // FileStream is disposed before ZipFile.OpenRead opens the same path, so the
                    // copied bytes are flushed and the write handle is released first.
                    using (var tempStream = new FileStream(filePath, FileMode.Create))
                    {
                        await stream.CopyToAsync(tempStream);
                    }
                }

                // Declared outside the archive block so the ProjectFile built after the zip is
                // closed can read them; every path that reaches that return assigns all four.
                ValidationConfiguration? configuration;
                ProjectFileMetadata metadata;
                Guid previewMasterId, configuratorFileId;

                // The archive stays open through every await below, because the entry streams
                // passed to the commands read from it.
                using (var archive = ZipFile.OpenRead(filePath))
                {
                    // index.json is matched case-insensitively, but configurator.json and
                    // grouping_result.json below are matched case-sensitively, so an entry named
                    // "Configurator.json" is not found.
                    var indexJson = archive.Entries.FirstOrDefault(x => x.FullName.Equals("index.json", StringComparison.OrdinalIgnoreCase));
                    {
                        if (indexJson != null)
                        {
                            using (var indexJsonData = indexJson.Open())
                            {
                                // The CamelCase resolver maps camelCase JSON keys such as version
                                // and previewUpdated onto ProjectFileMetadata's properties.
                                metadata = await JsonSerializer.DeserializeAsync<ProjectFileMetadata>(indexJsonData, Utf8Json.Resolvers.StandardResolver.CamelCase);
                            }
                        }
                        else
                        {
                            // A bundle without index.json is treated as schema 1.0.0 with an
                            // updated preview, so such bundles still import as long as
                            // IsValidFileVersion accepts "1.0.0".
                            metadata = new ProjectFileMetadata { Version = "1.0.0", PreviewUpdated = true };
                        }

                        // Applies to read and defaulted metadata alike; for example, if
                        // IsValidFileVersion rejects a bundle whose index.json says 0.9.0, the
                        // import stops with the message "Incompatible version 0.9.0".
                        if (!ProjectFileMetadata.IsValidFileVersion(metadata.Version))
                        {
                            throw new Exception($"Incompatible version {metadata.Version}");
                        }

                        // FirstOrDefault returns null when the bundle has no configurator.json;
                        // Open() then throws, and the request ends as a 400 carrying that
                        // exception message.
                        var validatorResultFile = archive.Entries.FirstOrDefault(x => x.FullName.Equals("configurator.json"));

                        using (var stream = validatorResultFile.Open())
                        {
                            // The customize table is uploaded with the whole zip only once the
                            // bundle's version and its configurator.json have been found, so a
                            // bundle refused above leaves nothing on the setting service.
                            configuration = await _settingServiceQueries.UploadCustomizeTable(settingServiceUrl, filePath, name, comment);

                            // grouping_result.jsonがない場合は null とする
                            var groupingResultFile = archive.Entries.FirstOrDefault(x => x.FullName.Equals("grouping_result.json"));
                            // Both branches assign it, and the revision step below needs its Id
                            // and InitialDataId.
                            PreviewMaster previewMaster;

                            if (groupingResultFile != null)
                            {
                                using (var groupingResultStream = groupingResultFile.Open())
                                {
                                    previewMaster = await _commandDispatcher.Send<ImportConfiguratorFileCommand, PreviewMaster>(new ImportConfiguratorFileCommand
                                    {
                                        Name = name,
                                        Comment = comment,
                                        ValidatorResultFileData = stream,
                                        GroupingResultFileData = groupingResultStream,
                                        RegardUsingEnfAsCantCompare = true
                                    });
                                }
                            }
                            else
                            {
                                previewMaster = await _commandDispatcher.Send<ImportConfiguratorFileCommand, PreviewMaster>(new ImportConfiguratorFileCommand
                                {
                                    Name = name,
                                    Comment = comment,
                                    ValidatorResultFileData = stream,
                                    GroupingResultFileData = null,
                                    RegardUsingEnfAsCantCompare = true
                                });
                            }

                            {
                                // configuration comes from UploadCustomizeTable and is
                                // dereferenced without a null check, so a null result ends the
                                // import with an exception; its draft id and draft revision select
                                // the revision set fetched here.
                                var revision = await _settingServiceQueries.GetRevision(settingServiceUrl,
                                                                                        configuration.Id,
                                                                                        configuration.ValidationSettingDraft.Id,
                                                                                        configuration.ValidationSettingDraft.Revision);

                                // This second preview is built from the draft revision of the
                                // configuration just uploaded, and its configurator file id, not
                                // previewMaster.InitialDataId, is what the client receives.
                                var (_, configuratorFile) = await _commandDispatcher.Send<AddPreviewCommand, (PreviewMaster, ConfiguratorFile)>(new AddPreviewCommand
                                {
                                    PreviewMasterId = previewMaster.Id,
                                    SettingConfigurationId = configuration.Id,
                                    DraftRevisionSetData = revision,
                                    ConfiguratorFileId = previewMaster.InitialDataId
                                }, _lifetime.ApplicationStopping);

                                // Copied out of the block-scoped results so the ProjectFile can be
                                // built after the entry streams and the archive are closed.
                                previewMasterId = previewMaster.Id;
                                configuratorFileId = configuratorFile.Id;
                            }
                        }
                    }
                }

                // Metadata is returned as read from index.json or as the 1.0.0 default, so the
                // client sees which PreviewUpdated value the bundle carried.
                return new ProjectFile
                {
                    PreviewMasterId = previewMasterId,
                    ConfiguratorFileId = configuratorFileId,
                    Configuration = configuration,
                    Metadata = metadata
                };
            });

            // On success, Value is the ProjectFile returned by the callback and becomes the 200
            // body.
            if (workFolderHandlerResult.Success)
            {
                return Ok(workFolderHandlerResult.Value);
            }
            else
            {
                // A failure inside the callback comes back as FailedMessage rather than as an
                // exception, so the client gets that text in the 400 body; exceptions thrown
                // outside the callback reach the catch below.
                return BadRequest(workFolderHandlerResult.FailedMessage);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to import project file: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            // Unlike the configurator file endpoints, this one sends the exception message as the
            // 400 body.
            return BadRequest(ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so each import leaves no temp zip behind.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
            sw.Stop();
            // The string is interpolated, so the elapsed milliseconds are part of the message
            // text, e.g. "ImportProjectFile: 1532ms", instead of a structured log property.
            _logger.LogInformation($"ImportProjectFile: {sw.ElapsedMilliseconds}ms");
        }
    }

    /// <summary>
    /// Builds a project zip from one configurator file plus the customize files of a
    /// configuration's draft revision, in the layout ImportProjectFile reads back. The callback
    /// puts every file into the work folder and zips them into a byte array, which the action
    /// returns as projectFile.zip.
    /// </summary>
    [Route("projectFile/export")]
    [HttpGet()]
    [ProducesResponseType(typeof(FileStreamResult), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    // プロジェクトファイルをエクスポートする
    public async Task<ActionResult> ExportProjectFile([FromQuery] Guid configuratorFileId,
                                                      [FromQuery] Guid configurationId,
                                                      [FromQuery] Guid validationSettingDraftId,
                                                      [FromQuery] bool previewUpdated,
                                                      [FromQuery] int? validationSettingDraftRevision)
    {
        Stopwatch sw = new();
        sw.Start();
        // This runs outside the try block, so a missing -e option throws out of the action instead
        // of becoming a 400.
        var settingServiceUrl = this.GetArgumentValue("e");

        try
        {
            var workFolderHandlerResult = await _workFolderHandler.RunOnTempFolder<byte[]>(async workFolder =>
            {
                // Entry names in the zip match the names ImportProjectFile looks for:
                // configurator.json and grouping_result.json here, and index.json further down.
                var configuratorFilePath = Path.Combine(workFolder, "configurator.json");
                var groupingResultFilePath = Path.Combine(workFolder, "grouping_result.json");
                // The callback never writes customize_table.csv or customize_utility.rb itself;
                // the only step here that writes customize data into the work folder is
                // DownloadCustomizeTable.
                var customizeTablePath = Path.Combine(workFolder, "customize_table.csv");
                var customizeUtilityPath = Path.Combine(workFolder, "customize_utility.rb");
                var parameterFilePath = Path.Combine(workFolder, "cadvalidator.prm");
                // A null validationSettingDraftRevision is passed on unchanged, and GetRevision
                // decides which revision that means.
                var revisions = await _settingServiceQueries.GetRevision(settingServiceUrl,
                                                                            configurationId,
                                                                            validationSettingDraftId,
                                                                            validationSettingDraftRevision);

                await _settingServiceQueries.DownloadCustomizeTable(settingServiceUrl,
                                                                    configurationId,
                                                                    revisions,
                                                                    workFolder);

                // A single call writes both the configurator data and its grouping result to the
                // two paths above.
                await _configuratorFileExporter.ExportConfiguratorFile(configuratorFileId, configuratorFilePath, groupingResultFilePath);

                // These four files must exist once the downloads and export above finish; only the
                // parameter file may be absent from the bundle.
                var filePaths = new List<string>
                        {
                            configuratorFilePath,
                            groupingResultFilePath,
                            customizeTablePath,
                            customizeUtilityPath
                        };

                // NOTE: これだけオプショナルということにしておこう
                if (System.IO.File.Exists(parameterFilePath))
                {
                    filePaths.Add(parameterFilePath);
                }

                // The bundle is stamped with the current schema version, so ImportProjectFile's
                // IsValidFileVersion check has to accept it for a round trip to work.
                var metadata = new ProjectFileMetadata
                {
                    Version = ProjectFileMetadata.GetSchemaVersion(),
                    PreviewUpdated = previewUpdated,
                };

                // Serialize returns UTF-8 bytes, which are written straight to index.json with no
                // text conversion.
                var metadataContent = JsonSerializer.Serialize(metadata, Utf8Json.Resolvers.StandardResolver.CamelCase);
                var metadataPath = Path.Combine(workFolder, "index.json");
                System.IO.File.WriteAllBytes(metadataPath, metadataContent);
                filePaths.Add(metadataPath);

                // index.json is added last, after the content files, so every exported bundle
                // carries metadata, unlike older bundles that lack it.
                return FileUtils.WriteFilesToZip(filePaths);
            });

            if (workFolderHandlerResult.Success)
            {
                // A null zip turns into a 404 even though the callback succeeded.
                if (workFolderHandlerResult.Value is null)
                {
                    return NotFound();
                }
                // The zip bytes are sent as an attachment named projectFile.zip.
                return File(workFolderHandlerResult.Value, "application/zip", "projectFile.zip");
            }
            else
            {
                // A failed callback gives a bare 400; unlike ImportProjectFile, this endpoint does
                // not pass FailedMessage to the client.
                return BadRequest();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to export project file: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest();
        }
        finally
        {
            sw.Stop();
            _logger.LogInformation($"ExportProjectFile: {sw.ElapsedMilliseconds}ms");
        }
    }

    /// <summary>
    /// The lookups from here on share one shape: a query result is returned as 200 and a null
    /// result becomes 404. Endpoints without a try block, like this one, let a query exception
    /// propagate instead of answering 400.
    /// </summary>
    [Route("elementTypeSummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<TypeSummary>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElementTypeSummaries([FromRoute] Guid configuratorFileId)
    {
        var types = await _queries.GetElementTypeSummaries(configuratorFileId);
        if (types is null)
        {
            return NotFound();
        }
        return Ok(types);
    }

    /// <summary>
    /// Same null-to-404 shape, keyed by the configuratorFileId in the route.
    /// </summary>
    [Route("categorySummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<CategorySummary>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetCategorySummaries([FromRoute] Guid configuratorFileId)
    {
        var categories = await _queries.GetCategorySummaries(configuratorFileId);
        if (categories is null)
        {
            return NotFound();
        }
        return Ok(categories);
    }

    [Route("componentSummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<ComponentSummary>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetComponentSummaries([FromRoute] Guid configuratorFileId)
    {
        var components = await _queries.GetComponentSummaries(configuratorFileId);
        if (components is null)
        {
            return NotFound();
        }
        return Ok(components);
    }

    [Route("geomDiffComponentSummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<GeomDiffComponentSummary>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetGeomDiffComponentSummaries([FromRoute] Guid configuratorFileId)
    {
        var geomDiffComponents = await _queries.GetGeomDiffComponentSummaries(configuratorFileId);
        if (geomDiffComponents is null)
        {
            return NotFound();
        }
        return Ok(geomDiffComponents);
    }

    /// <summary>
    /// Integrated results for one configurator file; the list is sent exactly as the query returns
    /// it.
    /// </summary>
    [Route("integratedResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<IntegratedResult>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetIntegratedResults([FromRoute] Guid configuratorFileId)
    {
        var integratedResults = await _queries.GetIntegratedResults(configuratorFileId);
        if (integratedResults is null)
        {
            return NotFound();
        }
        return Ok(integratedResults);
    }

    /// <summary>
    /// Both component ids are required, and they are checked before the query runs, so a
    /// half-specified pair never reaches it.
    /// </summary>
    [Route("componentMappingResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<MappingResult>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetComponentMappingResult([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstComponentId, [FromQuery] Guid secondComponentId)
    {
        // Guid.Empty is also what a missing or unparsable query value binds to, so this covers
        // omitted parameters.
        if (firstComponentId == Guid.Empty || secondComponentId == Guid.Empty)
        {
            return BadRequest($"Parameters firstComponentId and secondComponentId are required.");
        }
        var result = await _queries.GetComponentMappingResults(configuratorFileId, firstComponentId, secondComponentId);
        if (result is null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Keyed by a component id rather than a configurator file id, so the route segment is the
    /// component's own id.
    /// </summary>
    [Route("componentMappingProperties/{componentId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Property>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetComponentMappingProperties([FromRoute] Guid componentId)
    {
        var result = await _queries.GetComponentMappingProperties(componentId);
        if (result is null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Unlike the mapping endpoints, this one does not validate the component ids or elementType:
    /// Guid.Empty or a null elementType goes to the query as is, and any exception becomes a 400
    /// that carries its message.
    /// </summary>
    [Route("elementSummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<ElementSummary>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElementSummaries([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstComponentId, [FromQuery] Guid secondComponentId, [FromQuery] string elementType)
    {
        try
        {
            var elements = await _queries.GetElementSummaries(configuratorFileId, firstComponentId, secondComponentId, elementType);
            if (elements is null)
            {
                return NotFound();
            }
            return Ok(elements);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to GetElementSummaries: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Same handling as GetElementSummaries, with geomDiffType as the filter, passed through
    /// unchecked.
    /// </summary>
    [Route("geomDiffResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<GeomDiffResult>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetGeomDiffResults([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstComponentId, [FromQuery] Guid secondComponentId, [FromQuery] string geomDiffType)
    {
        try
        {
            var geomDiffResults = await _queries.GetGeomDiffResults(configuratorFileId, firstComponentId, secondComponentId, geomDiffType);
            if (geomDiffResults is null)
            {
                return NotFound();
            }
            return Ok(geomDiffResults);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to GetGeomDiffResults: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Takes only the configurator file id; an exception becomes a 400 with the message, and a null
    /// result becomes 404.
    /// </summary>
    [Route("brepAttrResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<BrepAttrResult>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetBrepAttrResults([FromRoute] Guid configuratorFileId)
    {
        try
        {
            var results = await _queries.GetBrepAttrResults(configuratorFileId);
            if (results is null)
            {
                return NotFound();
            }
            return Ok(results);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to GetBrepAttrResults: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Null-to-404 like the other lookups, with no exception handling in the action.
    /// </summary>
    [Route("instanceSummaries/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<InstanceSummary>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetInstanceSummaries([FromRoute] Guid configuratorFileId)
    {
        var instances = await _queries.GetInstanceSummaries(configuratorFileId);
        if (instances is null)
        {
            return NotFound();
        }
        return Ok(instances);
    }

    /// <summary>
    /// Element counterpart of GetComponentMappingResult: both element ids are required, and
    /// Guid.Empty for either gives a 400.
    /// </summary>
    [Route("elementMappingResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<MappingResult>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElementMappingResult([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstElementId, [FromQuery] Guid secondElementId)
    {
        if (firstElementId == Guid.Empty || secondElementId == Guid.Empty)
        {
            return BadRequest($"Parameters firstElementId and secondElementId are required.");
        }
        var result = await _queries.GetElementMappingResults(configuratorFileId, firstElementId, secondElementId);
        if (result is null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    /// <summary>
    /// Unlike the stored-result lookups, this one works in a temp folder: it may first fetch
    /// customize_utility.rb for configurationId, then asks MappingScoreHandler for scores using the
    /// draft revision, the -a module folder and the -e URL.
    /// </summary>
    [Route("elementMappingScores/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<MappingScore>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElementMappingScore([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstElementId, [FromQuery] Guid secondElementId, [FromQuery] Guid? configurationId, [FromQuery] int? validationSettingDraftRevision)
    {
        // Same required-id rule as the mapping results endpoint; ids are checked before any work
        // folder is created.
        if (firstElementId == Guid.Empty || secondElementId == Guid.Empty)
        {
            return BadRequest("Parameters firstElementId and secondElementId are required.");
        }
        // Both options are read before the work folder is set up; a missing option throws from the
        // action, not from the callback.
        var asfalisModuleFolder = this.GetArgumentValue("a");
        var settingServiceUrl = this.GetArgumentValue("e");

        var workFolderHandlerResult = await _workFolderHandler.RunOnTempFolder<IEnumerable<MappingScore>>(async workFolder =>
        {
            // Without a configurationId, no customize_utility.rb is downloaded, so the tool, whose
            // customize folder is the work folder, runs without one.
            if (configurationId.HasValue)
            {
                await _settingServiceQueries.DownloadCustomizeUtility(settingServiceUrl, configurationId.Value, workFolder);
            }
            // validationSettingDraftRevision may be null and is forwarded unchanged together with
            // both option values.
            return await _mappingScoreHandler.GetElementMappingScores(configuratorFileId, firstElementId, secondElementId, validationSettingDraftRevision, workFolder, asfalisModuleFolder, settingServiceUrl);
        });

        // A failed run gives a bare 400, even though the declared 404 never comes from this path.
        if (workFolderHandlerResult.Success)
        {
            return Ok(workFolderHandlerResult.Value);
        }
        else
        {
            return BadRequest();
        }
    }

    /// <summary>
    /// Component counterpart of GetElementMappingScore, with the same id checks, the same optional
    /// download and the same result handling.
    /// </summary>
    [Route("componentMappingScores/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<MappingScore>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetComponentMappingScore([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstComponentId, [FromQuery] Guid secondComponentId, [FromQuery] Guid? configurationId, [FromQuery] int? validationSettingDraftRevision)
    {
        if (firstComponentId == Guid.Empty || secondComponentId == Guid.Empty)
        {
            return BadRequest($"Parameters firstComponentId and secondComponentId are required.");
        }
        var asfalisModuleFolder = this.GetArgumentValue("a");
        var settingServiceUrl = this.GetArgumentValue("e");

        var workFolderHandlerResult = await _workFolderHandler.RunOnTempFolder<IEnumerable<MappingScore>>(async workFolder =>
        {
            if (configurationId.HasValue)
            {
                await _settingServiceQueries.DownloadCustomizeUtility(settingServiceUrl, configurationId.Value, workFolder);
            }
            return await _mappingScoreHandler.GetComponentMappingScores(configuratorFileId, firstComponentId, secondComponentId, validationSettingDraftRevision, workFolder, asfalisModuleFolder, settingServiceUrl);
        });

        if (workFolderHandlerResult.Success)
        {
            return Ok(workFolderHandlerResult.Value);
        }
        else
        {
            return BadRequest();
        }
    }

    /// <summary>
    /// Unlike the mapping endpoints, this one does not check the element ids for Guid.Empty;
    /// exceptions become a 400 with the message.
    /// </summary>
    [Route("compareResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<CompareResult>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetCompareResult([FromRoute] Guid configuratorFileId, [FromQuery] Guid firstElementId, [FromQuery] Guid secondElementId)
    {
        try
        {
            var result = await _queries.GetCompareResults(configuratorFileId, firstElementId, secondElementId);
            if (result is null)
            {
                return NotFound();
            }
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to GetCompareResults: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Compare results for a whole configurator file, so only its id is needed.
    /// </summary>
    [Route("instanceCompareResults/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<InstanceCompareResult>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetInstanceCompareResult([FromRoute] Guid configuratorFileId)
    {
        try
        {
            var results = await _queries.GetInstanceCompareResults(configuratorFileId);
            if (results is null)
            {
                return NotFound();
            }
            return Ok(results);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to GetInstanceCompareResults: {Message}\n{StackTrace}", ex.Message, ex.StackTrace);
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Elements are looked up by component id; a null result from the query means 404.
    /// </summary>
    [Route("elements/{componentId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Element>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElements([FromRoute] Guid componentId)
    {
        var elements = await _queries.GetElements(componentId);
        if (elements is null)
        {
            return NotFound();
        }
        return Ok(elements);
    }

    /// <summary>
    /// Properties of a single element, looked up by the element's own id.
    /// </summary>
    [Route("properties/{elementId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Property>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetProperties([FromRoute] Guid elementId)
    {
        var properties = await _queries.GetProperties(elementId);
        if (properties is null)
        {
            return NotFound();
        }
        return Ok(properties);
    }

    [Route("groupingResults/properties/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<GroupingResultProperty>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetPropertiesInSameGroup([FromRoute] Guid configuratorFileId, [FromQuery] string elementType, [FromQuery] Guid firstId, [FromQuery] Guid secondId)
    {
        // An empty query value binds as null, so null counts as empty.
        if (string.IsNullOrEmpty(elementType) || firstId == Guid.Empty || secondId == Guid.Empty)
        {
            return BadRequest($"All parameters are required.");
        }
        var groupingResultProperties = await _queries.GetGroupingResultProperties(configuratorFileId, elementType, firstId, secondId);
        // No 404 here: the query gives a list, empty when nothing matches.
        return Ok(groupingResultProperties);
    }

    [Route("elementTypeSettings/{configuratorFileId}")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<ElementTypeSetting>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetElementTypeSettings([FromRoute] Guid configuratorFileId)
    {
        var elementTypeSettings = await _queries.GetElementTypeSettings(configuratorFileId);
        // As above, no 404 is produced here.
        return Ok(elementTypeSettings);
    }

    /// <summary>
    /// Builds a new preview for a preview master from a settings draft revision. It fetches the
    /// revision set and reuses an existing configurator file for it unless force is true. Otherwise
    /// it downloads the customize table, exports the initial configurator file, runs
    /// CadValidatorExecutor and stores the output with AddPreviewCommand. The 200 body is the
    /// configurator file id, new or reused.
    /// </summary>
    [Route("configuratorFiles/update/{previewMasterId}")]
    [HttpPost()]
    [ProducesResponseType(typeof(Guid), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> UpdateConfiguratorFile([FromRoute] Guid previewMasterId, [FromQuery] Guid settingServiceConfigurationId, [FromQuery] Guid validationSettingDraftId, [FromQuery] int? validationSettingDraftRevision, [FromQuery] bool? force)
    {
        // Read before the work folder is set up, so a missing -a or -e throws from the action and
        // no 400 is produced.
        var asfalisModuleFolder = this.GetArgumentValue("a");
        var settingServiceUrl = this.GetArgumentValue("e");

        // The callback's result type is Guid? because GetSpecifiedConfiguratorFileId yields a
        // nullable id, which is returned directly when it has a value.
        var workFolderHandlerResult = await _workFolderHandler.RunOnTempFolder<Guid?>(async workFolder =>
        {
            // The customize table is downloaded into the work folder itself, which is the same
            // folder passed to the checker.
            var customizeFolder = workFolder;
            var configuratorFilePath = Path.Combine(workFolder, "configuratorFile.json");
            // Left null, so the initial export writes no grouping result file.
            string groupingResultFilePath = null;
            // The checker writes its results to these two paths, and both are read back after it
            // finishes.
            var outputConfiguratorFilePath = Path.Combine(workFolder, "outputConfiguratorFile.json");
            var outputGroupingResultFilePath = Path.Combine(workFolder, "outputGroupingResultFile.json");

            // This revision set is both the key for the reuse lookup and the DraftRevisionSetData
            // stored with the new preview, so the two always match.
            var revisions = await _settingServiceQueries.GetRevision(settingServiceUrl,
                                                                        settingServiceConfigurationId,
                                                                        validationSettingDraftId,
                                                                        validationSettingDraftRevision);

            // Unless force is true, an existing configurator file already built from this revision
            // set is reused and the checker is not run again.
            if (!(force ?? false))
            {
                // A null force counts as false, so omitting the query parameter turns reuse on.
                var specificConfiguratorFileId = await _configuratorFileExporter.GetSpecifiedConfiguratorFileId(previewMasterId, revisions);
                if (specificConfiguratorFileId.HasValue)
                {
                    return specificConfiguratorFileId;
                }
            }

            // The customize table has to be in customizeFolder before UpdatePreview runs, since
            // that folder is passed to it.
            await _settingServiceQueries.DownloadCustomizeTable(settingServiceUrl,
                                                                settingServiceConfigurationId,
                                                                revisions,
                                                                customizeFolder);

            // The checker always starts from the initial configurator file of the preview master,
            // not from the latest preview.
            await _configuratorFileExporter.ExportInitialConfiguratorFile(previewMasterId, configuratorFilePath, groupingResultFilePath);

            // A new executor is created for each update rather than kept as a field.
            var previewUpdater = new CadValidatorExecutor(_serviceProvider);
            // The output files read below exist only if this run produced them; if one is missing,
            // File.Open throws and the request ends as a 400.
            await previewUpdater.UpdatePreview(asfalisModuleFolder, workFolder, customizeFolder, configuratorFilePath, outputConfiguratorFilePath, outputGroupingResultFilePath, _lifetime.ApplicationStopping);

            using (var validatorResultStream = System.IO.File.Open(outputConfiguratorFilePath, FileMode.Open, FileAccess.Read))
            using (var groupingResultStream = System.IO.File.Open(outputGroupingResultFilePath, FileMode.Open, FileAccess.Read))
            {
                // Both files are deserialized with the camelCase resolver, the same one used for
                // index.json.
                var previewData = await JsonSerializer.DeserializeAsync<Application.PreviewData.PreviewData>(validatorResultStream, Utf8Json.Resolvers.StandardResolver.CamelCase);
                var groupingResultData = await JsonSerializer.DeserializeAsync<Application.GroupingResultData.GroupingResultData>(groupingResultStream, Utf8Json.Resolvers.StandardResolver.CamelCase);

                // Both result files are read completely before the preview is stored, and that
                // step is cancelled when the application stops.
                var (_, configuratorFile) = await _commandDispatcher.Send<AddPreviewCommand, (PreviewMaster, ConfiguratorFile)>(new AddPreviewCommand
                {
                    PreviewMasterId = previewMasterId,
                    PreviewData = previewData,
                    GroupingResultData = groupingResultData,
                    SettingConfigurationId = settingServiceConfigurationId,
                    DraftRevisionSetData = revisions,
                    RegardUsingEnfAsCantCompare = true
                }, _lifetime.ApplicationStopping);
                // The id of the newly added configurator file; when the revision set was already
                // seen, the reused id is returned earlier instead.
                return configuratorFile.Id;
            }
        });

        // Value is the Guid? from the callback, reused or new; a failure gives a bare 400.
        if (workFolderHandlerResult.Success)
        {
            return Ok(workFolderHandlerResult.Value);
        }
        else
        {
            return BadRequest();
        }
    }

    /// <summary>
    /// Looks up a command line option by its short name and throws when it has no value, so each
    /// endpoint fails early when a required service option is not set.
    /// </summary>
    private string GetArgumentValue(string shortName)
    {
        // FirstOrDefault returns null for an option that was never registered, and the HasValue
        // call then throws a NullReferenceException rather than the message below.
        var option = this._commandLineApp.Options.FirstOrDefault(x => x.ShortName == shortName);
        // HasValue is false when the option is registered but was not given on the command line;
        // starting without -e, for example, makes every endpoint that reads it fail.
        if (!option.HasValue())
        {
            throw new Exception($"argument -{shortName} is not set.");
        }
        else
        {
            // Value returns the option's value, such as the URL passed after -e.
            return option.Value();
        }
    }
}
