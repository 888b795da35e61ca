/*
 * Runs the report API's batch jobs: each public entry point imports a configurator result file
 * through the command dispatcher, then either writes the preview data as JavaScript cache files
 * into an output directory or hands the imported id to the exporter for report JSON. The
 * constructor opens the database connection and applies migrations before any job runs. Dispose
 * closes that connection, so an instance should be disposed once its jobs finish. Both jobs return
 * 0 on success and 2 when an exception escapes, and the cache job also returns 1 when its input
 * checks fail.
 */
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Utils;
using LorreVex.Report.API.Application;
using LorreVex.Report.API.DTO;
using LorreVex.Report.API.Queries;
using LorreVex.Report.Infrastructure;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using LorreVex.Report.API.Application.Commands;

namespace LorreVex.Report.API.Controllers;

public class BatchController : IDisposable
{
    readonly IConfiguratorFileQueries _queries;
    readonly ICommandDispatcher _commandDispatcher;
    /// <summary>
    /// Opened in the constructor and passed to every preview query, so all reads in a job share
    /// this one connection.
    /// </summary>
    readonly DbConnection _dbConnection;
    readonly ConfiguratorFileExporter _configuratorFileExporter;

    public BatchController(IServiceProvider serviceProvider)
    {
        _queries = serviceProvider.GetRequiredService<IConfiguratorFileQueries>();
        _commandDispatcher = serviceProvider.GetRequiredService<ICommandDispatcher>();

        var reportContext = serviceProvider.GetRequiredService<ReportContext>();
        // The connection is opened before Migrate, so the schema update runs on the connection the
        // queries later reuse; any failure here throws out of the constructor, outside the try
        // blocks of the job methods.
        _dbConnection = reportContext.Database.GetDbConnection();
        _dbConnection.Open();
        reportContext.Database.Migrate();

        // Built from the same service provider, so the exporter resolves its own dependencies
        // rather than sharing the fields above.
        _configuratorFileExporter = new ConfiguratorFileExporter(serviceProvider);
    }

    public void Dispose()
    {
        _dbConnection.Close();
    }

    /// <summary>
    /// Batch処理メイン：プレビュー表示用JSON生成処理
    /// </summary>
    /// <param name="configuratorFilePath">入力ファイルパス</param>
    /// <param name="outputDir">プレビュー用JSON出力先ディレクトリ</param>
    /// <returns>成功のとき 0、失敗のとき 1〜（エラー ID）</returns>
    public async Task<int> CreatePresenterCacheAsync(string configuratorFilePath, string outputDir)
    {
        // Covers the import and every cache write, so any exception becomes return code 2,
        // distinct from the validation failure code 1.
        try
        {
            BatchFuncs.WriteLog($"- CreatePresenterCache start (input: {configuratorFilePath}, outputDir: {outputDir})", true);

            // 入力値チェック
            if (!ValidateBatchOptions(configuratorFilePath, outputDir))
            {
                // Returning here happens before the import, so a bad path or an output directory
                // that cannot be created leaves the database untouched.
                return 1;
            }

            // 1. 取込処理
            var previewMaster = await ImportConfiguratorFileAsync(configuratorFilePath);
            // The id of the imported aggregate is the key for every query below, tying all cache
            // files to this one import.
            var configuratorFileId = previewMaster.InitialDataId;
            BatchFuncs.WriteLog($"ConfiguratorFileId: {configuratorFileId}", false);

            // 2. プレビュー表示用JSON生成（QueryHandler呼び出しとキャッシュファイル生成の順で実施）
            // 2.1 キャッシュ生成
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<ComponentSummary>>(
                _queries.GetComponentSummaries(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "componentSummaries"),
                "CV_COMPONENT_SUMMARIES_CACHE=");
            // Guid.Empty for both ids and a null type ask for every row of the file, with no
            // component-pair or type filter; the compare and geom-diff calls below pass the same values.
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<ElementSummary>>(
                _queries.GetElementSummaries(configuratorFileId, Guid.Empty, Guid.Empty, null, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "elementSummaries"),
                "CV_ELEMENT_SUMMARIES_CACHE=");
            // Each cache is awaited before the next starts, so the queries run one at a time on
            // the shared connection; if one throws, the files already written stay on disk and the
            // remaining ones are skipped.
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<InstanceSummary>>(
                _queries.GetInstanceSummaries(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "instanceSummaries"),
                "CV_INSTANCE_SUMMARIES_CACHE=");
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<CompareResult>>(
                _queries.GetCompareResults(configuratorFileId, Guid.Empty, Guid.Empty, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "compareResults"),
                "CV_COMPARE_RESULTS_CACHE=");
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<InstanceCompareResult>>(
                _queries.GetInstanceCompareResults(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "instanceCompareResults"),
                "CV_INSTANCE_COMPARE_RESULTS_CACHE=");
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<GeomDiffResult>>(
                _queries.GetGeomDiffResults(configuratorFileId, Guid.Empty, Guid.Empty, null, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "geomDiffResults"),
                "CV_GEOM_DIFF_RESULTS_CACHE=");
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<BrepAttrResult>>(
                _queries.GetBrepAttrResults(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "brepAttrResults"),
                "CV_BREP_ATTR_RESULTS_CACHE=");
            await BatchFuncs.RunGetDataAndOutputJsonTask<IEnumerable<IntegratedResult>>(
                _queries.GetIntegratedResults(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "integratedResults"),
                "CV_INTEGRATED_RESULTS_CACHE=");
            // Unlike the eight calls above, this one writes a single object rather than a
            // collection.
            await BatchFuncs.RunGetDataAndOutputJsonTask<Information>(
                _queries.GetInformation(configuratorFileId, _dbConnection),
                BatchFuncs.GetCacheJsPath(outputDir, "information"),
                "CV_INFORMATION_CACHE=");

            // 3. 正常終了
            int ret = 0;
            // Reached only after all nine cache files have been written.
            BatchFuncs.WriteLog($"- CreatePresenterCache done (code: {ret})", true);
            return ret;
        }
        catch (Exception ex)
        {
            // 4. エラー処理
            BatchFuncs.WriteLog($"[ERROR] CreatePresenterCache failed ({ex.Message})\n{ex.StackTrace}", false);
            // The message and stack trace are logged rather than rethrown, so the caller sees only
            // the code.
            return 2;
        }
    }

    /// <summary>
    /// ValidatorResult.json を取り込み、成果物 json に出力する
    /// </summary>
    /// <param name="configuratorFilePath">ValidatorResult.json パス</param>
    /// <param name="outputValidatorResultFilePath">ValidatorResult.json 出力先ファイルパス</param>
    /// <param name="outputGroupingResultFilePath">GroupingResult.json 出力先ファイルパス</param>
    /// <returns>成功のとき 0、失敗のとき 1〜</returns>
    public async Task<int> ImportAndExportAsync(string configuratorFilePath, string outputValidatorResultFilePath, string outputGroupingResultFilePath)
    {
        // Unlike the cache job, there is no ValidateBatchOptions step, so a bad input path only
        // surfaces when the import tries to open it; any exception there or in the export returns
        // 2.
        try
        {
            BatchFuncs.WriteLog($"- ImportAndExportAsync start (input: {configuratorFilePath}, output: {outputValidatorResultFilePath}, grouping_result: {outputGroupingResultFilePath})", true);

            // 1. 取込処理
            var previewMaster = await ImportConfiguratorFileAsync(configuratorFilePath);
            // The same imported id is the only link between the import and the export step.
            var configuratorFileId = previewMaster.InitialDataId;
            BatchFuncs.WriteLog($"ConfiguratorFileId: {configuratorFileId}", false);

            // 2. 帳票機能向けにエクスポートする
            await _configuratorFileExporter.ExportConfiguratorFile(configuratorFileId,
                                                                   outputValidatorResultFilePath,
                                                                   outputGroupingResultFilePath);

            // 3. 正常終了
            int ret = 0;
            // Reached only after the export has completed for both output paths.
            BatchFuncs.WriteLog($"- ImportAndExportAsync done (code: {ret})", true);
            return ret;
        }
        catch (Exception ex)
        {
            // 4. エラー処理
            BatchFuncs.WriteLog($"[ERROR] ImportAndExportAsync failed ({ex.Message})\n{ex.StackTrace}", false);
            return 2;
        }
    }

    /// <summary>
    /// 取込処理実施
    /// </summary>
    /// <param name="validatorResultFilePath">ValidatorResult.json パス</param>
    /// <param name="name">名称</param>
    /// <param name="comment">コメント</param>
    async Task<Domain.PreviewMasterAggregate.PreviewMaster> ImportConfiguratorFileAsync(string validatorResultFilePath, string? name = default, string? comment = default)
    {
        BatchFuncs.WriteLog("-- ImportConfiguratorFile start", true);

        // Waits for the handler's PreviewMaster; name and comment default to null, and both
        // callers here pass only the path, so imports are unnamed.
        var previewMaster = await _commandDispatcher.Send<ImportConfiguratorFileCommand, Domain.PreviewMasterAggregate.PreviewMaster>(
            new ImportConfiguratorFileCommand()
            {
                Name = name,
                Comment = comment,
                ValidatorResultFileData = Share.Utils.FileUtils.OpenReadSharedMode(validatorResultFilePath),
                GroupingResultFileData = null,  //取込処理のグルーピング結果ファイルはなし
            },
            CancellationToken.None);

        BatchFuncs.WriteLog("-- ImportConfiguratorFile end", true);

        return previewMaster;
    }

    /// <summary>
    /// Batch処理の入力値チェック
    /// </summary>
    /// <param name="configuratorFilePath">入力ファイルパス</param>
    /// <param name="outputDir">プレビュー用JSON出力先ディレクトリ</param>
    /// <returns>bool (OKの場合true, NGの場合false)</returns>
    bool ValidateBatchOptions(string configuratorFilePath, string outputDir)
    {
        // 入力ファイルのチェック
        if (string.IsNullOrWhiteSpace(configuratorFilePath))
        {
            BatchFuncs.WriteLog("[ERROR] configurator file path not specified with '-i' option", false);
            return false;
        }
        // Checks run in order and the first failure logs and returns false; a whitespace-only path
        // counts as not specified, and the file must already exist.
        if (!File.Exists(configuratorFilePath))
        {
            BatchFuncs.WriteLog($"[ERROR] configurator file does not exist: \"{configuratorFilePath}\"", false);
            return false;
        }

        // 出力先ディレクトリのチェック
        if (string.IsNullOrWhiteSpace(outputDir))
        {
            BatchFuncs.WriteLog("[ERROR] output directory is not specified with '-o' option", false);
            return false;
        }

        // 出力先ディレクトリが存在しない場合は作成する
        if (!Directory.Exists(outputDir))
        {
            try
            {
                Directory.CreateDirectory(outputDir);
            }
            catch (Exception ex)
            {
                // A creation failure is caught here and reported as an invalid option, so the
                // caller returns 1 instead of the exception code 2.
                BatchFuncs.WriteLog($"[ERROR] failed to create output directory: \"{outputDir}\"" +
                                    $" ({ex.Message})\n{ex.StackTrace}", false);
                return false;
            }
        }

        return true;
    }
}
