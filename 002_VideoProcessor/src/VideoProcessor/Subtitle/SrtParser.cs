/*
 * Parses SRT text with the shared routine in ParserBase.
 */
using Caltavio.VidSeg.Contracts.Data;


namespace Caltavio.VidSeg.VideoProcessor.Subtitle
{
    public sealed class SrtParser : ParserBase
    {
        public override SubtitleEntity[] Parse(string content)
        {
            return SrtParserBase(content);
        }
    }
}
