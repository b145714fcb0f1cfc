/*
 * Starts one HttpListener and a background thread that accepts requests in a loop, handing each to
 * a thread-pool task. The handler returns true once it has answered. Otherwise the URL path is
 * mapped to a file under rootDirectory and streamed back, or 404 is sent. The listener is kept in
 * a static field so that StopHttpServerOnThread can stop it, which makes GetContext throw and ends
 * the loop; a second start overwrites that field.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Serilog;

namespace Caltavio.VidSeg.Client.Helper
{
    /// <summary>
    /// An <see cref="HttpListener"/> on its own thread: each request goes to the handler, and one it leaves is answered from the root directory.
    /// </summary>
    public static class SimpleHttpServer
    {
        private static HttpListener listener;

        /// <param name="host">the host name to listen on; null is localhost</param>
        public static void StartHttpServerOnThread(string rootDirectory, int port, ILogger logger, string host,
            Func<HttpListenerContext, Task<bool>> handler)
        {
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add($"http://{host ?? "localhost"}:{port}/");
            // Start runs on the caller's thread, so a prefix that cannot be registered throws to
            // the caller before any thread starts.
            httpListener.Start();
            listener = httpListener;

            new Thread(() =>
            {
                while (httpListener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = httpListener.GetContext();
                    }
                    catch (Exception e)
                    {
                        // After Stop, GetContext throws and IsListening is false, so the shutdown
                        // exception is not logged and the while condition ends the loop.
                        if (httpListener.IsListening)
                            logger.Warning(e, "failed to accept http request");
                        continue;
                    }

                    // The task is not awaited, so requests are served concurrently and the accept
                    // loop never waits for a handler.
                    Task.Run(async () =>
                    {
                        try
                        {
                            if (!await handler(context))
                            {
                                // The trailing separator keeps a sibling such as C:\web2 from
                                // passing as inside C:\web. Example: root C:\web and path
                                // /a%20b/x.js give C:\web\a b\x.js. A path like /../x normalises
                                // outside the root, fails StartsWith and is replaced by an empty
                                // path, which gets a 404.
                                var root = Path.GetFullPath(rootDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                                ResponseStaticFile(context, path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path : string.Empty, logger);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error(e, "failed to answer http request");
                            // Abort drops the connection without sending any status code.
                            context.Response.Abort();
                        }
                    });
                }
            }) { IsBackground = true, Name = "http-server" }.Start();
        }

        public static void ResponseStaticFile(HttpListenerContext context, string path, ILogger logger)
        {
            // File.Exists is false for an empty or missing path, so both cases answer 404 with an
            // empty body.
            if (!File.Exists(path))
            {
                logger.Debug($"file [{path}] not found");
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.OutputStream.Close();
                return;
            }

            context.Response.ContentType = MimeMapping.GetMimeMapping(path);
            using (var file = File.OpenRead(path))
            {
                context.Response.ContentLength64 = file.Length;
                file.CopyTo(context.Response.OutputStream);
            }
            context.Response.OutputStream.Close();
        }

        public static void StopHttpServerOnThread()
        {
            // Exchange takes the listener and clears the field in one step, so a repeated stop
            // finds null and does nothing.
            var httpListener = Interlocked.Exchange(ref listener, null);
            httpListener?.Stop();
            httpListener?.Close();
        }
    }
}
