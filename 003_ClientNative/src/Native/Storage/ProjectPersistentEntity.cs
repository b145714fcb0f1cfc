/*
 * Holds the part of a Project that is saved between sessions: id, name, parameters, opaque data,
 * video info and upload time. Status, Progress and file paths are not saved. ToProject rebuilds
 * them from the project folder named by the id.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.Model;
using Newtonsoft.Json;
using System;
using System.IO.Abstractions;
using Serilog;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    internal class ProjectPersistentEntity
    {
        /// <summary>
        /// Needed so the serializer can create an instance before filling in the properties.
        /// </summary>
        public ProjectPersistentEntity()
        {
        }

        public ProjectPersistentEntity(Project project)
        {
            Id = project.Id;
            Name = project.Name;
            ArbitraryData = project.ArbitraryData;
            VideoInfo = project.VideoInfo;
            UploadTime = project.UploadTime;
            // Copies the parameters into a new object so the snapshot does not share the project's
            // instance.
            Parameters = new ImageProcessParameters(
                project.Parameters.Granularity,
                project.Parameters.DifferentTypeMinDifference,
                project.Parameters.SameTypeMaxDifference,
                project.Parameters.SimilarTypeMaxDifference,
                project.Parameters.SmoothTypeMinValue,
                project.Parameters.IsSameCombined,
                project.Parameters.ShortNoneCombiningMaxDurationInMs);
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public ImageProcessParameters Parameters { get; set; }

        public object ArbitraryData { get; set; }

        public VideoInfo VideoInfo { get; set; }

        public DateTime UploadTime { get; set; }

        /// <summary>
        /// Reusing the saved Id points the new Project at its existing folder. Its constructor
        /// therefore recomputes Status from the files on disk. The initializer then overwrites the
        /// fresh UploadTime and the default Parameters with the saved values.
        /// </summary>
        public Project ToProject(IActivityStorage activityStorage, IFileSystem fs, ILogger logger)
            => new Project(activityStorage, fs, logger, Id)
            {
                Name = Name,
                ArbitraryData = ArbitraryData,
                Parameters = Parameters,
                VideoInfo = VideoInfo,
                UploadTime = UploadTime
            };
    }
}
