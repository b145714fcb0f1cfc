/*
 * Starts the configured ffmpeg executable with stdout and stderr redirected, and forwards each
 * line to optional callbacks. The returned task finishes once the process exits, or once it is
 * killed after the timeout. Extra environment variables are added on top of the inherited ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.VideoProcessor.Ffmpeg
{
    public class ProcessExecutor : IProcessExecutor
    {
        public string FfmpegExePath { get; set; } = "ffmpeg.exe";

        public Task ExecuteAsync(string arguments, IDictionary<string, string>? environmentVariables = null, Action<string>? dataOutput = null, Action<string>? errorOutput = null, int timeout = -1)
        {

            var psi = new ProcessStartInfo()
            {
                FileName = FfmpegExePath,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var v in environmentVariables ?? new Dictionary<string, string>())
            {
                psi.EnvironmentVariables.Add(v.Key, v.Value);
            }

            var process = new Process();
            process.StartInfo = psi;
            process.OutputDataReceived += (sender, args) =>
            {
                dataOutput?.Invoke(args.Data);
            };
            process.ErrorDataReceived += (sender, args) =>
            {
                errorOutput?.Invoke(args.Data);
            };

            // Callbacks run on the process's reader threads as lines arrive, and a final null line
            // marks the end of each stream.
            return Task.Run(() =>
            {
                using (process)
                {
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // A timeout of -1 waits without limit; after a kill the task still completes
                    // without an exception.
                    if (!process.WaitForExit(timeout))
                    {
                        process.Kill();
                    }
                }
            });
        }
    }


    public interface IProcessExecutor
    {
        Task ExecuteAsync(string arguments, IDictionary<string, string>? environmentVariables = null,
            Action<string>? dataOutput = null, Action<string>? errorOutput = null, int timeout = -1);
    }
}
