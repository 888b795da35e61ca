/*
 * Attaches a preview to an existing preview master and returns that master with the configurator
 * file the preview uses. Handle loads the master by id, then gets a configurator file in one of
 * two ways: it loads a stored one by id, or it imports the supplied preview and grouping data
 * through the preview data handler. It records the setting configuration id, four draft id and
 * revision pairs and the configurator file on the master through AddPreview. It then saves through
 * the repository's unit of work, and only after that builds the configurator file's query model on
 * the context's database connection.
 */
using LorreVex.Report.API.Application.GroupingResultData;
using LorreVex.Report.API.Application.PreviewData;
using LorreVex.Report.API.Queries;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Infrastructure;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVex.Report.API.Application.Commands
{
    /// Represents data of command
    public class AddPreviewCommand
    {
        /// <summary>
        /// Handle throws KeyNotFoundException when the repository returns null for this id.
        /// </summary>
        public Guid PreviewMasterId { get; set; }

        /// <summary>
        /// Read only on the import path, where it is passed to Import together with
        /// GroupingResultData.
        /// </summary>
        public PreviewData.PreviewData PreviewData { get; set; }

        public GroupingResultData.GroupingResultData GroupingResultData { get; set; }

        /// <summary>
        /// Passed to AddPreview unchanged.
        /// </summary>
        public Guid SettingConfigurationId { get; set; }

        /// <summary>
        /// Supplies four draft id and revision pairs: validation, extraction for the first and
        /// second model, and customize utility.
        /// </summary>
        public DTO.DraftRevisionSet DraftRevisionSetData { get; set; }

        /// <summary>
        /// When set, a stored configurator file is reused instead of importing, and a null from
        /// that lookup ends in the same exception as a failed import.
        /// </summary>
        public Guid? ConfiguratorFileId { get; set; }

        /// <summary>
        /// Forwarded only to Import, so it has no effect when an existing configurator file is
        /// reused.
        /// </summary>
        public bool RegardUsingEnfAsCantCompare { get; set; }
    }

    /// <summary>
    /// Represents handler for AddPreviewCommand
    /// </summary>
    public class AddPreviewCommandHandler
        : ICommandHandler<AddPreviewCommand, (PreviewMaster master, ConfiguratorFile configuratorFile)>
    {
        /// <summary>
        /// Used only to get the database connection for CreateQueryModel after the save.
        /// </summary>
        private readonly ReportContext _context;
        private readonly IPreviewDataHandler _previewDataHandler;
        private readonly IPreviewMasterRepository _previewMasterRepository;
        private readonly IConfiguratorFileRepository _configuratorFileRepository;
        private readonly IConfiguratorFileQueries _configuratorFileQueries;
        private readonly ILogger<AddPreviewCommandHandler> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddPreviewCommandHandler"/> class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="previewMasterRepository"></param>
        /// <param name="logger"></param>
        public AddPreviewCommandHandler(
            ReportContext context,
            IPreviewDataHandler previewDataHandler,
            IPreviewMasterRepository previewMasterRepository,
            IConfiguratorFileRepository configuratorFileRepository,
            IConfiguratorFileQueries configuratorFileQueries,
            ILogger<AddPreviewCommandHandler> logger)
        {
            // Every dependency is required, so a missing one fails at construction instead of
            // partway through Handle.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _previewDataHandler = previewDataHandler ?? throw new ArgumentNullException(nameof(previewDataHandler));
            _previewMasterRepository = previewMasterRepository ?? throw new ArgumentNullException(nameof(previewMasterRepository));
            _configuratorFileRepository = configuratorFileRepository ?? throw new ArgumentNullException(nameof(configuratorFileRepository));
            _configuratorFileQueries = configuratorFileQueries ?? throw new ArgumentNullException(nameof(configuratorFileQueries));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Handles the command.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<(PreviewMaster master, ConfiguratorFile configuratorFile)> Handle(AddPreviewCommand request,
            CancellationToken cancellationToken)
        {
            // A missing master fails here, before anything is imported.
            var master = await _previewMasterRepository.GetAsync(request.PreviewMasterId)
                ?? throw new KeyNotFoundException($"Preview master {request.PreviewMasterId} is not found.");

            ConfiguratorFile configuratorFile;
            // The id decides the source of the configurator file: the repository when present, the
            // import handler when absent.
            if (request.ConfiguratorFileId.HasValue)
            {
                configuratorFile = await _configuratorFileRepository.GetAsync(request.ConfiguratorFileId.Value);
            }
            else
            {
                // When ConfiguratorFileId is set, PreviewData and GroupingResultData are ignored
                // entirely.
                configuratorFile = _previewDataHandler.Import(request.PreviewData,
                    request.GroupingResultData, request.RegardUsingEnfAsCantCompare);
            }

            // Covers both branches: a lookup by id that found nothing, or an import that returned
            // null. Either way nothing has been saved yet.
            if (configuratorFile == null)
                throw new Exception("Faild to import preview data");

            // DraftRevisionSetData and each of its four parts must be non-null, otherwise this
            // throws NullReferenceException.
            var configIds = request.DraftRevisionSetData;

            // All eight draft id and revision arguments come from DraftRevisionSetData. The
            // configurator file is whichever instance the branch above produced.
            master.AddPreview(
                settingConfigurationId: request.SettingConfigurationId,
                validationDraftId: configIds.Validation.DraftId,
                validationRevision: configIds.Validation.Revision,
                extractionForFirstModelDraftId: configIds.ExtractionForFirstModel.DraftId,
                extractionForFirstModelRevision: configIds.ExtractionForFirstModel.Revision,
                extractionForSecondModelDraftId: configIds.ExtractionForSecondModel.DraftId,
                extractionForSecondModelRevision: configIds.ExtractionForSecondModel.Revision,
                customizeUtilityDraftId: configIds.CustomizeUtility.DraftId,
                customizeUtilityRevision: configIds.CustomizeUtility.Revision,
                configuratorFile: configuratorFile);

            // The save must come first so that the rows exist before the query model reads them
            // through the same connection.
            await _previewMasterRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);

            // This runs after the commit, so a failure here leaves the preview saved without a
            // query model.
            await _configuratorFileQueries.CreateQueryModel(configuratorFile.Id, _context.Database.GetDbConnection());

            // The configurator file returned is the same instance whose id keyed the query model,
            // whether it was loaded or imported.
            return (master, configuratorFile);
        }

    }
}
