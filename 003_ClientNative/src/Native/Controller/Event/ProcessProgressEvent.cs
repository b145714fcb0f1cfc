/*
 * Payload of the Progress message. It reports one file's id, its ProcessStatus, and a completion
 * percentage between 0 and 100.
 */
using System.ComponentModel;

namespace Caltavio.VidSeg.Client.Native.Controller.Event
{
    [Description("Report processing file progress")]
    public class ProcessProgressEvent
    {
        public string? Id { get; set; }

        public SharedEntity.ProcessStatus Status { get; set; }

        /// <summary>
        /// in `[0.0, 100.0]`
        /// </summary>
        [Description("in `[0.0, 100.0]`")]
        public float Progress { get; set; }
    }
}
