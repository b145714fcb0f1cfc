/*
 * Models one processing project as a folder named by its id under the activity storage directory.
 * All of the project's files live directly in that folder. The constructor creates the folder and
 * derives Status from which result files already exist. Path helpers encode clip settings into
 * file names. Conversion methods copy state to and from the shared entity. Extension methods
 * elsewhere write the JSON files through the same IFileSystem.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.Client.Data;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Caltavio.VidSeg.VideoProcessor.Model;
using System;
using System.IO;
using System.IO.Abstractions;
using Serilog;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    /// <summary>
    /// Project class
    /// </summary>
    public class Project
    {
        private readonly IActivityStorage activityStorage;

        private readonly ILogger logger;

        /// <summary>
        /// Passing an existing id reopens that folder and keeps any files already in it; a null id
        /// starts a new project with a fresh GUID.
        /// </summary>
        public Project(IActivityStorage activityStorage, IFileSystem fs, ILogger logger, string id = null)
        {
            this.activityStorage = activityStorage;
            Fs = fs;
            this.logger = logger;
            Id = id ?? Guid.NewGuid().ToString();
            // Set to the current time here; callers restoring a saved project overwrite it
            // afterwards.
            UploadTime = DateTime.UtcNow;

            var basePath = Path.Combine(this.activityStorage.BaseDirectory.FullName, Id);
            BasePath = Fs.DirectoryInfo.FromDirectoryName(basePath);
            // Creating the folder up front lets later writes to its files succeed without
            // checking.
            if (!BasePath.Exists)
            {
                BasePath.Create();
            }

            GifPath = BasePath;
            VideoPath = BasePath;
            GifUriPath = string.Empty;
            VideoFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "video.mp4"));


            FramePath = BasePath;
            SubtitleFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "subtitle.json"));

            IndexHtmlFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "index.html"));
            FrameInfoFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "frames.json"));
            EditorDataFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "editor.json"));
            AnalyzedDataFile = Fs.FileInfo.FromFileName(Path.Combine(basePath, "analyzed.json"));

            // Processed only when analyzed.json, frames.json and editor.json all exist. Any other
            // mix, including a partial run, counts as Ready. The status is computed once and is
            // not recomputed when files change later.
            Status = AnalyzedDataFile.Exists && FrameInfoFile.Exists && EditorDataFile.Exists
                ? ProcessStatus.Processed
                : ProcessStatus.Ready;
        }

        public string Id { get; }

        public IFileInfo VideoFile { get; }

        public IDirectoryInfo BasePath { get; }

        public IDirectoryInfo FramePath { get; }

        public IDirectoryInfo GifPath { get; }

        public IDirectoryInfo VideoPath { get; }

        public IFileInfo IndexHtmlFile { get; }

        public IFileInfo FrameInfoFile { get; }

        public IFileInfo EditorDataFile { get; }

        public IFileInfo AnalyzedDataFile { get; }

        public string GifUriPath { get; }

        public bool IsSubtitleExist => SubtitleFile.Exists;

        public IFileInfo SubtitleFile { get; }

        /// <summary>
        /// New projects start with the default preset until Update or a restore replaces it.
        /// </summary>
        public ImageProcessParameters Parameters { get; set; } = PresetData.Default;

        public string Name { get; set; }

        public ProcessStatus Status { get; set; }

        public double Progress { get; set; }

        public object ArbitraryData { get; set; }

        public VideoInfo VideoInfo { get; set; }

        public DateTime UploadTime { get; internal set; }

        internal IFileSystem Fs { get; }


        /// <summary>
        /// Encodes each argument into the file name, so each setting combination maps to its own
        /// file. A null argument leaves an empty segment. For example, start 1.5 s, end 3 s, fps
        /// 12.5, width 320 and nothing else gives "gif_1500_3000_12_5_320_____.gif".
        /// </summary>
        public string GetGifPath(TimeSpan start, TimeSpan end,
            float? fps = null, int? width = null, int? fileSize = null,
            int? offsetX = null, int? offsetY = null, int? cropWidth = null, int? cropHeight = null)
            => Path.Combine(GifPath.FullName, "gif"
                                              + $"_{(int)start.TotalMilliseconds}"
                                              + $"_{(int)end.TotalMilliseconds}"
                                              + $"_{fps}".Replace(".", "_")
                                              + $"_{width}"
                                              + $"_{fileSize}"
                                              + $"_{offsetX}"
                                              + $"_{offsetY}"
                                              + $"_{cropWidth}"
                                              + $"_{cropHeight}"
                                              + ".gif");

        /// <summary>
        /// Start 1.5 s and end 3 s give "video_1500_3000.mp4"; fractional milliseconds are
        /// truncated.
        /// </summary>
        public string GetVideoPath(TimeSpan start, TimeSpan end) => Path.Combine(VideoPath.FullName, "video"
            + $"_{(int)start.TotalMilliseconds}"
            + $"_{(int)end.TotalMilliseconds}"
            + ".mp4");

        /// <summary>
        /// Recursively deletes the whole project folder, including the video, generated clips and
        /// all JSON files.
        /// </summary>
        internal void CleanDiskFiles()
        {
            if (BasePath.Exists)
            {
                BasePath.Delete(true);
            }
        }

        /// <summary>
        /// Builds a new ImageProcessParameters from the fields, so the entity does not share the
        /// project's parameters object.
        /// </summary>
        internal ProcessFileEntity ToFileEntity() => new ProcessFileEntity
        {
            Id = Id,
            Name = Name,
            Status = Status,
            HasSubtitle = IsSubtitleExist,
            ArbitraryData = ArbitraryData,
            Parameters = new ImageProcessParameters(
                Parameters.Granularity,
                Parameters.DifferentTypeMinDifference,
                Parameters.SameTypeMaxDifference,
                Parameters.SimilarTypeMaxDifference,
                Parameters.SmoothTypeMinValue,
                Parameters.IsSameCombined,
                Parameters.ShortNoneCombiningMaxDurationInMs)
        };

        /// <summary>
        /// A failed delete is only logged. Refresh then updates the cached Exists, so
        /// IsSubtitleExist reports what is actually on disk.
        /// </summary>
        internal void RemoveSubtitle()
        {
            if (!IsSubtitleExist)
            {
                return;
            }

            try
            {
                SubtitleFile.Delete();
            }
            catch (Exception e)
            {
                logger.Warning(e, "failed to delete subtitle");
            }

            SubtitleFile.Refresh();
        }

        /// <summary>
        /// Applies a partial update, where each null field or parameter keeps its current value. A
        /// null Parameters keeps every current setting. Id, Status and HasSubtitle from the entity
        /// are ignored.
        /// </summary>
        internal void Update(ProcessFileEntity video)
        {
            Name = video.Name ?? Name;
            ArbitraryData = video.ArbitraryData ?? ArbitraryData;
            Parameters = new ImageProcessParameters(
                video.Parameters?.Granularity ?? Parameters.Granularity,
                video.Parameters?.DifferentTypeMinDifference ?? Parameters.DifferentTypeMinDifference,
                video.Parameters?.SameTypeMaxDifference ?? Parameters.SameTypeMaxDifference,
                video.Parameters?.SimilarTypeMaxDifference ?? Parameters.SimilarTypeMaxDifference,
                video.Parameters?.SmoothTypeMinValue ?? Parameters.SmoothTypeMinValue,
                video.Parameters?.IsSameCombined ?? Parameters.IsSameCombined,
                video.Parameters?.ShortNoneCombiningMaxDurationInMs
                    ?? Parameters.ShortNoneCombiningMaxDurationInMs);
        }
    }
}
