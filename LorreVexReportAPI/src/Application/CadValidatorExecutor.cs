/*
 * Runs the cadvalidator batch tools in a child process and turns a non-zero exit code into a
 * failed task. Each public method starts a task, registers a cancellation callback and lets its
 * Impl method write output_cadvalidator.prm into the work folder and add the tool's arguments. It
 * then hands the process to executeProcessAndOutputLog, which starts it, captures standard output
 * and error, waits, logs the timing, writes stdout.log and stderr.log and returns the exit code.
 * The callback, the Impl method and the runner share one Process object, so cancellation can reach
 * it at any stage.
 */
using Microsoft.Extensions.Logging;
using LorreVex.Share.API.Application;
using LorreVex.Share.Utils;
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Report.API.Application;

public class CadValidatorExecutor
{
    private readonly ILogger _logger;

    public CadValidatorExecutor(IServiceProvider _serviceProvider) {
        _logger = _serviceProvider.GetRequiredService<ILogger<CadValidatorExecutor>>();
    }

    #region UpdatePreview cadvalidator_by_configurator_file

    public Task UpdatePreview(
        string asfalisModuleFolder,
        string workFolder,
        string customizeFolder,
        string configuratorFilePath,
        string outputConfiguratorFilePath,
        string outputGroupingResultFilePath,
        CancellationToken cancellationToken)
    {
        // The blocking wait for the tool runs inside the started task, and an exception thrown
        // inside faults the returned task.
        return Task.Factory.StartNew(() =>
        {
            using var process = new Process();
            // The callback may fire before the process starts or after it exits, so it checks
            // HasExited before killing; before the start there is nothing to kill yet, and the
            // process is killed as soon as it starts.
            using var registration = cancellationToken.Register(() =>
            {
                try
                {
                    if (!process.HasExited)
                    {
                        // Passing true ends the whole process tree, so programs started by the
                        // batch file stop as well, not only the batch process.
                        process.Kill(true);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            });

            var rc = UpdatePreviewImpl(
                process,
                asfalisModuleFolder,
                workFolder,
                customizeFolder,
                configuratorFilePath,
                outputConfiguratorFilePath,
                outputGroupingResultFilePath,
                cancellationToken);

            // After this, a late cancellation no longer tries to kill a process that has already
            // exited and is about to be disposed.
            registration.Unregister();

            if (rc != 0)
            {
                // Any non-zero exit code faults the task; the message gives the code and the work
                // folder, whose stdout.log and stderr.log hold the tool's output.
                throw new Exception($"cadvalidator failed. rc={rc}, work={workFolder}");
            }
        });
    }

    private int UpdatePreviewImpl(
        Process process,
        string asfalisModuleFolder,
        string workFolder,
        string customizeFolder,
        string configuratorFile,
        string outputConfiguratorFile,
        string outputGroupingResultFile,
        CancellationToken cancellationToken)
    {
        // All three paths have fixed names in the work folder, so each run replaces the files of
        // the run before; output.log is only handed to the tool through -l.
        var logPath = Path.Combine(workFolder, "output.log");
        var prmPath = Path.Combine(workFolder, "cadvalidator.prm");
        var outputPrmPath = Path.Combine(workFolder, "output_cadvalidator.prm");

        var iniFile = new IniFile();
        // An existing cadvalidator.prm in the work folder is the base, read in the ANSI code page;
        // without one, the configuration starts empty.
        if (File.Exists(prmPath))
        {
            iniFile.Read(prmPath, ANSICodePage.Encoding);
        }
        // The GEOMDIFF CustomizeFolder value is set to the given folder whatever the base file
        // held, and the tool gets the result through -c.
        iniFile.SetConfig("GEOMDIFF", "CustomizeFolder", customizeFolder);
        iniFile.Write(outputPrmPath, ANSICodePage.Encoding);

        var fileName = Path.Combine(asfalisModuleFolder, "tools", "win", "cadvalidator", "bin", "cadvalidator_by_configurator_file.bat");

        process.StartInfo.FileName = fileName;
        // Each flag is joined to its value with no space, for example -iC:\work\in.json;
        // ArgumentList passes each as one argument and quotes it when it holds spaces.
        process.StartInfo.ArgumentList.Add($"-i{configuratorFile}");
        process.StartInfo.ArgumentList.Add($"-o{outputConfiguratorFile}");
        process.StartInfo.ArgumentList.Add($"-g{outputGroupingResultFile}");
        process.StartInfo.ArgumentList.Add($"-c{outputPrmPath}");
        process.StartInfo.ArgumentList.Add($"-l{logPath}");
        return executeProcessAndOutputLog(process, workFolder, "UpdatePreview", cancellationToken);
    }

    #endregion

    #region calculate_scores_for_pair_elements

    public Task CalculateScoresForPairElements(
        string asfalisModuleFolder,
        string workFolder,
        string pairElementsPropertyListPath,
        string pairElementsScoresPath,
        string? elementMapFilePath,
        CancellationToken cancellationToken)
    {
        return Task.Factory.StartNew(() =>
        {
            using var process = new Process();
            using var registration = cancellationToken.Register(() =>
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill(true);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            });

            var rc = CalculateScoresForPairElementsImpl(
                process,
                asfalisModuleFolder,
                workFolder,
                pairElementsPropertyListPath,
                pairElementsScoresPath,
                elementMapFilePath,
                cancellationToken);

            registration.Unregister();

            if (rc != 0)
            {
                throw new Exception($"cadvalidator failed. rc={rc}, work={workFolder}");
            }
        });
    }

    private int CalculateScoresForPairElementsImpl(
        Process process,
        string asfalisModuleFolder,
        string workFolder,
        string pairElementsPropertyListPath,
        string pairElementsScoresPath,
        string? elementMapFilePath,
        CancellationToken cancellationToken)
    {
        var logPath = Path.Combine(workFolder, "output.log");
        var outputPrmPath = Path.Combine(workFolder, "output_cadvalidator.prm");

        var iniFile = new IniFile();
        // Unlike UpdatePreview, no existing cadvalidator.prm is read, and CustomizeFolder points
        // at the work folder itself.
        iniFile.SetConfig("GEOMDIFF", "CustomizeFolder", workFolder);
        iniFile.Write(outputPrmPath, ANSICodePage.Encoding);

        var fileName = Path.Combine(asfalisModuleFolder, "tools", "win", "cadvalidator", "bin", "calculate_scores_for_pair_elements.bat");

        process.StartInfo.FileName = fileName;
        process.StartInfo.ArgumentList.Add($"-i{pairElementsPropertyListPath}");
        // The element map argument is added only when a path is given, between -i and -o.
        if (elementMapFilePath != null)
        {
            process.StartInfo.ArgumentList.Add($"-e{elementMapFilePath}");
        }
        process.StartInfo.ArgumentList.Add($"-o{pairElementsScoresPath}");
        process.StartInfo.ArgumentList.Add($"-c{outputPrmPath}");
        process.StartInfo.ArgumentList.Add($"-l{logPath}");
        return executeProcessAndOutputLog(process, workFolder, "CalculateScoresForPairElements", cancellationToken);
    }

    #endregion

    private int executeProcessAndOutputLog(Process process, string workFolder, string taskNameForLog, CancellationToken cancellationToken)
    {
        ProcessStartInfo processStartInfo = process.StartInfo;
        // Redirecting output requires UseShellExecute off; CreateNoWindow keeps a console from
        // opening, and the tool runs with the work folder as its current directory.
        processStartInfo.UseShellExecute = false;
        processStartInfo.CreateNoWindow = true;
        processStartInfo.WorkingDirectory = workFolder;

        // The handlers run on other threads; WaitForExit without a timeout also waits for both
        // redirected streams to end, so the strings are complete when saved.
        string stdOut = "";
        processStartInfo.RedirectStandardOutput = true;
        // Each line is kept with its line break, so the saved logs read as the tool printed them.
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) stdOut += e.Data + Environment.NewLine; };

        string stdErr = "";
        processStartInfo.RedirectStandardError = true;
        process.ErrorDataReceived += (sender, e) => { if (e.Data != null) stdErr += e.Data + Environment.NewLine; };

        // Used only for logging: the file name is followed by each argument in double quotes, for
        // example x.bat "-ia" "-ob".
        var cmd = processStartInfo.FileName + " \"" + string.Join("\" \"", processStartInfo.ArgumentList) + "\"";
        _logger.LogInformation("{task} -- Start ({cmd})", taskNameForLog, cmd);
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        process.Start();
        // A cancellation that came before the start found nothing to kill.
        if (cancellationToken.IsCancellationRequested)
        {
            process.Kill(true);
        }
        // Asynchronous reads can begin only after Start; they drain the pipes so the tool does not
        // stall on full output while WaitForExit blocks.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();

        stopwatch.Stop();
        var exitCode = process.ExitCode;
        // Elapsed milliseconds are logged as seconds, for example 1530 ms as 1.53.
        _logger.LogInformation("{task} -- End ({cmd}), rc={exitCode}, elapsed_time=({seconds})", taskNameForLog, cmd, exitCode, stopwatch.ElapsedMilliseconds / 1000.0);

        // Both logs are written after the process exits, also when the exit code is non-zero, and
        // replace the logs of any earlier run.
        File.WriteAllText(Path.Combine(workFolder, "stdout.log"), stdOut);
        File.WriteAllText(Path.Combine(workFolder, "stderr.log"), stdErr);

        return exitCode;
    }

    private static void WriteLine(FileStream fs, string value)
    {
        var bytes = new UTF8Encoding(true).GetBytes(value + "\n");
        fs.Write(bytes, 0, bytes.Length);
    }
}
