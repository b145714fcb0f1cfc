/*
 * Serializes the project's data objects with Newtonsoft.Json into the project's fixed files, and
 * reads subtitles and editor data back. All file access goes through the project's IFileSystem.
 * Each write replaces the whole file.
 */
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Newtonsoft.Json;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    public static class ProjectExtentions
    {
        public static void Write(this FrameInfoFile frameInfoFile, Project p)
        {
            p.Fs.File.WriteAllText(p.FrameInfoFile.FullName, JsonConvert.SerializeObject(frameInfoFile));
        }

        public static void Write(this FrameAnalyzeResult frameAnalyzeResult, Project p)
        {
            p.Fs.File.WriteAllText(p.AnalyzedDataFile.FullName, JsonConvert.SerializeObject(frameAnalyzeResult));
        }

        /// <summary>
        /// Refresh is needed so that IsSubtitleExist and GetSubtitles see the newly written file.
        /// </summary>
        public static void Write(this SubtitleEntity[] subtitles, Project p)
        {
            p.Fs.File.WriteAllText(p.SubtitleFile.FullName, JsonConvert.SerializeObject(subtitles));
            p.SubtitleFile.Refresh();
        }

        public static void Write(this InitialEditorData editorData, Project p)
        {
            p.Fs.File.WriteAllText(p.EditorDataFile.FullName, JsonConvert.SerializeObject(editorData));
        }

        /// <summary>
        /// Returns an empty array when there is no subtitle file, so callers need no null check.
        /// </summary>
        public static SubtitleEntity[] GetSubtitles(this Project p)
            => p.IsSubtitleExist 
            ? JsonConvert.DeserializeObject<SubtitleEntity[]>(p.Fs.File.ReadAllText(p.SubtitleFile.FullName))
            : new SubtitleEntity[0];

        /// <summary>
        /// Checks the file system directly rather than the cached file info. It returns untyped
        /// JSON, or an empty object when editor.json is absent.
        /// </summary>
        public static object GetEditorData(this Project p)
            => p.Fs.File.Exists(p.EditorDataFile.FullName)
              ? JsonConvert.DeserializeObject(p.Fs.File.ReadAllText(p.EditorDataFile.FullName))
              : new object();
    }
}
