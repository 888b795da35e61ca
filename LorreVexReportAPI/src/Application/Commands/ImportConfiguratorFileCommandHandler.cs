/*
 * Creates a new preview master from uploaded result files. Handle deserializes the validator
 * result stream as camel-case JSON into preview data and, only when a grouping stream is given,
 * deserializes that as well. It imports both into a configurator file and builds a master from the
 * request's name and comment, the CAD ids of the first and second models and that file. It adds
 * and saves the master, then creates the query model keyed by the master's initial data id on the
 * context's connection.
 */
using LorreVex.Report.API.Application.GroupingResultData;
using LorreVex.Report.API.Application.PreviewData;
using LorreVex.Report.API.Queries;
using LorreVex.Report.Domain.ConfiguratorFileAggregate;
using LorreVex.Report.Domain.PreviewMasterAggregate;
using LorreVex.Report.Infrastructure;
using LorreVex.Share.API.Application.Commands;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Utf8Json;
using Utf8Json.Resolvers;

namespace LorreVex.Report.API.Application.Commands
{
    /// Represents data of command
    public class ImportConfiguratorFileCommand
    {
        /// <summary>
        /// Passed with Comment to the new PreviewMaster's constructor.
        /// </summary>
        public string Name { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Required; it is deserialized first with camel-case property names into the preview data.
        /// </summary>
        public Stream ValidatorResultFileData { get; set; }

        /// <summary>
        /// Optional; when null, no grouping data is read and Import receives null.
        /// </summary>
        public Stream GroupingResultFileData { get; set; }

        /// <summary>
        /// Forwarded only to Import.
        /// </summary>
        public bool RegardUsingEnfAsCantCompare { get; set; }
    }

    /// <summary>
    /// Represents handler for ImportConfiguratorFileCommand
    /// </summary>

    public class ImportConfiguratorFileCommandHandler
        : ICommandHandler<ImportConfiguratorFileCommand, PreviewMaster>
    {
        private readonly ReportContext _context;
        private readonly IPreviewDataHandler _previewDataHandler;
        private readonly IPreviewMasterRepository _previewMasterRepository;
        private readonly IConfiguratorFileQueries _configuratorFileQueries;
        private readonly ILogger<ImportConfiguratorFileCommandHandler> _logger;
        /// <summary>
        /// Replaced on every Handle call with a checker built from the file's version string or the
        /// 1.0.0 default.
        /// </summary>
        private VersionChecker _versionChecker;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportConfiguratorFileCommandHandler"/> class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="previewMasterRepository"></param>
        /// <param name="logger"></param>
        public ImportConfiguratorFileCommandHandler(
            ReportContext context,
            IPreviewDataHandler previewDataHandler,
            IPreviewMasterRepository previewMasterRepository,
            IConfiguratorFileQueries configuratorFileQueries,
            ILogger<ImportConfiguratorFileCommandHandler> logger)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _previewDataHandler = previewDataHandler ?? throw new ArgumentNullException(nameof(previewDataHandler));
            _previewMasterRepository = previewMasterRepository ?? throw new ArgumentNullException(nameof(previewMasterRepository));
            _configuratorFileQueries = configuratorFileQueries ?? throw new ArgumentNullException(nameof(configuratorFileQueries));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Handles the command.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<PreviewMaster> Handle(ImportConfiguratorFileCommand request,
            CancellationToken cancellationToken)
        {
            // Deserialization comes before any other step, so malformed JSON throws before a
            // master is built or saved.
            var previewData =
                await Utf8Json.JsonSerializer.DeserializeAsync<PreviewData.PreviewData>(
                        request.ValidatorResultFileData,
                        StandardResolver.CamelCase);

            // A file with no version is treated as 1.0.0.
            var data_version = previewData.version ?? "1.0.0";
            this._versionChecker = new VersionChecker(data_version);

            GroupingResultData.GroupingResultData groupingResultData = null;
            // The grouping file is optional. Without it, null grouping data is passed to Import.
            if (request.GroupingResultFileData != null)
            {
                // Uses the same camel-case resolver as the preview data stream.
                groupingResultData = await Utf8Json.JsonSerializer.DeserializeAsync<GroupingResultData.GroupingResultData>(
                        request.GroupingResultFileData,
                        StandardResolver.CamelCase);
            }


            // Import receives the preview data, the possibly null grouping data and the request's
            // flag.
            var configuratorFile = _previewDataHandler.Import(previewData,
                groupingResultData, request.RegardUsingEnfAsCantCompare);
            // A null import stops the command before any master is added to the repository.
            if (configuratorFile == null)
                throw new Exception("Faild to import preview data");

            // FirstModel.Model and SecondModel.Model must be present, or this throws before
            // anything is saved.
            var master = _previewMasterRepository.Add(
                new PreviewMaster(request.Name, request.Comment,
                previewData.FirstModel.Model.CadId, previewData.SecondModel.Model.CadId, configuratorFile));

            // The save must come first so that the rows exist before CreateQueryModel reads them.
            await _previewMasterRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);

            // The query model is keyed by master.InitialDataId and is read only after the save. A
            // failure here leaves the master saved without a query model.
            await _configuratorFileQueries.CreateQueryModel(master.InitialDataId, _context.Database.GetDbConnection());

            // Returns the instance given back by repository Add, not the constructed object
            // directly.
            return master;
        }

    }
}
