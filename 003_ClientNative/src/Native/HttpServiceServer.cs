/*
 * Serves a local HTTP endpoint with two routes. /file/ streams a single file from a stored
 * project's base directory, and /api/ runs a POST command through the shared MessageHandler and
 * writes its result as JSON. StartServerAsync stores the handler that ResponseApi dereferences,
 * then starts SimpleHttpServer on its own thread with ProcessHttpRequest as the per-request
 * callback. Each request that matches a route ends with the response stream closed, whether it
 * succeeds, gets 404 or fails with 500. Dispose stops the server thread at most once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using HttpMultipartParser;
using Newtonsoft.Json;
using Serilog;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Contracts;

namespace Caltavio.VidSeg.Client.Native
{
    public class HttpServiceServer : IHttpServiceServer
    {
        private readonly Serilog.ILogger logger;
        private readonly IActivityStorage activityStorage;
        
        /// <summary>
        /// Sent as Access-Control-Allow-Origin on every request; it is taken from ServerSettings
        /// when the object is built.
        /// </summary>
        private readonly string allowOrigin;
        private readonly int port;

        /// <summary>
        /// Assigned in StartServerAsync before the server thread starts, so request callbacks
        /// always find it set.
        /// </summary>
        private MessageHandler? messageHandler;

        #region Http Server

        public HttpServiceServer(ILogger logger, IActivityStorage activityStorage, ServerSettings settings)
        {
            this.logger = logger;
            this.activityStorage = activityStorage;
            this.allowOrigin = settings.AllowOrigin;
            this.port = settings.HttpServerPort;
        }

        public async Task StartServerAsync(MessageHandler messageHandler)
        {
            this.messageHandler = messageHandler;

            // The lambda passes on the bool from ProcessHttpRequest, which is true once the
            // response has been written and closed here.
            SimpleHttpServer.StartHttpServerOnThread(AppDomain.CurrentDomain.BaseDirectory, port, logger, null,
                async (ctx) => await ProcessHttpRequest(ctx));

            logger.Information($"Http server started at local port [{port}]" + $" with allowed origin [{this.allowOrigin}]");
        }

        /// <summary>
        /// Sets 404 and closes the body. Returning true lets callers write return NotFound(context)
        /// to mark the request as answered.
        /// </summary>
        private static bool NotFound(HttpListenerContext context)
        {
            context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            context.Response.OutputStream.Close();
            return true;
        }

        private async Task<bool> ProcessHttpRequest(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;

            // Added before routing, so 404, 500 and preflight replies also carry the allowed
            // origin.
            context.Response.AppendHeader("Access-Control-Allow-Origin", allowOrigin);

            try
            {
                if (path.StartsWith("/file/"))
                {
                    var filename = path.Remove(0, "/file/".Length);
                    // UnescapeDataString decodes %XX sequences but leaves '+' unchanged. The /api/
                    // branch uses UrlDecode instead, which also turns '+' into a space.
                    filename = Uri.UnescapeDataString(filename);

                    return ResponseFile(context, filename);
                }
                
                if (path.StartsWith("/api/"))
                {
                    var filename = path.Remove(0, "/api/".Length);
                    filename = System.Web.HttpUtility.UrlDecode(filename);

                    return await ResponseApi(context, filename);
                }
            }
            catch (Exception e)
            {
                // Any exception from either branch, such as a failing parser or handler, becomes a
                // 500 with an empty body.
                logger.Error(e, "error when generating response");
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                context.Response.OutputStream.Close();
                return true;
            }
            
            // Neither prefix matched, so nothing is written to the response here and false is
            // returned.
            return false;
        }

        /// <summary>
        /// Accepts exactly projectId/name. For example, /file/p1/clip.mp4 gives project p1 and file
        /// clip.mp4, resolved under that project's BasePath. An unknown project, a missing slash or
        /// a deeper path such as p1/sub/clip.mp4 gets 404.
        /// </summary>
        private bool ResponseFile(HttpListenerContext context, string filename)
        {
            if (filename.IndexOf("/") == -1) return NotFound(context);
            var projectId = filename.Substring(0, filename.IndexOf("/"));
            var prj = this.activityStorage.GetProject(projectId);
            if (prj == null)
                return NotFound(context);

            filename = filename.Remove(0, projectId.Length + 1);
            // no more subdirectory is allowed in the project dir
            if (filename.IndexOf("/") > -1)
                return NotFound(context);
            filename = Path.Combine(prj.BasePath.FullName, filename);
            // Compares the resolved file's directory with the base path, ignoring case and
            // trailing separators. A name such as .. resolves to the base's parent, whose
            // directory is different, so it gets 404.
            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(filename)),
                    Path.GetFullPath(prj.BasePath.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
                return NotFound(context);
            
            SimpleHttpServer.ResponseStaticFile(context, filename, logger);
            return true;
        }

        private async Task<bool> ResponseApi(HttpListenerContext context, string path)
        {
            // Answers the CORS preflight with the default status and no body, allowing POST with a
            // Content-Type header.
            if (context.Request.HttpMethod == HttpMethod.Options.Method)
            {
                context.Response.AppendHeader("Access-Control-Allow-Methods", HttpMethod.Post.Method);
                context.Response.AppendHeader("Access-Control-Allow-Headers", "Content-Type");

                context.Response.OutputStream.Close();
                return true;
            }

            if (context.Request.HttpMethod != HttpMethod.Post.Method)
            {
                return NotFound(context);
            }

            // Command names from the URL are lower-cased, so /api/GetProject and /api/getproject
            // reach the same handler.
            var rawcmd = path.ToLower();
            IClientResponse? resp = null;

            // parse request
            IClientRequest? request;
            IClientResponse? parserResponse;
            // A request with no Content-Type falls through to the JSON parser.
            if (context.Request.ContentType?.StartsWith("multipart/form-data") ?? false)
            {
                (request, parserResponse) = await messageHandler!.ParseRequestMultipart(rawcmd, context.Request.InputStream);
            }
            else
            {
                (request, parserResponse) = await messageHandler!.ParseRequestJson(rawcmd, context.Request.InputStream);
            }

            // Precedence: a response produced by the parser wins, then a null request gives 400,
            // and only otherwise is the message processed.
            if (parserResponse != null)
            {// handle response in parser
                resp = parserResponse;
            }
            else if (request == null)
            {
                resp = ClientResponse.BadRequest(ErrorCode.RequestAbnormal, "Request cannot be parsed");
            }
            
            if (resp == null)
                resp = await messageHandler!.ProcessMessage(rawcmd, request);
            // A null result from ProcessMessage is logged together with the serialized request and
            // reported as 500.
            if (resp == null)
            {
                logger.Error($"Could not process message [{rawcmd}]" + $" with request [{JsonConvert.SerializeObject(request)}]");
                resp = ClientResponse.InternalError(ErrorCode.UnknownIssue, "Internal error");
            }

            // The ResponseStatus value is cast directly to the HTTP status code. On success, a
            // null Response gives an empty body despite the JSON content type. On failure, the
            // serialized Error object is the body.
            context.Response.StatusCode = (int) resp!.Status;
            var rspstr = resp.Status.IsSuccess()
                ? (resp.Response == null ? string.Empty : JsonConvert.SerializeObject(resp.Response))
                : JsonConvert.SerializeObject(resp.Error);
            var buffer = Encoding.UTF8.GetBytes(rspstr);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            context.Response.OutputStream.Close();

            return true;
        }
        
        #endregion

        #region Dispose
        
        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated Dispose calls stop the server thread only
            // once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    SimpleHttpServer.StopHttpServerOnThread();
                }

                disposedValue = true;
            }
        }
        #endregion
        #endregion
    }
}
