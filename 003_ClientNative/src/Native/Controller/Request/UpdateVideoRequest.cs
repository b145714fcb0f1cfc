using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using System.ComponentModel;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// Each entry pairs an Id with the Name to store; other fields are dropped.
    /// </summary>
    public class UpdateVideoRequest : IClientRequest
    {
        /// <summary>
        /// Only `Id` and `Name` field is accepted
        /// </summary>
        [Description("Only `Id` and `Name` field is accepted")]
        public ProcessFileEntity[]? Videos { get; set; }
    }
}
