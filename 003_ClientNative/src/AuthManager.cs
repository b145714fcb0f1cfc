/*
 * Wraps HTTP calls to a server at BaseUrl in WebClient requests and turns their outcome into a
 * RemoteCallReturn instead of throwing. GetUserInfo and LogOut each post an empty JSON object to
 * an endpoint name appended to BaseUrl, and both go through the generic RemoteCall. That method
 * creates and disposes one WebClient per call, runs the caller's action and sorts any failure into
 * a result type. The non-generic RemoteCall adapts an action that returns no value to the generic
 * one, and GetUserInfo also keeps the last successful reply in LatestUserInfo.
 */
using Caltavio.VidSeg.Client.Native.Controller.Response;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using Newtonsoft.Json;
using System.IO;

namespace Caltavio.VidSeg.Client
{
    public class AuthManager
    {
        readonly ILogger logger;
        public AuthManager(ILogger logger, string baseUrl)
        {
            this.logger = logger;

            // BaseUrl is joined to endpoint names by plain concatenation, so it must already end
            // with the path separator, e.g. a base ending in "/" plus "GetUserInfo".
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Set only by a successful GetUserInfo; a failed call leaves the previous value in place.
        /// </summary>
        public GetUserInfoResponse LatestUserInfo { get; set; }

        public string BaseUrl { get;  }

        public async Task<GetUserInfoResponse> GetUserInfo()
        {
            // The status callback returns false for every status, so error bodies are never read
            // here and ErrorCode is never filled.
            var ret = await RemoteCall(async wc =>
            {
                wc.Encoding = Encoding.UTF8;

                var json = await wc.UploadStringTaskAsync($"{BaseUrl}GetUserInfo", "{}");
                var obj = JsonConvert.DeserializeObject<Native.Controller.Response.GetUserInfoResponse>(json);
                LatestUserInfo = obj;

                return obj;
            },
            _ => { return false; });

            // Any outcome other than success, including a deserialization error inside the action,
            // reaches the caller only as null.
            return ret.Type == RemoteCallReturnEnum.Success ? ret.Value : null;
        }

        public async Task LogOut()
        {
            var ret = await RemoteCall(async wc =>
            {
                var json = await wc.UploadStringTaskAsync($"{BaseUrl}LogOut", "{}");
            },
             _ => { return false; });

            // Logging out is best effort: a failure is logged and not rethrown.
            if (ret.Type != RemoteCallReturnEnum.Success)
            {
                logger.Warning(ret.Exception, "failed to log out");
            }
        }

        public async Task<RemoteCallReturn> RemoteCall(Func<WebClient, Task> action, Func<HttpStatusCode, bool> tryReadExBody, Func<WebException, Task> webExHandler = default)
        {
            // The dummy 0 lets the action that returns nothing reuse the generic path; it ends up
            // as Value and carries no meaning.
            return await RemoteCall(async wc =>
            {
                await action(wc);
                return 0;
            }, tryReadExBody, webExHandler);
        }

        public async Task<RemoteCallReturn<T>> RemoteCall<T>(Func<WebClient, Task<T>> action, Func<HttpStatusCode, bool> tryReadExBody, Func<WebException, Task> webExHandler = default)
        {
            var ret = new RemoteCallReturn<T>();

            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;

                    ret.Value = await action(wc);
                    ret.Type = RemoteCallReturnEnum.Success;
                    ret.StatusCode = HttpStatusCode.OK;

                    return ret;
                }
            }
            catch (WebException wex)
            {
                // A supplied webExHandler runs instead of the built-in handler below, and only the
                // built-in handler fills Exception, StatusCode and Type for web failures.
                await (webExHandler ?? (async (_) =>
                {
                    ret.Exception = wex;

                    // The cases are checked in order: any status other than ProtocolError gives
                    // UnknownWebException, a protocol error with no HTTP response gives
                    // UnknownProtocolError, and otherwise Type becomes StatusCode with the
                    // response's code.
                    if (wex.Status != WebExceptionStatus.ProtocolError)
                    {
                        ret.Type = RemoteCallReturnEnum.UnknownWebException;
                        logger.Warning(wex, "remote call found unknown web exception");
                        return;
                    }

                    if (!(wex.Response is HttpWebResponse response))
                    {
                        ret.Type = RemoteCallReturnEnum.UnknownProtocolError;
                        logger.Warning(wex, "refresh status found unknown protocol error");

                        return;
                    }

                    ret.Type = RemoteCallReturnEnum.StatusCode;
                    ret.StatusCode = response.StatusCode;

                    // The body is read only when the caller asks for it for this status, and it is
                    // expected to be JSON with a string ErrorCode, e.g. {"ErrorCode":"12"} gives
                    // ErrorCode 12. A missing, non-numeric or unparsable body gives
                    // MalformatRespoonse and returns before the BadGateway check.
                    if (tryReadExBody(response.StatusCode))
                    {
                        try
                        {
                            using (var reader = new StreamReader(response.GetResponseStream()))
                                ret.Body = reader.ReadToEnd();
                            var ex = JsonConvert.DeserializeAnonymousType(ret.Body, new { ErrorCode = string.Empty });
                            ret.ErrorCode = int.Parse(ex.ErrorCode);
                        }
                        catch (Exception ex)
                        {
                            logger.Debug(ex, "unable to read response correctly");
                            ret.Type = RemoteCallReturnEnum.MalformatRespoonse;

                            return;
                        }
                    }

                    // For example, a 502 whose body is not read is first marked StatusCode with
                    // code 502, then reclassified here as FailedToConnectAuthServer.
                    if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        ret.Type = RemoteCallReturnEnum.FailedToConnectAuthServer;
                        logger.Warning(wex, "local server cannot connect to auth server");
                        return;
                    }
                }))(wex);
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by the action itself, is recorded as
                // UnknownException together with the exception.
                ret.Type = RemoteCallReturnEnum.UnknownException;
                ret.Exception = ex;
                logger.Error(ex, "failed to get remote info due to unknown issue.");
            }

            return ret;
        }
    }
}
