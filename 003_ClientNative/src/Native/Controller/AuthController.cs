/*
 * Connects the client to a remote auth server for login by QR code, login-status polling, user
 * info, a poster text showing the expiry date, local logout and activation-key redemption. Every
 * remote action runs through RemoteCall, which creates a UTF-8 WebClient, runs the action and
 * turns failures into BadGateway or BadRequest results. It uses a per-call WebException handler
 * when one is given, and otherwise a default mapping. The session token lives in activityStorage:
 * GetLoginStatus writes it on success, LogOut clears it, and RetrieveUserInfo and ActivateKey read
 * it. The machine GUID read at construction is sent as the hwid query parameter.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.Controller.Request;
using Caltavio.VidSeg.Client.Native.Controller.Response;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Client.Properties;
using Serilog;
using SmartFormat;

namespace Caltavio.VidSeg.Client.Native.Controller
{
    public class AuthController : ControllerBase
    {
        /// <summary>
        /// These paths are appended to baseUrl. The QR path is sent as a POST with an empty body
        /// through UploadStringTaskAsync, while the status, user-info and key paths are fetched
        /// with GET.
        /// </summary>
        private const string LoginQrCodePath = "/wx/login_qr";
        private const string LoginStatusPath = "/wx/login_status";

        private const string GetWxUserInfoRoute = "/wx/user_info";

        private const string ActivateKeyRoute = "/wx/key";
        private readonly ResponseService responseService;
        private readonly SessionService sessionService;
        private readonly IActivityStorage activityStorage;
        private readonly ServerSettings settings;
        private readonly ILogger logger;
        private readonly string baseUrl;
        private readonly string hwid;

        public AuthController(
            ResponseService responseService,
            SessionService sessionService,
            IActivityStorage activityStorage,
            IHardwareService hardwareService,
            ServerSettings settings,
            ILogger logger)
        {
            this.responseService = responseService;
            this.sessionService = sessionService;
            this.activityStorage = activityStorage;
            this.settings = settings;
            this.logger = logger;
            // The auth server address is copied once here, so every request built by this instance
            // uses the value present at construction.
            baseUrl = this.settings.AuthServer;

            // The machine GUID is read once and reused in the query strings of the QR, user-info
            // and activation requests.
            hwid = hardwareService.GetMachineGuid();
        }

        [Description("Get arbitrary markdown text from native client")]
        [Produce(ResponseStatus.Ok, -1)]
        public async Task<IClientResponse<GetPosterResponse>> GetPoster(GetPosterRequest request)
        {
            // The poster needs the user's expiry date, so it first fetches user info. Any non-Ok
            // result, such as NotLogin when no token is stored, is passed on with its Error and
            // Status, and Response is left unset.
            var userResult = await RetrieveUserInfo();
            if (userResult.Status != ResponseStatus.Ok)
            {
                return new ClientResponse<GetPosterResponse>()
                {
                    Error = userResult.Error,
                    Status = userResult.Status
                };
            }

            // SmartFormat fills the ExpireDate placeholder in the resource text with the expiry
            // converted to local time.
            return Ok(new GetPosterResponse()
            {
                Poster = Smart.Format(Resources.Auth_GetPoster_DefaultText, new { ExpireDate = userResult.Response.ExpireDate.ToLocalTime() }),
            });
        }

        [Description("Get login qr code")]
        [Produce(ResponseStatus.Ok, -1)]
        [Produce(ResponseStatus.BadGateway, ErrorCode.NetworkIssue)]       // web exception
        [Produce(ResponseStatus.BadGateway, ErrorCode.UnknownIssue)]       // unknown bad gateway
        public async Task<IClientResponse<GetQrCodeResponse>> GetQrCode(GetQrCodeRequest request)
        {
            // No WebException handler is passed, so any network or HTTP error status becomes
            // BadGateway NetworkIssue. Other exceptions, such as unreadable JSON, become
            // UnknownIssue.
            return await RemoteCallResponse(async (wc) =>
            {
                var resp = await wc.UploadStringTaskAsync($"{baseUrl}{LoginQrCodePath}?hwid={hwid}", string.Empty);
                // The anonymous instance only gives DeserializeAnonymousType the shape of the JSON
                // to read, with a url and a token string; its own values are never used.
                var o = new { url = string.Empty, token = string.Empty };
                var respo = JsonConvert.DeserializeAnonymousType(resp, o);
                return Ok(new GetQrCodeResponse
                {
                    QrCode = respo.url,
                    AuthToken = respo.token
                });
            });
        }

        [Description("Get specific login status")]
        [Produce(ResponseStatus.Ok, -1)]
        [Produce(ResponseStatus.BadGateway, ErrorCode.NetworkIssue)]       // web exception
        [Produce(ResponseStatus.BadGateway, ErrorCode.UnknownIssue)]       // unknown bad gateway
        [Produce(ResponseStatus.BadGateway, ErrorCode.UnknownProtocolError)]       // unknown protocol error
        [Produce(ResponseStatus.BadRequest, ErrorCode.UnknownStatusCode)]       // unknown status code
        [Produce(ResponseStatus.BadRequest, ErrorCode.Expired)]       // status code GONE, qr code expired
        public async Task<IClientResponse<GetLoginStatusResponse>> GetLoginStatus(GetLoginStatusRequest request)
        {
            // This method polls whether the QR login identified by the token from GetQrCode has
            // completed.
            return await RemoteCallResponse(async (wc) =>
            {
                var resp = await wc.DownloadStringTaskAsync($"{baseUrl}{LoginStatusPath}?token={request.AuthToken}");
                var o = new { isLoggedIn = false, token = string.Empty };
                var respo = JsonConvert.DeserializeAnonymousType(resp, o);
                // The server's session token is stored only on a successful login. A false
                // isLoggedIn just reports that the login is still pending and leaves any stored
                // token untouched.
                if (respo.isLoggedIn)
                {
                    activityStorage.SetToken(respo.token);
                }

                return Ok(new GetLoginStatusResponse
                {
                    IsLoggedIn = respo.isLoggedIn
                });
            }, async wex =>
            {
                // The checks run from general to specific. A failure without an HTTP response
                // gives NetworkIssue, a protocol error without an HttpWebResponse gives
                // UnknownProtocolError, 410 Gone gives Expired, and any other status gives
                // UnknownStatusCode.
                if (wex.Status != WebExceptionStatus.ProtocolError)
                {
                    logger.Warning(wex, "refresh status found unknown web exception");
                    return BadGateway<GetLoginStatusResponse>(ErrorCode.NetworkIssue, "refresh status found unknown web exception");
                }

                var wexResponse = wex.Response as HttpWebResponse;
                if (wexResponse == null)
                {
                    logger.Warning(wex, "refresh status found unknown protocol error");
                    return BadGateway<GetLoginStatusResponse>(ErrorCode.UnknownProtocolError, "refresh status found unknown protocol error");
                }

                if (wexResponse.StatusCode == HttpStatusCode.Gone)
                {
                    return BadRequest<GetLoginStatusResponse>(ErrorCode.Expired, "qr code expired");
                }

                logger.Warning(wex, "refresh status found unknown status code");
                return BadRequest<GetLoginStatusResponse>(ErrorCode.UnknownStatusCode, "refresh status found unknown status code");
            });
        }

        [Description("Get user information")]
        [Produce(ResponseStatus.Ok, -1)]
        [Produce(ResponseStatus.BadGateway, ErrorCode.NetworkIssue)]       // web exception
        [Produce(ResponseStatus.BadGateway, ErrorCode.UnknownIssue)]       // unknown bad gateway
        [Produce(ResponseStatus.BadRequest, ErrorCode.NotLogin)]       // not login
        public async Task<IClientResponse<GetUserInfoResponse>> GetUserInfo(GetUserInfoRequest request)
        {
            // This delegates to RetrieveUserInfo, the same lookup GetPoster uses.
            return await RetrieveUserInfo();
        }

        [Description("Log out (local) session")]
        [Produce(ResponseStatus.Ok, -1)]
        public async Task<IClientResponse> LogOut(LogOutRequest request)
        {
            // Logout is local only. Clearing the stored token makes later RetrieveUserInfo and
            // ActivateKey calls fail with not login before any request is sent, and the server is
            // not contacted.
            activityStorage.SetToken(null);
            return Ok();
        }

        [Description("Activate key to extend the expiration date of current user")]
        [Produce(ResponseStatus.Ok, -1)]
        [Produce(ResponseStatus.BadGateway, 140)]       // web exception
        [Produce(ResponseStatus.BadGateway, 199)]       // unknown bad gateway
        [Produce(ResponseStatus.BadGateway, 198)]       // unknown protocol error
        [Produce(ResponseStatus.BadRequest, 197)]       // unknown status code
        [Produce(ResponseStatus.BadRequest, 147)]       // not login
        [Produce(ResponseStatus.BadRequest, 142)]       // failed to authorize
        [Produce(ResponseStatus.BadRequest, 143)]       // user locked
        [Produce(ResponseStatus.BadRequest, 145)]       // key expired
        [Produce(ResponseStatus.BadRequest, 144)]       // key not found
        [Produce(ResponseStatus.BadRequest, 146)]       // key already used
        public async Task<IClientResponse> ActivateKey(ActivateKeyRequest request)
        {
            // The result is untyped, so this calls RemoteCall directly. Numeric client codes are
            // used here in place of ErrorCode names, and they match the Produce attributes above.
            return await RemoteCall(async wc =>
            {
                var token = activityStorage.GetToken();
                // A missing or empty token is rejected with 147 before any request is made.
                if (string.IsNullOrEmpty(token))
                {
                    return BadRequest<GetUserInfoResponse>(147, "not login");
                }

                // The response body is ignored. Success means only that the server answered
                // without an error status, because WebClient raises a WebException for error
                // statuses.
                await wc.DownloadStringTaskAsync($"{baseUrl}{ActivateKeyRoute}?token={token}&hwid={hwid}&key={request.Key}");
                return Ok();
            }, async wex =>
            {
                if (wex.Status != WebExceptionStatus.ProtocolError)
                {
                    logger.Warning(wex, "activate key found unknown web exception");
                    return BadGateway<GetLoginStatusResponse>(140, "activate key found unknown web exception");
                }

                var wexResponse = wex.Response as HttpWebResponse;
                if (wexResponse == null)
                {
                    logger.Warning(wex, "activate key found unknown protocol error");
                    return BadGateway<GetLoginStatusResponse>(198, "activate key found unknown protocol error");
                }

                // 401 and 403 map straight to 142 and 143. Only 400 carries a JSON body with a
                // server-side code that needs further mapping.
                if (wexResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return BadRequest(142, "failed to authorize");
                }

                if (wexResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    return BadRequest(143, "user locked");
                }

                if (wexResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    // These start at default values so the catch block can still describe how far
                    // parsing got. If reading the stream fails, respString is still null, and the
                    // description logs an empty body.
                    int errCode = 0;
                    string respString = null;
                    string reason = null;
                    try
                    {
                        // The 400 body is expected as JSON with string fields reason and code. An
                        // example is {"reason":"...","code":"201"}, which gives errCode 201.
                        respString = new StreamReader(wexResponse.GetResponseStream()).ReadToEnd();
                        var o = new { reason = string.Empty, code = string.Empty };
                        o = JsonConvert.DeserializeAnonymousType(respString, o);
                        reason = o.reason;
                        // If the code is not an integer, for example "abc", the result is
                        // BadGateway 196 carrying the server's reason text, and the switch below
                        // is skipped.
                        if (!int.TryParse(o.code, out errCode))
                        {
                            logger.Warning("cannot parse code in response. body: " + respString);
                            return BadGateway(196, reason);
                        }
                    }
                    catch (Exception e)
                    {
                        // The log shows the reason and code when a reason was read, and otherwise
                        // the raw body.
                        var desc = string.IsNullOrWhiteSpace(reason) ? "body: " + respString : $"reason: {reason}, code: {errCode}";
                        logger.Warning(e, "unable to read response correctly. " + desc);
                        return BadRequest(199, "unable to read response correctly");
                    }

                    // Server codes are translated to client codes: 201 becomes 145, 200 becomes
                    // 144 and 202 becomes 146. Any other value, such as 0 or 100, falls to the
                    // default and returns 199.
                    switch (errCode)
                    {
                        case AuthErrorCode.ActivationKeyExpired:
                            return BadRequest(145, "KeyExpired");
                        case AuthErrorCode.ActivationKeyNotFound:
                            return BadRequest(144, "KeyNotFound");
                        case AuthErrorCode.ActivationKeyUsed:
                            return BadRequest(146, "KeyUsed");
                        default:
                            logger.Debug($"failed to recognize code[{errCode}]");
                            return BadRequest(199, $"failed to recognize code[{errCode}]");
                    }
                }

                // Any other HTTP status, for example 500, is reported as 197.
                logger.Warning(wex, "activate key found unknown status code");
                return BadRequest<GetLoginStatusResponse>(197, "activate key found unknown status code");
            });
        }

        /// <summary>
        /// Both GetUserInfo and GetPoster rely on this. Without a stored token it returns NotLogin
        /// with no network call. With no WebException handler, HTTP error statuses from the server,
        /// such as an expired session, surface as BadGateway NetworkIssue.
        /// </summary>
        private async Task<IClientResponse<GetUserInfoResponse>> RetrieveUserInfo()
        {
            return await RemoteCallResponse(async (wc) =>
            {

                var token = activityStorage.GetToken();
                if (string.IsNullOrEmpty(token))
                {
                    return BadRequest<GetUserInfoResponse>(ErrorCode.NotLogin, "not login");
                }

                var respString = await wc.DownloadStringTaskAsync($"{baseUrl}{GetWxUserInfoRoute}?token={token}&hwid={hwid}");
                var resp = GetUserInfoResponse.ParseJson(respString);
                return Ok(resp);
            });
        }

        /// <summary>
        /// Adapts typed delegates to RemoteCall's untyped signature and repackages the result.
        /// Error and Status are copied, and Response is cast back to T. A null handler stays null,
        /// so RemoteCall's default WebException mapping still applies.
        /// </summary>
        private async Task<IClientResponse<T>> RemoteCallResponse<T>(Func<WebClient, Task<IClientResponse<T>>> action, Func<WebException, Task<IClientResponse<T>>> webExHandler = null)
        {
            var resp = await RemoteCall(async wc =>
            {
                return await action(wc);
            }, webExHandler == null ? null : new Func<WebException, Task<IClientResponse>>(async wex =>
            {
                return await webExHandler(wex);
            }));
            return new ClientResponse<T>()
            {
                Error = resp.Error,
                Response = (T)resp.Response,
                Status = resp.Status
            };
        }

        /// <summary>
        /// Runs one remote action with a new WebClient and maps its failures. The action's own
        /// result is returned unchanged. A WebException goes to the handler when one is given, and
        /// otherwise becomes BadGateway NetworkIssue. Any other exception becomes BadGateway
        /// UnknownIssue.
        /// </summary>
        private async Task<IClientResponse> RemoteCall(Func<WebClient, Task<IClientResponse>> action, Func<WebException, Task<IClientResponse>> webExHandler = null)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    // Responses are decoded as UTF-8 no matter what charset the server declares.
                    wc.Encoding = System.Text.Encoding.UTF8;
                    // The action is awaited inside the using block, so the client is disposed only
                    // after the action's requests finish. Returning the task without awaiting it
                    // would dispose the client while requests were still in flight.
                    return await action(wc);
                }
            }
            catch (WebException e)
            {
                if (webExHandler == null)
                {
                    logger.Warning(e, "failed to get remote info due to web exception.");
                    return BadGateway(ErrorCode.NetworkIssue, "failed to get remote info due to web exception.");
                }

                // An exception thrown by the handler itself is not caught by the general catch
                // below. It propagates to the caller.
                return await webExHandler(e);
            }
            catch (Exception e)
            {
                // This catch also covers failures inside the action after a successful download,
                // such as JSON deserialization errors. They are logged at Error level rather than
                // Warning.
                logger.Error( e, "failed to get remote info due to unknown issue.");
                return BadGateway(ErrorCode.UnknownIssue, "failed to get remote info due to unknown issue.");
            }
        }

        /// <summary>
        /// These are the server-side codes read from the code field of a 400 body in ActivateKey.
        /// They are a separate range from the client codes returned to callers.
        /// </summary>
        public class AuthErrorCode
        {
            public const int UserLocked = 100;
            public const int ActivationKeyNotFound = 200;
            public const int ActivationKeyExpired = 201;
            public const int ActivationKeyUsed = 202;
        }
    }
}
