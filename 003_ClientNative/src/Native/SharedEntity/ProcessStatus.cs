/*
 * Processing states of a file. The values start at 1, so an unset field (0) matches no named
 * state.
 */
namespace Caltavio.VidSeg.Client.Native.SharedEntity
{
    public enum ProcessStatus
    {
        Ready = 1,

        Processing = 2,

        Processed = 3
    }
}
