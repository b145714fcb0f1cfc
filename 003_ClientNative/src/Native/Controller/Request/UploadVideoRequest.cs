using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using System.ComponentModel;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    /// <summary>
    /// File arrives as a multipart form part rather than in the JSON body. It is null when that
    /// part is missing.
    /// </summary>
    public class UploadVideoRequest : IClientRequest
    {
        /// <summary>
        /// using multipart form to upload file, field name is `File`
        /// </summary>
        [Description("using multipart form to upload file, field name is `File`")]
        public FormFileUpload? File { get; set; }
    }
}
