using System.IO.Compression;

namespace LorreVex.Share.Utils;

/// <summary>
/// File helpers shared by the services.
/// </summary>
public static class FileUtils
{
    /// <summary>
    /// Opens a file for reading while other processes may still read or write it.
    /// </summary>
    public static FileStream OpenReadSharedMode(string path)
    {
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    /// <summary>
    /// Packs the files into a zip held in memory, each entry named by its file name alone.
    /// </summary>
    public static byte[] WriteFilesToZip(IEnumerable<string> filePaths)
    {
        using var memory = new MemoryStream();
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            foreach (var filePath in filePaths)
            {
                archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
            }
        }

        return memory.ToArray();
    }
}
