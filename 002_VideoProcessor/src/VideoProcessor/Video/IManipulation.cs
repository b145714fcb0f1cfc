namespace Caltavio.VidSeg.VideoProcessor.Video
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Contracts.Data;
    using Contracts.Reciprocity;

    /// <summary>
    ///     The Manipulation interface for Manipulation which define
    ///     the methods of that class should be implemented by
    /// </summary>
    internal interface IManipulation
    {
        /// <summary>
        ///     Represents an <see cref="EventArgs"/> object(<see cref="Exception"/> class) that contains the error occurred in
        ///     process.
        /// </summary>
        event EventHandler<Exception> OnProcessException;

        /// <summary>
        ///     Asynchronous method that creates processed images of captured input images.
        /// </summary>
        /// <param name="inputPath">the input images path info</param>
        /// <param name="parameters">the parameters of video segmentation</param>
        /// <param name="progress">the progress interface that will be invoked when image is processed</param>
        /// <returns>the Task of processed images within <see cref="FrameAnalyzeResult"/></returns>
        Task<FrameAnalyzeResult> ProcessImages(
            DirectoryInfo inputPath,
            FrameFileEntity[] files,
            SubtitleEntity[] subtitles,
            ImageProcessParameters parameters,
            Action<double> progress = null);

        /// <summary>
        ///     Applies the parameters to the processed images
        /// </summary>
        Task<Section[]> ApplyParameters(
            FrameAnalyzeEntity[] frames,
            SubtitleEntity[] subtitles,
            ImageProcessParameters pars);

        /// <summary>
        /// The token is passed as one combined string. The boolean outcome is known only when the
        /// returned task completes, so callers must await it before acting on the result.
        /// </summary>
        Task<bool> Authorize(string combinedToken);
    }
}
