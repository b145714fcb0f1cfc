/*
 * Runs the startup checks in a fixed order and stops at the first failure. The order is a local
 * dry run of the video task, the encoders ffmpeg lists, whether the profile's HTTP and WebSocket
 * ports can be bound on loopback, and whether the auth, algorithm and export servers accept a TCP
 * connection. Each helper returns null on success or a message for the user, so the ?? chain skips
 * every later check, and its network waits, once one message appears. That message is logged and,
 * on request, shown in an error box.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Properties;
using Caltavio.VidSeg.VideoProcessor.Ffmpeg;
using Caltavio.VidSeg.VideoProcessor.Video;

namespace Caltavio.VidSeg.Client
{
    /// <summary>
    /// Checks what the program depends on before it starts; false at the first failure.
    /// </summary>
    public class DependenceChecker
    {
        /// <summary>
        /// The chain stops at the first timeout, so the three reachability probes together add at
        /// most about 9 seconds.
        /// </summary>
        private const int ConnectTimeoutInMs = 3000;

        /// <summary>
        /// Encoders the program asks of ffmpeg: clips, their sound, gifs and frames.
        /// </summary>
        private static readonly string[] MandatoryCoders = { "mpeg4", "aac", "gif", "mjpeg" };

        private readonly ILogger logger;

        public DependenceChecker(ILogger logger)
        {
            this.logger = logger;
        }

        public async Task<bool> QuickCheckAsync(ClientProfile profile, bool showMessage)
        {
            // ?? evaluates its right side only when the left is null, so each await here runs only
            // if every earlier check passed.
            var failure = CheckLocalDependence()
                ?? await CheckFfmpeg()
                ?? CheckPort(profile.HttpServerPort)
                ?? CheckPort(profile.WebSocketPort)
                ?? await CheckReachable(profile.AuthServer, Resources.DepChecker_FailedMessage_AuthServerConnectivity)
                ?? await CheckReachable(profile.AlgoServer, Resources.DepChecker_FailedMessage_AlgoServerConnectivity)
                ?? await CheckReachable(profile.ExportDaemon, Resources.DepChecker_FailedMessage_ExportDaemonConnectivity);
            if (failure == null)
            {
                return true;
            }

            logger.Error($"{Resources.DepChecker_Startup_FailedMessage}: {failure}");
            if (showMessage)
            {
                // MessageBox.Show is modal, so false is returned only after the user closes the
                // box.
                MessageBox.Show(failure, Resources.DepChecker_Startup_FailedTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        private string CheckLocalDependence()
        {
            try
            {
                // An exception of any type counts as a failure; the user sees only the fixed
                // resource message, and the exception itself goes to the log.
                VideoTask.QuickDryRun();
                return null;
            }
            catch (Exception e)
            {
                logger.Warning(e, "local dependence check failed");
                return Resources.DepChecker_FailedMessage_LocalDependence;
            }
        }

        private async Task<string> CheckFfmpeg()
        {
            var output = string.Empty;
            try
            {
                // Each output line is appended with a newline, so every listed name ends up
                // between whitespace for the regex below. A Win32Exception is taken to mean the
                // binary is missing, and any other exception gives the generic message.
                await new ProcessExecutor().ExecuteAsync(" -hide_banner -encoders", null, line => output += line + Environment.NewLine);
            }
            catch (Win32Exception e)
            {
                logger.Warning(e, "ffmpeg not found");
                return Resources.DepChecker_FailedMessage_FfmpegBinaryNotFound;
            }
            catch (Exception e)
            {
                logger.Warning(e, "ffmpeg failed");
                return Resources.DepChecker_FailedMessage_FfmpegGenericError;
            }

            // The name must have whitespace on both sides, so " V..... mpeg4  MPEG-4 part 2"
            // matches but a longer name such as "mpeg4_x" does not. The first missing name in
            // array order is reported: if gif and mjpeg are both absent, the message names gif.
            var missing = MandatoryCoders.FirstOrDefault(coder => !Regex.IsMatch(output, $@"\s{coder}\s"));
            return missing == null ? null : string.Format(Resources.DepChecker_FailedMessage_FfmpegMandatoryCoderNotSupport, missing);
        }

        private string CheckPort(int port)
        {
            try
            {
                // Start throws SocketException when the port cannot be bound, for example when
                // another process listens on it. Stop releases the port at once so the real
                // servers can take it. A port outside 0..65535 throws ArgumentOutOfRangeException,
                // which is not caught here.
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return null;
            }
            catch (SocketException e)
            {
                logger.Warning(e, $"port [{port}] is occupied");
                return string.Format(Resources.DepChecker_FailedMessage_PortOccupation, port);
            }
        }

        private async Task<string> CheckReachable(string url, string failedMessage)
        {
            // This sits outside the try, so a null or malformed address throws out of
            // QuickCheckAsync instead of returning the message. With no explicit port, Uri
            // supplies the scheme default, e.g. 443 for https.
            var uri = new Uri(url);
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(uri.Host, uri.Port);
                    // If the delay wins, the using disposes the client, which ends the pending
                    // connect, and the message is returned.
                    if (await Task.WhenAny(connect, Task.Delay(ConnectTimeoutInMs)) == connect)
                    {
                        // Awaiting the finished connect rethrows its failure, such as a refused
                        // connection, and the catch turns that into the message.
                        await connect;
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Warning(e, $"[{url}] is not reachable");
            }
            return failedMessage;
        }
    }
}
