/*
 * Reports the native client's version to the frontend. The version comes from the executing
 * assembly's file version info, and the frontend's own version is only logged.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.Controller.Request;
using Caltavio.VidSeg.Client.Native.Controller.Response;
using Caltavio.VidSeg.Client.Native.Service;

namespace Caltavio.VidSeg.Client.Native.Controller
{
    public class SystemController : Helper.Controller.ControllerBase
    {
        private readonly ResponseService responseService;
        private readonly SessionService sessionService;
        private readonly ILogger logger;


        public SystemController(ResponseService responseService, SessionService sessionService, ILogger logger)
        {
            this.responseService = responseService;
            this.sessionService = sessionService;
            this.logger = logger;
        }

        [Description("Retrieve native client version")]
        [Produce(ResponseStatus.Ok)]
        [Produce(ResponseStatus.BadRequest, code: ErrorCode.BadVersionNumber)]
        public async Task<IClientResponse<VersionResponse>> Version(VersionRequest request)
        {
            // The frontend version is logged only; it does not affect the response.
            logger.Information("receiving version from client: " + request.FrontendVersion);
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // This method always reports Compatible as true, whatever frontend version arrives.
            return this.Ok(new VersionResponse
            {
                Version = versionInfo.FileVersion, Compatible = true
            });
        }
    }
}
