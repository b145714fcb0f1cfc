/*
 * Keeps named images for the remote server in a concurrent dictionary and runs the image
 * operations the server requests on them. LoadFile and MakeDifference create variables, Assign
 * shares them and Dispose releases them. ReportProgress is forwarded to OnProgress subscribers.
 */
using Caltavio.VidSeg.Contracts.Reciprocity;
using Caltavio.VidSeg.VideoProcessor.ImageAlgorithm;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.VideoProcessor.Video
{
    internal class SlaveProcessHandler : IProcessHandler
    {
        /// <summary>
        /// Maps variable names to images; a missing name reads as null.
        /// </summary>
        private ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        public event EventHandler<double> OnProgress;

        public DirectoryInfo BasePath { get; private set; }

        public void SetBasePath(DirectoryInfo path)
        {
            BasePath = path;
        }

        public async Task Assign(RefVar<RBitmap> a, RefVar<RBitmap> b)
        {
            // Both names then refer to the same bitmap, so disposing either one disposes the
            // shared image.
            SetValue(a.Name, GetValue(b.Name));
        }

        public async Task<int> CountWhite(RefVar<RBitmap> image)
        {
            return ImageGraphic.CountWhite(GetValue(image.Name) as Bitmap);
        }

        /// <summary>
        /// The name is removed even when its value was missing or not disposable.
        /// </summary>
        public async Task Dispose(RefVar<RBitmap> obj)
        {
            (GetValue(obj.Name) as IDisposable)?.Dispose();
            RemoveValue(obj.Name);
        }

        public async Task<RefVar<RBitmap>> LoadFile(string path, string outputVariableName = null)
        {
            var outV = new RefVar<RBitmap>(outputVariableName);
            // When BasePath is set, the path is resolved inside it; otherwise the path is opened
            // as given.
            var img = (Bitmap)Image.FromFile(BasePath == null ? path : ResolveInBasePath(BasePath, path));
            SetValue(outV.Name, img);
            return outV;
        }

        public async Task<RefVar<RBitmap>> MakeDifference(RefVar<RBitmap> a, RefVar<RBitmap> b, string outputVariableName = null)
        {
            var outV = new RefVar<RBitmap>(outputVariableName);
            var diff = await Task.Run(() => ImageGraphic.MakeDifferenceBitmap(GetValue(a.Name) as Bitmap, GetValue(b.Name) as Bitmap));
            SetValue(outV.Name, diff);
            return outV;
        }

        public async Task<double> PHashSimilarity(RefVar<RBitmap> a, RefVar<RBitmap> b)
        {
            return ImageHashing.Similarity(GetValue(a.Name) as Bitmap, GetValue(b.Name) as Bitmap);
        }

        public async Task ReportProgress(double progress)
        {
            OnProgress?.Invoke(this, progress);
        }

        private static string ResolveInBasePath(DirectoryInfo baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir.FullName);
            // The trailing separator makes the prefix check compare whole folder names, so a base
            // of C:\data does not admit C:\data2\x.png.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(root, path));
            // Paths that leave the base after normalizing are rejected; for example, ..\x.png from
            // C:\data becomes C:\x.png.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The requested file is outside the base directory.");
            return fullPath;
        }

        private object GetValue(string name)
        {
            return cache.TryGetValue(name, out var value) ? value : null;
        }

        private void SetValue(string name, object value)
        {
            cache[name] = value;
        }

        private void RemoveValue(string name)
        {
            cache.TryRemove(name, out _);
        }
    }
}
