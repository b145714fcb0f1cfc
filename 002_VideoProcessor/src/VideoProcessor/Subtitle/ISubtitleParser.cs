/*
 * Turns the full text of a subtitle file into timed cues.
 */
using Caltavio.VidSeg.Contracts.Data;

namespace Caltavio.VidSeg.VideoProcessor.Subtitle
{
    public interface ISubtitleParser
    {
        SubtitleEntity[] Parse(string content);
    }
}
