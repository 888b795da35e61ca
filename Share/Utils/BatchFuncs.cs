using System.Text.Json;

namespace LorreVex.Share.Utils;

/// <summary>
/// Helpers of the command-line batches: log lines on the console and cache files of query results.
/// </summary>
public static class BatchFuncs
{
    private static readonly JsonSerializerOptions CacheJsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Writes one log line to the console, with the local time before it when withTime is set.
    /// </summary>
    public static void WriteLog(string message, bool withTime)
    {
        Console.WriteLine(withTime ? $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}" : message);
    }

    /// <summary>
    /// The cache file of one query: "{name}.js" in the output folder.
    /// </summary>
    public static string GetCacheJsPath(string outputDir, string name)
    {
        return Path.Combine(outputDir, name + ".js");
    }

    /// <summary>
    /// Waits for the query and writes its result as camel-case JSON after the variable prefix, so a
    /// page can load the file as a script.
    /// </summary>
    public static async Task RunGetDataAndOutputJsonTask<T>(Task<T> getData, string outputPath, string prefix)
    {
        var data = await getData;
        await File.WriteAllTextAsync(outputPath, prefix + JsonSerializer.Serialize(data, CacheJsonOptions));
    }
}
