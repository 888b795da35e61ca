/*
 * Serves the settings HTTP API under api/v1/settings for validation configurations and the drafts
 * that edit them. Reads go through the snapshot and validation-setting query interfaces, or
 * straight to the SettingContext for drafts, logics and events. Writes are sent as commands
 * through the dispatcher, and most of them carry the host's ApplicationStopping token. Exports and
 * revision lookups are delegated to ConfigurationFileExporter, which turns per-artifact version
 * numbers or (draft id, revision) pairs into a file or a revision set. Imports create a
 * configuration first and then a validation setting draft for it. The event endpoints compare each
 * event's Sequence with the draft's CurrentSequence to decide which events can be undone or
 * redone.
 */
namespace LorreVex.Setting.API.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using LorreVex.Setting.API.Application.Commands;
    using LorreVex.Setting.API.Application.ConfigurationFile;
    using LorreVex.Setting.API.DTO;
    using LorreVex.Setting.API.Queries;
    using LorreVex.Setting.Infrastructure;
    using LorreVex.Share.API.Application.Commands;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Setting用API。
    /// </summary>
    [Route("api/v1/settings")]
    public class SettingController : Controller
    {
        /// <summary>
        /// Supplies the ApplicationStopping token that most dispatched commands receive, so those
        /// commands can observe host shutdown.
        /// </summary>
        private readonly IHostApplicationLifetime _lifetime;
        /// <summary>
        /// Every write in this controller goes through this dispatcher as a typed command and
        /// result pair; the controller itself never saves to the context.
        /// </summary>
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILogger<SettingController> _logger;
        private readonly ISnapshotQueries _snapshotQueries;
        private readonly IValidationSettingQueries _validationSettingQueries;
        /// <summary>
        /// Used directly, without the query interfaces, for draft lookups, logic loading in the
        /// snippet endpoint, and the event-history endpoints.
        /// </summary>
        private readonly SettingContext _context;
        /// <summary>
        /// Shared by the three export endpoints and by GetRevision; a null return from it means
        /// nothing was found, and that becomes 404.
        /// </summary>
        private readonly ConfigurationFileExporter _configurationFileExporter;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="lifetime">ホストライフタイム。</param>
        /// <param name="commandDispatcher">コマンドディスパッチャ。</param>
        /// <param name="logger">ロガー。</param>
        /// <param name="snapshotQueries">SnapshotQueryインタフェース。</param>
        /// <param name="validationSettingQueries">ValidationSettingQueryインタフェース。</param>
        /// <param name="context">コンテキスト。</param>
        /// <param name="configurationFileExporter">ConfigurationFileExporter。</param>
        public SettingController(
            IHostApplicationLifetime lifetime,
            ICommandDispatcher commandDispatcher,
            ILogger<SettingController> logger,
            ISnapshotQueries snapshotQueries,
            IValidationSettingQueries validationSettingQueries,
            SettingContext context,
            ConfigurationFileExporter configurationFileExporter)
        {
            // Each dependency is checked when the controller is constructed, so a missing
            // registration fails there with the parameter's name instead of later inside a
            // request.
            this._lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
            this._commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._snapshotQueries = snapshotQueries ?? throw new ArgumentNullException(nameof(snapshotQueries));
            this._validationSettingQueries = validationSettingQueries ?? throw new ArgumentNullException(nameof(validationSettingQueries));
            this._context = context ?? throw new ArgumentNullException(nameof(context));
            this._configurationFileExporter = configurationFileExporter ?? throw new ArgumentNullException(nameof(configurationFileExporter));
        }

        /// <summary>
        /// 設定一覧を返す。
        /// </summary>
        /// <returns>設定一覧。</returns>
        [Route("configurations")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ValidationConfigrationSummary>), 200)]
        public async Task<ActionResult> GetConfigurations()
        {
            // The summaries go straight into a 200 response, and this endpoint has no not-found
            // branch.
            var configurations = await this._validationSettingQueries.GetValidationConfigrationSummaries();
            return this.Ok(configurations);
        }

        /// <summary>
        /// ドラフトのrevisionを取得する。
        /// </summary>
        /// <param name="configurationId">設定ID。</param>
        /// <param name="validationSettingDraftId">バリデーション設定ドラフトID。</param>
        /// <param name="extractionSettingDraftIdForFirstModel">抽出条件設定ドラフトID(モデル0)。</param>
        /// <param name="extractionSettingDraftIdForSecondModel">抽出条件設定ドラフトID(モデル1)。</param>
        /// <param name="customizeUtilityDraftId">カスタマイズ用ユーティリティドラフトID。</param>
        /// <param name="parameterFileDraftId">パラメタファイルドラフトID。</param>
        /// <param name="validationSettingDraftRevision">バリデーション設定ドラフトのrevision。</param>
        /// <param name="extractionSettingDraftRevisionForFirstModel">抽出条件設定ドラフトのrevision(モデル0)。</param>
        /// <param name="extractionSettingDraftRevisionForSecondModel">抽出条件設定ドラフトのrevision(モデル1)。</param>
        /// <param name="customizeUtilityDraftRevision">カスタマイズ用ユーティリティドラフトのrevision。</param>
        /// <param name="parameterFileDraftRevision">パラメタファイルドラフトのrevision。</param>
        /// <returns>ドラフトのrevisionの組。</returns>
        [Route("configurations/{configurationId}/revision")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<DraftRevisionSet>), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetRevision(
            [FromRoute] Guid configurationId,
            [FromQuery] Guid? validationSettingDraftId,
            [FromQuery] Guid? extractionSettingDraftIdForFirstModel,
            [FromQuery] Guid? extractionSettingDraftIdForSecondModel,
            [FromQuery] Guid? customizeUtilityDraftId,
            [FromQuery] Guid? parameterFileDraftId,
            [FromQuery] int? validationSettingDraftRevision,
            [FromQuery] int? extractionSettingDraftRevisionForFirstModel,
            [FromQuery] int? extractionSettingDraftRevisionForSecondModel,
            [FromQuery] int? customizeUtilityDraftRevision,
            [FromQuery] int? parameterFileDraftRevision)
        {
            // Each draft id is paired with its revision as a tuple per artifact: validation
            // setting, two extraction settings, customize utility and parameter file. Null ids or
            // revisions pass through unchanged, and the exporter decides how to treat them.
            var revisionSet = await this._configurationFileExporter.GetRevisions(
                configurationId,
                (validationSettingDraftId, validationSettingDraftRevision),
                (extractionSettingDraftIdForFirstModel, extractionSettingDraftRevisionForFirstModel),
                (extractionSettingDraftIdForSecondModel, extractionSettingDraftRevisionForSecondModel),
                (customizeUtilityDraftId, customizeUtilityDraftRevision),
                (parameterFileDraftId, parameterFileDraftRevision));

            // A null revision set is reported as 404; any other value is returned as it is.
            if (revisionSet == null)
            {
                return this.NotFound();
            }

            return this.Ok(revisionSet);
        }

        /// <summary>
        /// 設定の検索条件を含むファイルをエクスポートする。
        /// クエリパラメタで指定する世代番号の組み合わせに従う。
        /// </summary>
        /// <param name="configurationId">設定ID。</param>
        /// <param name="validationSettingVersion">バリデーション設定世代番号。</param>
        /// <param name="firstModelExtractionSettingVersion">抽出条件設定世代番号(モデル0)。</param>
        /// <param name="secondModelExtractionSettingVersion">抽出条件設定世代番号(モデル1)。</param>
        /// <param name="customizeUtilityVersion">カスタマイズ用ユーティリティ世代番号。</param>
        /// <param name="parameterFileVersion">パラメタファイル世代番号。</param>
        /// <returns>FileStreamResult。</returns>
        [Route("export/{configurationId}")]
        [HttpGet]
        [ProducesResponseType(typeof(FileStreamResult), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Export(
            [FromRoute] Guid configurationId,
            [FromQuery] int? validationSettingVersion,
            [FromQuery] int? firstModelExtractionSettingVersion,
            [FromQuery] int? secondModelExtractionSettingVersion,
            [FromQuery] int? customizeUtilityVersion,
            [FromQuery] int? parameterFileVersion)
        {
            // The try block covers both the exporter call and building the file result, so any
            // exception thrown there becomes 400 instead of propagating.
            try
            {
                // Each version is an optional integer from the query string, passed in order:
                // validation, first model, second model, customize utility, parameter file. What a
                // null version means is decided inside the exporter.
                var result = await this._configurationFileExporter.Export(
                    configurationId,
                    validationSettingVersion,
                    firstModelExtractionSettingVersion,
                    secondModelExtractionSettingVersion,
                    customizeUtilityVersion,
                    parameterFileVersion);

                // A null result (404) is kept separate from an exception (400) so callers can tell
                // "no such configuration or version" apart from a failed export.
                if (result == null)
                {
                    return this.NotFound();
                }

                // The client always receives the archive under the fixed name customize.zip with a
                // zip content type, whatever configuration or versions were asked for.
                return this.File(result, "application/zip", "customize.zip");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, with no stack trace, and the 400 response
                // carries no body, so the cause is visible only in the log.
                this._logger.LogError("Failed to export configuration: {Message}", ex.Message);
                return this.BadRequest();
            }
        }

        /// <summary>
        /// ドラフトの設定の検索条件を含むファイルをエクスポートする。
        /// クエリパラメタで指定されるドラフトの最終リビジョンを使用する。
        /// </summary>
        /// <param name="configurationId">設定ID。</param>
        /// <param name="validationSettingDraftId">バリデーション設定ドラフトID。</param>
        /// <param name="extractionSettingDraftIdForFirstModel">抽出条件設定ドラフトID(モデル0)。</param>
        /// <param name="extractionSettingDraftIdForSecondModel">抽出条件設定ドラフトID(モデル1)。</param>
        /// <param name="customizeUtilityDraftId">カスタマイズ用ユーティリティドラフトID。</param>
        /// <param name="parameterFileDraftId">パラメタファイルドラフトID。</param>
        /// <param name="validationSettingDraftRevision">バリデーション設定ドラフトのrevision。</param>
        /// <param name="extractionSettingDraftRevisionForFirstModel">抽出条件設定ドラフトのrevision(モデル0)。</param>
        /// <param name="extractionSettingDraftRevisionForSecondModel">抽出条件設定ドラフトのrevision(モデル1)。</param>
        /// <param name="customizeUtilityDraftRevision">カスタマイズ用ユーティリティドラフトのrevision。</param>
        /// <param name="parameterFileDraftRevision">パラメタファイルドラフトのrevision。</param>
        /// <returns>FileStreamResult。</returns>
        [Route("draft/export/{configurationId}")]
        [HttpGet]
        [ProducesResponseType(typeof(FileStreamResult), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> ExportDraft(
            [FromRoute] Guid configurationId,
            [FromQuery] Guid? validationSettingDraftId,
            [FromQuery] Guid? extractionSettingDraftIdForFirstModel,
            [FromQuery] Guid? extractionSettingDraftIdForSecondModel,
            [FromQuery] Guid? customizeUtilityDraftId,
            [FromQuery] Guid? parameterFileDraftId,
            [FromQuery] int? validationSettingDraftRevision,
            [FromQuery] int? extractionSettingDraftRevisionForFirstModel,
            [FromQuery] int? extractionSettingDraftRevisionForSecondModel,
            [FromQuery] int? customizeUtilityDraftRevision,
            [FromQuery] int? parameterFileDraftRevision)
        {
            // Same shape as Export: the try block turns any exception during the draft export into
            // a logged message and a 400 response.
            try
            {
                // Draft ids and revisions are paired per artifact in the same order as
                // GetRevision, so the two endpoints resolve drafts the same way.
                var result = await this._configurationFileExporter.ExportDraft(
                    configurationId,
                    (validationSettingDraftId, validationSettingDraftRevision),
                    (extractionSettingDraftIdForFirstModel, extractionSettingDraftRevisionForFirstModel),
                    (extractionSettingDraftIdForSecondModel, extractionSettingDraftRevisionForSecondModel),
                    (customizeUtilityDraftId, customizeUtilityDraftRevision),
                    (parameterFileDraftId, parameterFileDraftRevision));

                // A null from the exporter means the drafts could not be resolved, and this
                // returns 404.
                if (result == null)
                {
                    return this.NotFound();
                }

                // Draft exports are downloaded under the same customize.zip name as versioned
                // exports.
                return this.File(result, "application/zip", "customize.zip");
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to export configuration: {Message}", ex.Message);
                return this.BadRequest();
            }
        }

        /// <summary>
        /// ドラフトのカスタマイズ用ユーティリティをエクスポートする。
        /// クエリパラメタで指定されるドラフトの最終リビジョンを使用する。
        /// </summary>
        /// <param name="configurationId">設定ID。</param>
        /// <param name="customizeUtilityDraftId">カスタマイズ用ユーティリティドラフトID。</param>
        /// <param name="customizeUtilityDraftRevision">カスタマイズ用ユーティリティドラフトのrevision。</param>
        /// <returns>FileStreamResult。</returns>
        [Route("draft/exportCustomizeUtility/{configurationId}")]
        [HttpGet]
        [ProducesResponseType(typeof(FileStreamResult), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> ExportCustomizeUtility(
            [FromRoute] Guid configurationId,
            [FromQuery] Guid? customizeUtilityDraftId,
            [FromQuery] int? customizeUtilityDraftRevision)
        {
            // The try block covers the single-artifact export, and any exception becomes a logged
            // message and a 400 response.
            try
            {
                // Only the customize utility's (draft id, revision) pair is passed; the other
                // artifacts play no part in this export.
                var result = await this._configurationFileExporter.ExportCustomizeUtility(
                    configurationId,
                    (customizeUtilityDraftId, customizeUtilityDraftRevision));

                // A null result, when the draft or revision is not found, is returned as 404.
                if (result == null)
                {
                    return this.NotFound();
                }

                // The single file is sent as a generic binary stream named customize_utility.rb,
                // not as an archive.
                return this.File(result, "application/octet-stream", "customize_utility.rb");
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to export configuration: {Message}", ex.Message);
                return this.BadRequest();
            }
        }

        /// <summary>
        /// 設定をインポートする。
        /// </summary>
        /// <param name="file">CSVファイル。</param>
        /// <param name="name">設定ファイル名。</param>
        /// <param name="comment">コメント。</param>
        /// <returns>バリデーション設定。</returns>
        [Route("import")]
        [HttpPost]
        [ProducesResponseType(typeof(IEnumerable<ValidationConfiguration>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UploadCutomizeTable(IFormFile file, [FromQuery] string name, [FromQuery] string comment)
        {
            // The import runs in two steps: this command builds a configuration from the uploaded
            // file, name and comment, and its ValidationSettingId then keys the draft created
            // next. Neither send passes the ApplicationStopping token that the other commands use.
            var configuration = await this._commandDispatcher.Send<ImportSettingCommand, ValidationConfiguration>(
                new ImportSettingCommand(file, name, comment));

            // Creates the draft that will hold edits for the imported configuration's validation
            // setting.
            var result = await this._commandDispatcher.Send<CreateValidationSettingDraftCommand, NewDraftCommandResult<Draft>>(
                new CreateValidationSettingDraftCommand()
                {
                    Id = configuration.ValidationSettingId,
                });

            // A null draft result gives 400; this method does not reverse the import dispatched
            // just before it.
            if (result == null)
            {
                return this.BadRequest();
            }

            // Attaches the new draft to the returned configuration, so one response holds both the
            // configuration and the draft the client edits next.
            configuration.ValidationSettingDraft = result.CommandResult;

            return this.Ok(configuration);
        }

        /// <summary>
        /// 設定ファイルをインポートする。
        /// </summary>
        /// <param name="customizeTable">CVテーブルファイル。</param>
        /// <param name="parameterFile">パラメタファイル。</param>
        /// <returns>バリデーション設定。</returns>
        [Route("importFiles")]
        [HttpPost]
        [ProducesResponseType(typeof(IEnumerable<ValidationConfiguration>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UploadSettingFiles(IFormFile customizeTable, IFormFile parameterFile)
        {
            // The using declarations keep both upload streams open until the method returns, so
            // they stay readable through the awaited import and are disposed afterwards.
            using var customizeTableStream = customizeTable.OpenReadStream();
            using var parameterFileStream = parameterFile.OpenReadStream();

            // This endpoint takes no name or comment, so empty strings are passed for both.
            var configuration = await this._commandDispatcher.Send<ImportSettingFilesCommand, ValidationConfiguration>(
                new ImportSettingFilesCommand(customizeTableStream, parameterFileStream, string.Empty, string.Empty));

            // Same follow-up as the CSV import: a draft is created for the new configuration's
            // validation setting.
            var result = await this._commandDispatcher.Send<CreateValidationSettingDraftCommand, NewDraftCommandResult<Draft>>(
                new CreateValidationSettingDraftCommand()
                {
                    Id = configuration.ValidationSettingId,
                });

            // A null draft result yields 400; the configuration imported by the previous command
            // is left in place.
            if (result == null)
            {
                return this.BadRequest();
            }

            // The created draft is attached so the client receives the configuration together with
            // its draft.
            configuration.ValidationSettingDraft = result.CommandResult;

            return this.Ok(configuration);
        }

        /// <summary>
        /// ドラフト作成。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>ドラフト。</returns>
        [Route("validation/draft")]
        [HttpPost]
        [ProducesResponseType(typeof(Draft), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> CreateValidationSettingDraft([FromBody] CreateValidationSettingDraftCommand command)
        {
            // The client supplies the command body directly, unlike the import endpoints, which
            // build it from the imported configuration's id.
            var result = await this._commandDispatcher.Send<CreateValidationSettingDraftCommand, NewDraftCommandResult<Draft>>(command, this._lifetime.ApplicationStopping);

            // A null result from the handler is reported as 404.
            if (result == null)
            {
                return this.NotFound();
            }

            return this.Ok(result.CommandResult);
        }

        /// <summary>
        /// 版ドラフト取得。
        /// </summary>
        /// <param name="masterId">マスターID。</param>
        /// <param name="version">版番号。</param>
        /// <returns>ドラフト。</returns>
        [Route("validation/{masterId}/versions/{version}")]
        [HttpGet]
        [ProducesResponseType(typeof(Draft), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetValidationSettingFixedVersion([FromRoute] Guid masterId, [FromRoute] int version)
        {
            // Looks up the draft for a fixed version number of the given master; if none exists
            // the query gives null and the endpoint returns 404.
            var result = await this._validationSettingQueries.GetDraftOfSpecifiedVersion(masterId, version);

            if (result == null)
            {
                return this.NotFound();
            }

            return this.Ok(result);
        }

        /// <summary>
        /// ドラフトの状態を返す。
        /// CurrentSequenceを取得するために用いる。
        /// </summary>
        /// <param name="id">ドラフトID。</param>
        /// <returns>ドラフト。</returns>
        [Route("draft/{id}")]
        [HttpGet]
        [ProducesResponseType(typeof(Draft), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetDraftState([FromRoute] Guid id)
        {
            // FindAsync looks the draft up by primary key in the context; the entity is wrapped in
            // the Draft DTO before it is returned.
            var draft = await this._context.Drafts.FindAsync(id);

            if (draft == null)
            {
                return this.NotFound();
            }

            // Clients read CurrentSequence from this DTO; the event endpoints below compare
            // against the same value.
            return this.Ok(new Draft(draft));
        }

        /// <summary>
        /// ドラフトに新しいリビジョンを追加する。
        /// </summary>
        /// <param name="id">ドラフトID。</param>
        /// <returns>ドラフト。</returns>
        [Route("draft/{id}/revision")]
        [HttpPut]
        [ProducesResponseType(typeof(Draft), 200)]
        public async Task<ActionResult> AddNewRevision([FromRoute] Guid id)
        {
            // The route id becomes the DraftId, and the request has no body.
            var command = new AddNewRevisionCommand()
            {
                DraftId = id,
            };

            // The handler returns the domain draft entity, which is converted to the API Draft DTO
            // for the response.
            var draft = await this._commandDispatcher.Send<AddNewRevisionCommand, Domain.DraftAggregate.Draft>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new Draft(draft));
        }

        /// <summary>
        /// ドラフトを保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存結果。</returns>
        [Route("draft/fix")]
        [HttpPut]
        [ProducesResponseType(typeof(SaveDraftResult), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveValidationSetting([FromBody] SaveValidationSettingDraftCommand command)
        {
            // The dispatcher wraps the outcome in NewDraftCommandResult, and only its
            // CommandResult payload is sent to the client.
            var result = await this._commandDispatcher.Send<SaveValidationSettingDraftCommand, NewDraftCommandResult<SaveDraftResult>>(command, this._lifetime.ApplicationStopping);

            return this.Ok(result.CommandResult);
        }

        /// <summary>
        /// ドラフトに紐づく型設定一覧を返す。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <returns>型設定一覧。</returns>
        [Route("validation/draft/{draftId}/types")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ElementTypeSetting>), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetValidationTypeSettings([FromRoute] Guid draftId, [FromQuery] int? revision)
        {
            // A null revision is passed through, meaning the latest revision according to the
            // parameter doc.
            var settings = await this._snapshotQueries.SearchElementTypeSettingSnapshot(draftId, revision);

            // Both a null result and an empty list are reported as 404, so a draft with no type
            // settings cannot be told apart from an unknown draft.
            if (settings == null || !settings.Any())
            {
                return this.NotFound();
            }

            // Each domain snapshot is mapped to the ElementTypeSetting DTO; the Select is deferred
            // and runs while the response is serialized.
            return Ok(settings.Select(x => new ElementTypeSetting(x)));
        }

        /// <summary>
        /// 型設定を保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存した型設定。</returns>
        [Route("validation/draft/types")]
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveValidationTypeSetting([FromBody] SaveValidationTypeSettingCommand command)
        {
            // The saved domain aggregate comes back from the handler and is mapped to the API DTO.
            var result = await this._commandDispatcher.Send<SaveValidationTypeSettingCommand, Domain.ElementTypeSettingAggregate.ElementTypeSetting>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new ElementTypeSetting(result));
        }

        /// <summary>
        /// ドラフトに紐づくマッピング定義設定一覧を返す。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <param name="typeKey">型キー。</param>
        /// <param name="propertyKey">プロパティキー。指定が無い場合は指定した型の全てのプロパティを返す。</param>
        /// <returns>マッピング定義設定一覧。</returns>
        [Route("validation/draft/{draftId}/mappingSettings")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<MappingSetting>), 200)]
        [ProducesResponseType(typeof(MappingSetting), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetMappingSettings([FromRoute] Guid draftId, [FromQuery] int? revision, [FromQuery] string typeKey, [FromQuery] string propertyKey)
        {
            // typeKey is required in both modes below; null, empty or whitespace-only values are
            // rejected with a 400 and a message.
            if (string.IsNullOrWhiteSpace(typeKey))
            {
                return this.BadRequest("typeKey is required.");
            }

            // Without propertyKey every mapping setting of the type is listed, for example typeKey
            // "T" alone; with propertyKey "p" a single setting is looked up and returned on its
            // own, not as a list.
            if (string.IsNullOrWhiteSpace(propertyKey))
            {
                // Search returns all mapping snapshots of the type at the given revision, or at
                // the latest one when revision is null.
                var settings = await this._snapshotQueries.SearchMappingSettingSnapshot(draftId, revision, typeKey);

                // A null or empty result gives 404, so there is no empty-list 200 response in list
                // mode.
                if (settings == null || !settings.Any())
                {
                    return this.NotFound();
                }

                return Ok(settings.Select(x => new MappingSetting(x)));
            }
            else
            {
                // Single lookup by type and property; a null result means that property has no
                // mapping setting.
                var setting = await this._snapshotQueries.FindMappingSettingSnapshot(draftId, revision, typeKey, propertyKey);

                if (setting == null)
                {
                    return this.NotFound();
                }

                // Single mode returns one MappingSetting object instead of a one-element array.
                return this.Ok(new MappingSetting(setting));
            }
        }

        /// <summary>
        /// ドラフトに紐づく、指定された型の、有効なマッピング定義設定を処理するロジックのスニペット一覧を取得する。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <param name="typeKey">型キー。</param>
        /// <returns>ロジックのスニペット一覧。</returns>
        [Route("validation/draft/{draftId}/mappingSettingLogicSnippets")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<LogicSnippet>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetMappingSettingLogicSnippets([FromRoute] Guid draftId, [FromQuery] int? revision, [FromQuery] string typeKey)
        {
            // The typeKey check comes first, so the snapshot query never runs without a type.
            if (string.IsNullOrWhiteSpace(typeKey))
            {
                return this.BadRequest("typeKey is required.");
            }

            // Snippets from DefinedLogic and RawSnippet settings are added inside the loop and
            // Default ones only afterwards, so in the response all default-logic snippets come
            // last, whatever order the settings had.
            var snippets = new List<LogicSnippet>();

            // 型に紐づくマッピング定義取得。
            var settings = await this._snapshotQueries.SearchMappingSettingSnapshot(draftId, revision, typeKey);

            // Only enabled settings produce snippets. This sequence is deferred and is enumerated
            // twice: once by the loop and once for the default-logic pass.
            var enabledSettings = settings
                                        .Where(x => x.IsEnabled);

            // 処理対象ロジックの取り出し。ロジックモードで取り出し方が異なる。
            foreach (var setting in enabledSettings)
            {
                // Default-mode settings are skipped here so that their shared default logics can
                // be loaded in one query per request instead of one per setting.
                if (setting.Logic.Mode == Domain.Common.LogicSettingMode.Default.Id)
                {
                    // 一旦、飛ばしておく。
                    // あとで既定のロジックを使っているものをまとめて処理する。
                }
                else if (setting.Logic.Mode == Domain.Common.LogicSettingMode.DefinedLogic.Id)
                {
                    // 画面入力ロジック。
                    // DBから作成済みのロジックをIDに基づいて取り出す。
                    var logic = this._context.Logics.FirstOrDefault(x => x.Id == setting.Logic.LogicId);
                    // The setting's parameters become (Name, Value) tuples, which Serialize takes
                    // for the stored logic identified by setting.Logic.LogicId.
                    var parameters = setting.Logic.Parameters.Select(x => (x.Name, x.Value));

                    // Only the Logic text of the serialization result is kept for the snippet.
                    var logicString = logic.Serialize(parameters, false, true).Logic;

                    // Each snippet is keyed by the property it processes, so the client can match
                    // it back to its mapping setting.
                    snippets.Add(new LogicSnippet(setting.PropertyKey, logicString));
                }
                else if (setting.Logic.Mode == Domain.Common.LogicSettingMode.RawSnippet.Id)
                {
                    // Rawスニペットの場合は、保存されているスニペット文字列を取り出せばよい。
                    snippets.Add(new LogicSnippet(setting.PropertyKey, setting.Logic.RawSnippet));
                }
                else
                {
                    // ここには来ない。
                    throw new Exception();
                }
            }

            // 処理対象ロジックの内、「既定のロジックを使用する」が選択されているものを取り出す。
            var usingDefaultLogic = enabledSettings
                .Where(x => x.Logic.Mode == Domain.Common.LogicSettingMode.Default.Id);

            // Collects the distinct target types used by default-mode settings; three settings
            // with target types 1, 1 and 2 give the set {1, 2}.
            var targetTypes = new HashSet<int>(usingDefaultLogic.Select(x => x.Logic.TargetType));

            // Default logics are loaded with ToList before the Category and TargetType filter, so
            // that filter runs in memory. ToDictionary keys by target type id, so two default
            // Score logics with the same target type make it throw. Default logics are serialized
            // with null parameters.
            var defaultLogics = this._context.Logics
                .Where(x => x.IsDefault)
                .ToList()
                .Where(x => x.Category == Domain.LogicAggregate.LogicCategory.Score
                    && targetTypes.Contains(x.TargetType.Id))
                .ToDictionary(x => x.TargetType.Id, x => x.Serialize(null, false, true).Logic);

            // Each default-mode setting takes the serialized default logic of its target type; a
            // setting with TargetType 2 reads defaultLogics[2], and a target type with no default
            // Score logic makes the indexer throw KeyNotFoundException.
            snippets.AddRange(
                usingDefaultLogic
                    .Select(x => new LogicSnippet(x.PropertyKey, defaultLogics[x.Logic.TargetType])));

            // The combined list is returned even when empty; unlike the other read endpoints this
            // one has no 404 branch.
            return this.Ok(snippets);
        }

        /// <summary>
        /// マッピング定義設定を保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存したマッピング定義設定。</returns>
        [Route("validation/draft/mappingSettings")]
        [HttpPut]
        [ProducesResponseType(typeof(MappingSetting), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveMappingSetting([FromBody] SaveMappingSettingCommand command)
        {
            // The handler returns the saved domain aggregate, which is mapped to the API DTO.
            var result = await this._commandDispatcher.Send<SaveMappingSettingCommand, Domain.MappingSettingAggregate.MappingSetting>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new MappingSetting(result));
        }

        /// <summary>
        /// 複数のマッピング定義設定を無効化する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>更新したマッピング定義設定一覧。</returns>
        [Route("validation/draft/mappingSettings/disable")]
        [HttpPut]
        [ProducesResponseType(typeof(IEnumerable<MappingSetting>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> DisableMultipleMappingSettings([FromBody] DisableMultipleMappingSettingCommand command)
        {
            // All mapping settings named in the command are disabled in one command, and every
            // updated setting is returned.
            var results = await this._commandDispatcher.Send<DisableMultipleMappingSettingCommand, IEnumerable<Domain.MappingSettingAggregate.MappingSetting>>(command, this._lifetime.ApplicationStopping);

            // Each updated aggregate is mapped to a MappingSetting DTO as the response is
            // serialized.
            return this.Ok(results.Select(x => new MappingSetting(x)));
        }

        /// <summary>
        /// 複数のマッピング定義設定を有効化する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>更新したマッピング定義設定一覧。</returns>
        [Route("validation/draft/mappingSettings/enable")]
        [HttpPut]
        [ProducesResponseType(typeof(IEnumerable<MappingSetting>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> EableMultipleMappingSettings([FromBody] EnableMultipleMappingSettingCommand command)
        {
            // Mirror of the disable endpoint; the handler returns each setting it enabled.
            var results = await this._commandDispatcher.Send<EnableMultipleMappingSettingCommand, IEnumerable<Domain.MappingSettingAggregate.MappingSetting>>(command, this._lifetime.ApplicationStopping);

            return this.Ok(results.Select(x => new MappingSetting(x)));
        }

        /// <summary>
        /// ドラフトに紐づくグルーピング設定一覧を返す。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <param name="typeKey">型キー。</param>
        /// <param name="propertyKey">プロパティキー。指定が無い場合は指定した型の全てのプロパティを返す。</param>
        /// <returns>グルーピング設定一覧。</returns>
        [Route("validation/draft/{draftId}/groupingSettings")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<GroupingSetting>), 200)]
        [ProducesResponseType(typeof(GroupingSetting), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetGroupingSetting(
            [FromRoute] Guid draftId,
            [FromQuery] int? revision,
            [FromQuery] string typeKey,
            [FromQuery] string propertyKey)
        {
            // Same required-typeKey rule as the mapping endpoint: a whitespace-only value is
            // treated as missing and answered with 400.
            if (string.IsNullOrWhiteSpace(typeKey))
            {
                return this.BadRequest("typeKey is required.");
            }

            // Without propertyKey every grouping setting of the type is listed; with it one
            // setting is returned as a single object.
            if (string.IsNullOrWhiteSpace(propertyKey))
            {
                // The revision is passed through unchanged; null means the latest revision.
                var settings = await this._snapshotQueries.SearchGroupingSettingSnapshot(draftId, revision, typeKey);

                if (settings == null || !settings.Any())
                {
                    return this.NotFound();
                }

                return Ok(settings.Select(x => new GroupingSetting(x)));
            }
            else
            {
                // A single lookup by type and property; not found gives 404.
                var setting = await this._snapshotQueries.FindGroupingSettingSnapshot(draftId, revision, typeKey, propertyKey);

                if (setting == null)
                {
                    return this.NotFound();
                }

                return Ok(new GroupingSetting(setting));
            }
        }

        /// <summary>
        /// グルーピング設定を保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存したグルーピング設定。</returns>
        [Route("validation/draft/groupingSettings")]
        [HttpPut]
        [ProducesResponseType(typeof(GroupingSetting), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveGroupingSetting([FromBody] SaveGroupingSettingCommand command)
        {
            // The saved grouping aggregate returned by the handler is mapped to the API DTO.
            var result = await this._commandDispatcher.Send<SaveGroupingSettingCommand, Domain.GroupingSettingAggregate.GroupingSetting>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new GroupingSetting(result));
        }

        /// <summary>
        /// ドラフトに紐づく比較判定設定一覧を返す。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <param name="typeKey">型キー。</param>
        /// <param name="propertyKey">プロパティキー。指定が無い場合は指定した型の全てのプロパティを返す。</param>
        /// <returns>比較判定設定一覧。</returns>
        [Route("validation/draft/{draftId}/comparingSettings")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ComparingSetting>), 200)]
        [ProducesResponseType(typeof(ComparingSetting), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetComparingSetting(
            [FromRoute] Guid draftId,
            [FromQuery] int? revision,
            [FromQuery] string typeKey,
            [FromQuery] string propertyKey)
        {
            // typeKey is required here as well; a blank value returns 400 before any query runs.
            if (string.IsNullOrWhiteSpace(typeKey))
            {
                return this.BadRequest("typeKey is required.");
            }

            // A blank propertyKey selects list mode; otherwise one comparing setting is looked up
            // and returned as a single object.
            if (string.IsNullOrWhiteSpace(propertyKey))
            {
                // A null or empty search result gives 404 below, so an empty list is never
                // returned.
                var settings = await this._snapshotQueries.SearchComparingSettingSnapshot(draftId, revision, typeKey);

                if (settings == null || !settings.Any())
                {
                    return this.NotFound();
                }

                return Ok(settings.Select(x => new ComparingSetting(x)));
            }
            else
            {
                // Single lookup for one property; a null result gives 404.
                var setting = await this._snapshotQueries.FindComparingSettingSnapshot(draftId, revision, typeKey, propertyKey);

                if (setting == null)
                {
                    return this.NotFound();
                }

                return Ok(new ComparingSetting(setting));
            }
        }

        /// <summary>
        /// 比較判定設定を保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存した比較判定設定。</returns>
        [Route("validation/draft/comparingSettings")]
        [HttpPut]
        [ProducesResponseType(typeof(ComparingSetting), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveComparingSetting([FromBody] SaveComparingSettingCommand command)
        {
            // The handler returns the saved comparing aggregate, which is mapped to the response
            // DTO.
            var result = await this._commandDispatcher.Send<SaveComparingSettingCommand, Domain.ComparingSettingAggregate.ComparingSetting>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new ComparingSetting(result));
        }

        /// <summary>
        /// 複数の比較判定設定を無効化する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>更新した比較判定設定一覧。</returns>
        [Route("validation/draft/comparingSettings/disable")]
        [HttpPut]
        [ProducesResponseType(typeof(IEnumerable<ComparingSetting>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> DisableMultipleComparingSettings([FromBody] DisableMultipleComparingSettingCommand command)
        {
            // Disables several comparing settings in one command and returns every setting it
            // updated.
            var results = await this._commandDispatcher.Send<DisableMultipleComparingSettingCommand, IEnumerable<Domain.ComparingSettingAggregate.ComparingSetting>>(command, this._lifetime.ApplicationStopping);

            return this.Ok(results.Select(x => new ComparingSetting(x)));
        }

        /// <summary>
        /// 複数の比較判定設定を有効化する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>更新した比較判定設定一覧。</returns>
        [Route("validation/draft/comparingSettings/enable")]
        [HttpPut]
        [ProducesResponseType(typeof(IEnumerable<ComparingSetting>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> EnableMultipleComparingSettings([FromBody] EnableMultipleComparingSettingCommand command)
        {
            // Mirror of the disable endpoint; each enabled setting is mapped to a DTO in the
            // response.
            var results = await this._commandDispatcher.Send<EnableMultipleComparingSettingCommand, IEnumerable<Domain.ComparingSettingAggregate.ComparingSetting>>(command, this._lifetime.ApplicationStopping);

            return this.Ok(results.Select(x => new ComparingSetting(x)));
        }

        /// <summary>
        /// ドラフトに紐づくカテゴリ判定基準絞込設定一覧を返す。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <param name="revision">ドラフトのリビジョン番号。指定が無い場合は最新のリビジョン。</param>
        /// <returns>カテゴリ判定基準絞込設定一覧。</returns>
        [Route("validation/draft/{draftId}/categoryComparisonFilters")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<CategoryComparisonFilter>), 200)]
        [ProducesResponseType(typeof(CategoryComparisonFilter), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetCategoryComparisonFilter(
            [FromRoute] Guid draftId,
            [FromQuery] int? revision)
        {
            // Filters are scoped by draft and revision only, with no typeKey, unlike the mapping,
            // grouping and comparing reads.
            var filters = await this._snapshotQueries.SearchCategoryComparisonFilterSnapshot(draftId, revision);

            // Null or empty results give 404.
            if (filters == null || !filters.Any())
            {
                return this.NotFound();
            }

            return Ok(filters.Select(x => new CategoryComparisonFilter(x)));
        }

        /// <summary>
        /// カテゴリ判定基準絞込設定を保存する。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>保存したカテゴリ判定基準絞込設定。</returns>
        [Route("validation/draft/categoryComparisonFilters")]
        [HttpPut]
        [ProducesResponseType(typeof(CategoryComparisonFilter), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveCategoryComparisonFilter([FromBody] SaveCategoryComparisonFilterCommand command)
        {
            // The handler returns the saved filter aggregate, which is mapped to the API DTO.
            var result = await this._commandDispatcher.Send<SaveCategoryComparisonFilterCommand, Domain.CategoryComparisonFilterAggregate.CategoryComparisonFilter>(command, this._lifetime.ApplicationStopping);

            return this.Ok(new CategoryComparisonFilter(result));
        }

        /// <summary>
        /// ドラフトの現在のイベントを取得する。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <returns>イベント。</returns>
        [Route("events/{draftId}/currentEvent")]
        [HttpGet]
        [ProducesResponseType(typeof(Event), 200)]
        [ProducesResponseType(404)]
        public ActionResult GetCurrentEventSequence([FromRoute] Guid draftId)
        {
            // A synchronous primary-key lookup; an unknown draft gives 404 before the events are
            // queried.
            var draft = this._context.Drafts.Find(draftId);

            if (draft == null)
            {
                return this.NotFound();
            }

            // The current event is the one whose Sequence equals the draft's CurrentSequence. It
            // is returned as loaded from the context, without the Event DTO wrapper the list
            // endpoints use.
            var evt = this._context.Events.FirstOrDefault(x => x.DraftId == draftId && x.Sequence == draft.CurrentSequence);

            // A draft whose CurrentSequence matches no stored event, for example 0, gives 404.
            if (evt == null)
            {
                return this.NotFound();
            }

            return this.Ok(evt);
        }

        /// <summary>
        /// アンドゥ可能なイベントのリストを取得する。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <returns>イベント一覧。</returns>
        [Route("events/{draftId}/undoable")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Event>), 200)]
        [ProducesResponseType(404)]
        public ActionResult GetUndoableEvents([FromRoute] Guid draftId)
        {
            var draft = this._context.Drafts.Find(draftId);

            if (draft == null)
            {
                return this.NotFound();
            }

            // The sequence is copied into a local so the query compares against a plain value.
            var currentSequence = draft.CurrentSequence;
            // Undoable events run from CurrentSequence down to sequence 2, newest first: with
            // CurrentSequence 5 this gives 5, 4, 3, 2. Sequence 1 is never undoable, and with
            // CurrentSequence 1 or 0 the list is empty but the status is still 200.
            var evts = this._context.Events
                .Where(x => x.DraftId == draftId && x.Sequence <= currentSequence && x.Sequence > 1)
                .OrderByDescending(x => x.Sequence);

            // The query is deferred and runs against the context while the response is serialized;
            // each event is wrapped in the Event DTO.
            return this.Ok(evts.Select(x => new Event(x)));
        }

        /// <summary>
        /// リドゥ可能なイベントのリストを取得する。
        /// </summary>
        /// <param name="draftId">ドラフトID。</param>
        /// <returns>イベント一覧。</returns>
        [Route("events/{draftId}/redoable")]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Event>), 200)]
        [ProducesResponseType(404)]
        public ActionResult GetRedoableEvents([FromRoute] Guid draftId)
        {
            var draft = this._context.Drafts.Find(draftId);

            if (draft == null)
            {
                return this.NotFound();
            }

            // The same CurrentSequence is used as the split point, so the undoable and redoable
            // lists never share an event.
            var currentSequence = draft.CurrentSequence;
            // Redoable events are those after CurrentSequence, oldest first: with CurrentSequence
            // 3 and events 1 to 6 this gives 4, 5, 6. When CurrentSequence is 0 the condition
            // excludes every event, so the list is empty.
            var evts = this._context.Events
                .Where(x => x.DraftId == draftId && currentSequence != 0 && currentSequence < x.Sequence)
                .OrderBy(x => x.Sequence);

            // Each event is wrapped in the Event DTO while the response is serialized.
            return this.Ok(evts.Select(x => new Event(x)));
        }

        /// <summary>
        /// アンドゥを行う。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>実行リザルト。</returns>
        [Route("validation/draft/undo")]
        [HttpPut]
        [ProducesResponseType(typeof(UndoRedoResult), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UndoEvent([FromBody] UndoCommand command)
        {
            // The handler's UndoRedoResult is returned unchanged; clients can re-read the draft or
            // the current event afterwards to see the moved CurrentSequence.
            var result = await this._commandDispatcher.Send<UndoCommand, UndoRedoResult>(command, this._lifetime.ApplicationStopping);

            return this.Ok(result);
        }

        /// <summary>
        /// リドゥを行う。
        /// </summary>
        /// <param name="command">コマンド。</param>
        /// <returns>実行リザルト。</returns>
        [Route("validation/draft/redo")]
        [HttpPut]
        [ProducesResponseType(typeof(UndoRedoResult), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> RedoEvent([FromBody] RedoCommand command)
        {
            // The redo command goes through the same dispatcher path as undo, with the shutdown
            // token, and its result is returned as it is.
            var result = await this._commandDispatcher.Send<RedoCommand, UndoRedoResult>(command, this._lifetime.ApplicationStopping);

            return this.Ok(result);
        }
    }
}
