/*
 * Starts the Setting and Report service builds as child dotnet processes for the tests of
 * TwoServicesCollection and exposes an HttpClient for each. InitializeAsync starts Setting first,
 * because Report's -e argument needs Setting's address. Start picks a port, launches the process
 * in its own folder and polls a readiness path until it succeeds. DisposeAsync kills both process
 * trees and deletes the temp folder holding the service folders and the validator work folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace LorreVex.Report.Tests;

/// <summary>
/// The Setting and Report services started as their programs start, each as a process on a free
/// loopback port in a folder of its own: the Report service with -e pointing at the Setting
/// service and -a at the validator tool's stand-in.
/// </summary>
public sealed class TwoServicesFixture : IAsyncLifetime
{
    /// <summary>
    /// A unique folder per fixture keeps concurrent runs from sharing files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), $"report-setting-{Guid.NewGuid():N}");
    private readonly List<Process> _processes = new();

    /// <summary>
    /// The checkout's root, five folders above the tests' output (tests/X/bin/Debug/net10.0).
    /// </summary>
    public static string RepositoryRoot { get; } = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));

    /// <summary>
    /// Setting and Report stay null until InitializeAsync has run.
    /// </summary>
    public HttpClient Setting { get; private set; }
    public HttpClient Report { get; private set; }

    public async Task InitializeAsync()
    {
        // For an output folder such as tests/X/bin/Debug/net10.0, the parent's name is Debug, so
        // the services run from the same build configuration as the tests.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        string Program(string project, string name) => Path.Combine(RepositoryRoot, project, "src", "bin", configuration, "net10.0", name);

        // Each service has its own readiness path: a Setting logic endpoint and the Report
        // service's Swagger document.
        Setting = await Start("setting", Program("LorreVexSetting", "LorreVex.Setting.API.dll"), "api/v1/logics/Score");
        // The Setting address is passed without a trailing slash; the validator's work folder
        // lives under the fixture folder so that disposal removes it.
        Report = await Start("report", Program("LorreVexReportAPI", "LorreVex.Report.API.dll"), "swagger/v1/swagger.json",
            "-e", Setting.BaseAddress.ToString().TrimEnd('/'), "-a", Path.Combine(RepositoryRoot, "stubs", "cadvalidator"),
            "--cvWorkFolder", Path.Combine(_folder, "work"));
    }

    private async Task<HttpClient> Start(string name, string program, string readyPath, params string[] arguments)
    {
        // Port 0 lets the OS choose a free loopback port. The listener is stopped so that the
        // service can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var folder = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        // The DLL path comes first so dotnet runs it, then --urls, then the extra arguments.
        // ArgumentList passes each one separately.
        foreach (var argument in new[] { program, "--urls", url }.Concat(arguments))
        {
            info.ArgumentList.Add(argument);
        }

        var process = Process.Start(info)!;
        _processes.Add(process);
        // The handlers discard lines, but reading asynchronously keeps the pipes drained so the
        // child does not block on a full output buffer.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var client = new HttpClient { BaseAddress = new Uri(url + "/") };
        // Polling tries up to 300 times, 100 ms apart (about 30 seconds plus request time), and
        // stops early if the process exits.
        for (var i = 0; i < 300 && !process.HasExited; i++)
        {
            try
            {
                if ((await client.GetAsync(readyPath)).IsSuccessStatusCode)
                {
                    return client;
                }
            }
            catch (HttpRequestException)
            {
            }

            await Task.Delay(100);
        }

        throw new InvalidOperationException($"{program} did not start at {url}");
    }

    public Task DisposeAsync()
    {
        foreach (var process in _processes)
        {
            // Kill(true) ends the whole process tree. Waiting for exit releases the folder before
            // it is deleted.
            process.Kill(true);
            process.WaitForExit();
        }

        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }
}

[CollectionDefinition(Name)]
public class TwoServicesCollection : ICollectionFixture<TwoServicesFixture>
{
    public const string Name = "Setting and Report services";
}
