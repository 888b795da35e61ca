/*
 * Runs a piece of async work inside a fresh scratch folder and turns its outcome into a result
 * object, so callers check Success instead of catching exceptions. Each call creates its own
 * GUID-named folder and hands its path to the delegate. The folder is deleted afterwards whether
 * the delegate returns or throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LorreVex.Report.API.Application;

/// <summary>
/// Success, Value and FailedMessage are set together by the two factory methods, which are the only
/// way to build one.
/// </summary>
public class WorkFolderHandlerResult<T>
{
    public bool Success { get; private set; }
    public T? Value { get; private set; }
    public string? FailedMessage { get; private set; }

    /// <summary>
    /// Prevent called from outside to prevent from creating in an incorrect state.
    /// </summary>
    private WorkFolderHandlerResult() { }

    public static WorkFolderHandlerResult<T> Succeeded(T value)
    {
        return new WorkFolderHandlerResult<T>()
        {
            Success = true,
            Value = value,
            FailedMessage = null
        };
    }

    public static WorkFolderHandlerResult<T> Failed(string message)
    {
        return new WorkFolderHandlerResult<T>()
        {
            Success = false,
            Value = default,
            FailedMessage = message
        };
    }
}

public class WorkFolderHandler(IServiceProvider _serviceProvider, string workBaseFolder)
{
    private readonly ILogger _logger = _serviceProvider.GetRequiredService<ILogger<WorkFolderHandler>>();

    /// <summary>
    /// "{TempPath}/Elysium/CvReport/Guid.NewGuid().ToString()" フォルダを作成して
    /// Delegate にフォルダをパラメータで渡して更に待機させる。
    /// この処理が終了したら そのフォルダを削除したうえで、戻り値を返す。
    /// 指定したフォルダ内でデータ処理を行ったのち、そのフォルダを削除したうえで
    /// 処理結果のファイルを戻り値として返す。
    /// </summary>
    /// <param name="func"></param>
    /// <returns></returns>
    public async Task<WorkFolderHandlerResult<T>> RunOnTempFolder<T>(Func<string, Task<T>> func)
    {
        string? workFolder = null;
        try
        {
            // フォルダを作成。バックグランド処理中にこのフォルダを作業スペースとして利用する。
            var baseFolder = string.IsNullOrEmpty(workBaseFolder) ? Path.Combine(Path.GetTempPath(), "Elysium", "CvReport") : workBaseFolder;
            // An empty or null base folder falls back to Elysium/CvReport under the system temp
            // path; the GUID subfolder keeps concurrent calls apart.
            workFolder = Path.Combine(baseFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(workFolder);

            // Delegate にフォルダをパラメータで渡して更に待機させる。
            // この処理が終了したら そのフォルダを削除したうえで、戻り値を返す。
            var result = await func(workFolder);

            // Deletion happens after func succeeds; if func throws, the catch below deletes it.
            DeleteDirectoryIgnoringError(workFolder);

            return WorkFolderHandlerResult<T>.Succeeded(result);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to run on work folder: {Message}\n{StackTrace}", e.Message, e.StackTrace);
            // workFolder is still null if the failure came before its path was built;
            // Directory.Exists then returns false, so no delete is tried.
            if (Directory.Exists(workFolder))
            {
                DeleteDirectoryIgnoringError(workFolder);
            }
            // Only the exception message reaches the caller; the stack trace is only logged.
            return WorkFolderHandlerResult<T>.Failed(e.Message);
        }
    }

    /// <summary>
    /// A recursive delete whose failures are only logged, so a folder left behind never turns a
    /// finished run into a failed one.
    /// </summary>
    private void DeleteDirectoryIgnoringError(string folder)
    {
        try
        {
            Directory.Delete(folder, true);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to delete folder: {Message}\n{StackTrace}", e.Message, e.StackTrace);
        }
    }
}
