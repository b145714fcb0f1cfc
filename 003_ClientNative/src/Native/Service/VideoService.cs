/*
 * Wraps the extract service for GIF, clip and metadata extraction, and runs a background queue
 * that processes projects by id, at most ParallelTaskNumber at a time. EnqueueProject adds an id
 * and starts the loop. A lock-guarded flag keeps a single loop running, and that loop dequeues
 * ids, starts Process for each and polls every 10 ms until the queue is empty and no task is
 * running. Process loads the project, runs VideoTask and writes frames, analysis and editor data
 * onto the project. It reports progress through SessionService and a ProcessProgressEvent sent via
 * ResponseService. Any failure resets the project to Ready.
 */
using Fleck;
using Serilog;
using Caltavio.VidSeg.Client.Native.Controller.Event;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Client.Native.WebSocket;
using Caltavio.VidSeg.VideoProcessor.Ffmpeg;
using Caltavio.VidSeg.VideoProcessor.Model;
using Caltavio.VidSeg.VideoProcessor.Video;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native.Service
{
    public class VideoService
    {
        /// <summary>
        /// The loop starts no new project while this many Process tasks are still unfinished.
        /// </summary>
        private const int ParallelTaskNumber = 2;

        private readonly IExtractService extractService;
        private readonly IActivityStorage activityStorage;
        private readonly SessionService sessionService;
        private readonly ResponseService responseService;
        private readonly ILogger logger;
        private readonly ConcurrentQueue<string> queueProjects;
        private readonly ServerSettings settings;
        private readonly IHardwareService hardwareService;
        /// <summary>
        /// True while a processing loop is alive; it is read and written only under lockProcessing.
        /// </summary>
        private bool isProcessing;
        private object lockProcessing = new object();

        public VideoService(IExtractService extractService, IHardwareService hardwareService, IActivityStorage activityStorage, SessionService sessionService, ResponseService responseService, ILogger logger, ServerSettings settings)
        {
            this.extractService = extractService;
            this.activityStorage = activityStorage;
            this.sessionService = sessionService;
            this.responseService = responseService;
            this.logger = logger;
            this.settings = settings;
            this.hardwareService = hardwareService;
            queueProjects = new ConcurrentQueue<string>();
        }

        public async Task ExtractGif(string filePath, TimeSpan start, TimeSpan end, float fps, int width, string gifPath)
        {
            // TimeSpans go through as float seconds; for example, 1 minute 30 seconds becomes 90.
            await extractService.ExtractGif(filePath, (float)start.TotalSeconds, (float)end.TotalSeconds, fps, width, gifPath);
        }

        public async Task ExtractVideo(string filePath, TimeSpan start, TimeSpan end, string videoPath, string encodeType)
        {
            await extractService.ExtractVideo(filePath, (float)start.TotalSeconds, (float)end.TotalSeconds, videoPath, encodeType);
        }

        public async Task<(VideoInfo, string message)> ExtractVideoInfo(IFileInfo filePath)
        {
            try
            {
                VideoInfo videoInfo = await extractService.ExtractVideoInfo(filePath.FullName);

                return (videoInfo, null);
            }
            catch (FormatException ex)
            {
                // Only FormatException becomes a message with a default VideoInfo; other
                // exceptions propagate to the caller.
                return (default, ex.Message);
            }
        }

        public async Task EnqueueProject(string id)
        {
            queueProjects.Enqueue(id);

            // If a loop is already running, this returns at once and the running loop picks up the
            // new id.
            await StartLoopProcessing(CancellationToken.None);
        }

        public async Task StartLoopProcessing(CancellationToken cancellationToken)
        {
            // Check and set happen together under the lock, so two concurrent callers cannot both
            // start a loop.
            lock (lockProcessing)
            {
                if (isProcessing)
                {
                    return;
                }
                isProcessing = true;
            }

            // StartNew with an async delegate hands back the inner task without awaiting it, so
            // this await finishes once the loop first yields, not when the queue is drained.
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    logger.Information("Project queue started processing.");
                    List<Task> procList = new List<Task>();
                    // Cancellation is checked only between iterations; Process tasks already
                    // running are not cancelled.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        RemoveCompletedTasks(procList);
                        if (procList.Count >= ParallelTaskNumber)
                        {
                            await WaitShortly();
                        }
                        else if (!await TryStartNextProject(procList, cancellationToken))
                        {
                            // The loop exits only when the queue is empty and nothing is running.
                            // While tasks are still running it keeps polling, so ids enqueued
                            // meanwhile are still picked up.
                            if (!procList.Any())
                            {
                                break;
                            }
                            await WaitShortly();
                        }
                    }
                }
                finally
                {
                    logger.Information("Project queue completed processing.");
                    lock (lockProcessing)
                    {
                        isProcessing = false;
                    }
                    // An id enqueued after the loop decided to exit but before the flag was
                    // cleared would have seen isProcessing as true and returned. Restarting here
                    // keeps such an id from sitting in the queue unprocessed.
                    if (!queueProjects.IsEmpty && !cancellationToken.IsCancellationRequested)
                    {
                        await StartLoopProcessing(cancellationToken);
                    }
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            async Task<bool> TryStartNextProject(List<Task> procList, CancellationToken ct)
            {
                if (!queueProjects.TryDequeue(out string id))
                {
                    return false;
                }

                // The task is tracked in procList so the count check above limits how many
                // projects run at once.
                Task task = Process(id);
                procList.Add(task);
                // As with the outer StartNew, this await does not wait for the project to finish,
                // so the loop goes on to dequeue or poll.
                await Task.Factory.StartNew(async () =>
                {
                    await task;
                }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return true;
            }

            async Task WaitShortly()
            {
                await Task.Delay(10);
            }

            void RemoveCompletedTasks(List<Task> procList)
            {
                // ToArray takes a snapshot, because removing items while enumerating the lazy
                // Where over the same list would throw.
                foreach (Task completed in procList.Where(a => a.IsCompleted).ToArray())
                {
                    procList.Remove(completed);
                }
            }
        }

        private async Task Process(string id)
        {
            logger.Information("prepare to process video [" + id + "].");
            // The same Project instance is mutated by ProcessVideoFile (Status, Progress) and read
            // by the progress callback below. The first OnStatusChanged therefore reports the
            // project before processing begins.
            Project proj = activityStorage.GetProject(id);

            // notify ui now processing...
            OnStatusChanged(proj);

            // extract and analyze video file
            await ProcessVideoFile(
                configure: new VideoConfigure() 
                { 
                    FfmpegBinaryPath = "ffmpeg.exe", 
                    AlgoServerUrl = settings.AlgoServer,
                    CombinedToken = activityStorage.GetToken() + "|" + hardwareService.GetMachineGuid()
                },
                proj: proj,
                logger: logger,
                progressed: async () => 
                {
                    // Exceptions are caught here so a failed notification does not abort
                    // processing. A false result from TrySendCommand, as before ResponseService is
                    // set up, is simply ignored.
                    try
                    {
                        OnStatusChanged(proj);

                        // notify ui process progress changed.
                        await responseService.TrySendCommand(
                            new ClientEventEntity(
                                nameof(ProcessProgressEvent),
                                new ProcessProgressEvent() 
                                { 
                                    Id = id, 
                                    Progress = (float)proj.Progress, 
                                    Status = proj.Status 
                                })
                        );
                    }
                    catch (ConnectionNotAvailableException ex)
                    {
                        // A missing connection is expected, for example when no UI is attached, so
                        // it is logged at information level rather than as an error.
                        logger.Information("connection not available: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "exception when process progressed");
                    }
                });
        }

        private async static Task ProcessVideoFile(VideoConfigure configure, Project proj, ILogger logger, Func<Task> progressed)
        {
            try
            {
                // Taken only to log the elapsed seconds once processing succeeds.
                DateTime startTime = DateTime.Now;

                // process video file including extract and analyze.
                VideoTask videoTask = new VideoTask(configure);
                // Set before processing starts, so every progress report sent during the run
                // carries Processing.
                proj.Status = ProcessStatus.Processing;
                var (frames, analyzeResult) = await videoTask.ProcessVideoFileAsync(
                    new FileInfo(proj.VideoFile.FullName), 
                    new DirectoryInfo(proj.FramePath.FullName), 
                    proj.GetSubtitles(), 
                    proj.Parameters, async (progress) => 
                    { 
                        // Progress is stored on the project before the callback runs, because the
                        // callback reads proj.Progress to build the event.
                        proj.Progress = progress; 
                        await progressed?.Invoke(); 
                    });

                // write local.
                frames.Write(proj);
                // Frames, the analysis, and the editor data derived from its sections are written
                // in that order. Status becomes Processed only after all three writes succeed; a
                // failed write falls to the catch blocks and resets the project to Ready.
                analyzeResult.Write(proj);
                analyzeResult.Sections.CombineToInitialEditorData().Write(proj);

                // sucessful now.
                proj.Status = ProcessStatus.Processed;
                // A final report, so the UI sees the Processed status together with the last
                // progress value.
                await progressed?.Invoke();

                // log
                logger.Information("video [" + proj.Id + "] processed." +
                    string.Format(" Total {0} frames, divided into {1} sections.", frames.Files.Length, analyzeResult.Sections.Length) +
                    string.Format(" Cost {0:0.00}s.", (DateTime.Now - startTime).TotalSeconds));
            }
            catch (UnauthorizedAccessException ex)
            {
                // Handled like any other failure, only logged at debug level instead of warning.
                logger.Debug(ex, "unauthorize to process video file.");

                SetProcessStatusReady(proj, logger, progressed);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, "failed to process video in background.");

                SetProcessStatusReady(proj, logger, progressed);
            }
        }

        private static void SetProcessStatusReady(Project proj, ILogger logger, Func<Task> progressed)
        {
            // set project status to ready.
            proj.Status = ProcessStatus.Ready;
            try
            {
                // The returned task is not awaited, so this catch sees only exceptions thrown
                // before the callback first yields. The callback passed from Process catches its
                // own exceptions anyway.
                progressed?.Invoke();
            }
            catch (Exception pe)
            {
                logger.Warning(pe, "failed to invoke progressed callback.");
            }
        }

        private void OnStatusChanged(Project file)
        {
            // The service itself is passed as sender to the session callback.
            sessionService.FireStatusChangedEvent(this, file);
        }
    }
}
