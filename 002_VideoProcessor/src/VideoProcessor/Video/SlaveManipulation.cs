/*
 * Runs image processing remotely. Each call opens a WebSocket to an algorithm server, sends one
 * command and then serves that server until it sends back a final result. Every public method
 * serializes its request and goes through RemoteProcess. RemoteProcess's background loop receives
 * batches of commands, hands them to ProcessAlgorithmCommand and answers each with a "Return"
 * message carrying the same id. Images stay on this side in the IProcessHandler, and the server
 * refers to them by name.
 */
using Newtonsoft.Json;
using Serilog;
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Contracts.Reciprocity;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.VideoProcessor.Video
{
    internal class SlaveManipulation : IManipulation
    {
        /// <summary>
        /// These message and byte counters are shared by all instances. Only the DEBUG-conditional
        /// methods below update them, so in other builds they stay at zero.
        /// </summary>
        internal static int ReceiveBytes;
        internal static int ReceiveCount;
        internal static int SendBytes;
        internal static int SendCount;
        private readonly string algoServerUrl;
        private readonly string combinedToken;
        /// <summary>
        /// Static, so command ids increase across all instances and concurrent calls.
        /// </summary>
        private static int id = 0;
        private readonly IProcessHandler processHandler;
        /// <summary>
        /// Raised from the receive loop for failures while receiving, handling or closing; receive
        /// failures also fault the pending call.
        /// </summary>
        public event EventHandler<Exception> OnProcessException;

        public SlaveManipulation(string algoServerUrl, string combinedToken, IProcessHandler processHandler = null)
        {
            this.algoServerUrl = algoServerUrl;
            this.combinedToken = combinedToken;
            this.processHandler = processHandler ?? new SlaveProcessHandler();
        }

        public async Task<FrameAnalyzeResult> ProcessImages(DirectoryInfo basePath, FrameFileEntity[] files, SubtitleEntity[] subtitles, ImageProcessParameters parameters, Action<double> progress = null)
        {
            EventHandler<double> onProgress = (_, prog) =>
            {
                progress?.Invoke(prog);
            };
            // Progress and base path are wired only when the handler is a SlaveProcessHandler;
            // other handlers get neither.
            if (processHandler is SlaveProcessHandler slaveHandler)
            {
                slaveHandler.OnProgress += onProgress;
                slaveHandler.SetBasePath(basePath);
            }
            try
            {
                return await RemoteProcess<FrameAnalyzeResult>("Process", JsonConvert.SerializeObject(new InitialProcessEntity(files, subtitles, parameters, combinedToken)));
            }
            finally
            {
                // Unsubscribing in finally, even on failure, stops a handler shared by later calls
                // from reporting into this call's callback after it ends.
                if (processHandler is SlaveProcessHandler handler)
                {
                    handler.OnProgress -= onProgress;
                }
            }
        }

        public async Task<Section[]> ApplyParameters(FrameAnalyzeEntity[] frames, SubtitleEntity[] subtitles, ImageProcessParameters parameters)
        {
            var result = await RemoteProcess<FrameAnalyzeResult>(nameof(ApplyParameters), JsonConvert.SerializeObject(new ApplyProcessEntity(frames, subtitles, parameters, combinedToken)));
            return result.Sections;
        }

        public async Task<bool> Authorize(string combinedToken)
        {
            // The token is sent as the single command parameter. The server's AuthorizeResult text
            // is converted to bool, for example "True" to true.
            return await RemoteProcess<bool>("Authorize", combinedToken);
        }

        private async Task<TResult> RemoteProcess<TResult>(string cmd, params string[] pars)
        {
            // This id is stamped on the initial command and on every reply sent over this
            // connection.
            var instanceId = Guid.NewGuid().ToString();
            ClientWebSocket webSocket = new ClientWebSocket();
            var tcs = new TaskCompletionSource<TResult>();
            try
            {
                await webSocket.ConnectAsync(new Uri(algoServerUrl), CancellationToken.None);
                var cmdEntity = new CommandEntity(Interlocked.Increment(ref id), instanceId, cmd, pars);
                await SendMessage(webSocket, cmdEntity);
            }
            catch
            {
                // If connecting or sending the first command fails, the receive loop never starts,
                // so the socket is disposed here before rethrowing.
                webSocket.Dispose();
                throw;
            }

            var cts = new CancellationTokenSource();
            // From here on the receive loop runs as a separate task and owns the socket. The
            // caller's result comes from tcs, which either a server message or a loop failure
            // completes.
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    var buffer = new byte[4096];
                    var arraySegment = new ArraySegment<byte>(buffer);
                    byte[] byteResult = null;
                    bool endOfMessage = true;
                    // The loop ends once tcs is completed, which happens after the message
                    // carrying Result, Failure or AuthorizeResult has been answered.
                    while (!tcs.Task.IsCompleted)
                    {
                        var responseResult = await webSocket.ReceiveAsync(arraySegment, cts.Token);
                        //accumulate byte if segment is not end of message
                        {
                            var responseBuffer = arraySegment.Skip(arraySegment.Offset).Take(responseResult.Count);
                            // endOfMessage still holds the previous fragment's flag. When it is
                            // true a new message starts and replaces the bytes; when it is false
                            // this fragment is appended. For example, a 10000-byte message may
                            // arrive in pieces of 4096, 4096 and 1808 bytes, which are joined
                            // before parsing.
                            byteResult = endOfMessage ? responseBuffer.ToArray() : byteResult.Concat(responseBuffer).ToArray();
                            var responseString = Encoding.UTF8.GetString(byteResult);
                            endOfMessage = responseResult.EndOfMessage;
                            if (responseResult.EndOfMessage)
                            {
                                CountReceive(responseResult.Count);
                                // A complete message is a JSON array of commands. All of them are
                                // answered together in one array of "Return" commands, each with
                                // the original id and the handler's strings, or an empty array
                                // when there are none.
                                await SendMessage(webSocket, JsonConvert.DeserializeObject<CommandEntity[]>(responseString).Select(async a => await ProcessAlgorithmCommand(a, tcs)).Select(a => a.Result).Select(a => new CommandEntity(a.command.Id, instanceId, "Return", a.result ?? new string[0])).ToArray());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Faulting tcs makes the awaiting caller see the error; TrySetException does
                    // nothing if a result was already set.
                    tcs.TrySetException(ex);
                    OnProcessException?.Invoke(this, ex);
                }
                finally
                {
                    try
                    {
                        // Closing is attempted on every exit from the loop. A failure here is
                        // reported only through the event, because tcs is already completed by
                        // then.
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        OnProcessException?.Invoke(this, ex);
                    }
                    finally
                    {
                        webSocket.Dispose();
                    }
                }
            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return await tcs.Task;
        }

        private async Task<(CommandEntity command, string[] result)> ProcessAlgorithmCommand<TResult>(CommandEntity command, TaskCompletionSource<TResult> t)
        {
            // Command names match IProcessHandler members where nameof is used. Parameters are
            // bitmap variable names unless noted, and unknown commands are acknowledged with no
            // result.
            switch (command.Command)
            {
                case nameof(IProcessHandler.Assign):
                    {
                        await processHandler.Assign(GetVar(0), GetVar(1));
                        return (command, null);
                    }
                case nameof(IProcessHandler.CountWhite):
                    {
                        var result = await processHandler.CountWhite(GetVar(0));
                        return (command, new[] { result.ToString() });
                    }
                case nameof(IProcessHandler.Dispose):
                    {
                        await processHandler.Dispose(GetVar(0));
                        return (command, null);
                    }
                case nameof(IProcessHandler.LoadFile):
                    {
                        // For LoadFile the first parameter is the output variable and the second
                        // the file path, the reverse of the handler's argument order.
                        await processHandler.LoadFile(command.Parameters[1], command.Parameters[0]);
                        return (command, null);
                    }
                case nameof(IProcessHandler.MakeDifference):
                    {
                        // The first parameter names the output variable, and the next two name the
                        // input images.
                        await processHandler.MakeDifference(GetVar(1), GetVar(2), command.Parameters[0]);
                        return (command, null);
                    }
                case nameof(IProcessHandler.PHashSimilarity):
                    {
                        var res = await processHandler.PHashSimilarity(GetVar(0), GetVar(1));
                        // Invariant culture keeps the decimal point a dot, so 0.75 is sent as
                        // "0.75" on any machine.
                        return (command, new[] { res.ToString(CultureInfo.InvariantCulture) });
                    }
                case "Progress":
                    {
                        await processHandler.ReportProgress(double.Parse(command.Parameters[0], CultureInfo.InvariantCulture));
                        return (command, null);
                    }
                case "Result":
                    {
                        // The parameter is JSON for the whole result type, and parsing it
                        // completes the call.
                        t.TrySetResult(JsonConvert.DeserializeObject<TResult>(command.Parameters[0]));
                        return (command, null);
                    }
                case "Failure":
                    {
                        t.TrySetException(new ArgumentException(command.Parameters[0]));
                        return (command, null);
                    }
                case "AuthorizeResult":
                    {
                        t.TrySetResult((TResult)Convert.ChangeType(command.Parameters[0], typeof(TResult)));
                        return (command, null);
                    }
                default:
                    {
                        return (command, null);
                    }
            }
            RefVar<RBitmap> GetVar(in int index) => new RefVar<RBitmap>(command.Parameters[index]);
        }

        private async Task SendMessage(WebSocket webSocket, params CommandEntity[] entities)
        {
            // Every send, even a single command, goes out as a JSON array in one text frame.
            var sendString = JsonConvert.SerializeObject(entities);
            var msg = Encoding.UTF8.GetBytes(sendString);
            CountSend(msg);
            var arraySegment = new ArraySegment<byte>(msg);
            await webSocket.SendAsync(arraySegment, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        #region Count

        [System.Diagnostics.Conditional("DEBUG")]
        private static void ResetCounter()
        {
            SendBytes = 0;
            SendCount = 0;
            ReceiveBytes = 0;
            ReceiveCount = 0;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void CountReceive(int receiveBytes)
        {
            ReceiveBytes += receiveBytes;
            ++ReceiveCount;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void CountSend(int sendBytes)
        {
            SendBytes += sendBytes;
            ++SendCount;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void CountReceive(byte[] buff) => CountReceive(buff.Length);

        [System.Diagnostics.Conditional("DEBUG")]
        private static void CountSend(byte[] buff) => CountSend(buff.Length);

        #endregion Count
    }
}
