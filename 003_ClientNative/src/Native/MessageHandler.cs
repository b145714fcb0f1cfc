/*
 * Start finds each non-abstract ControllerBase subclass in this assembly and registers it in a new
 * Container. It indexes, by case-insensitive name, the public declared instance methods that take
 * exactly one parameter assignable to IClientRequest, then lets configureServices add what the
 * controllers need. A caller parses a command's body, as JSON or multipart, into that method's
 * parameter type, then ProcessMessage resolves the controller and invokes the method. Each step
 * returns a response instead when the command is unknown or the input is bad. Before Start,
 * commands is empty, so every command is reported as not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.SharedEntity;

namespace Caltavio.VidSeg.Client.Native
{
    /// <summary>
    /// Routes a command to the controller method of that name (ignoring case) that takes one <see cref="IClientRequest"/>.
    /// </summary>
    public class MessageHandler
    {
        private readonly ILogger logger;
        private Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>();

        public MessageHandler(ILogger logger)
        {
            this.logger = logger;
        }

        public Container Container { get; private set; }

        public void Start(Action<Container> configureServices)
        {
            Container = new Container();
            var controllers = typeof(MessageHandler).Assembly.GetTypes()
                .Where(a => a.IsSubclassOf(typeof(ControllerBase)) && !a.IsAbstract)
                .ToArray();
            // Controllers are registered before configureServices, but their constructors run only
            // on first use, so services added later can still be injected.
            foreach (var controller in controllers)
                Container.Register(controller, controller);

            // ToDictionary throws ArgumentException if two qualifying methods share a name
            // ignoring case, whether they are overloads or sit in different controllers.
            commands = controllers
                .SelectMany(a => a.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(a => a.GetParameters().Length == 1 && typeof(IClientRequest).IsAssignableFrom(a.GetParameters()[0].ParameterType))
                .ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);

            configureServices(Container);
        }

        public async Task<(IClientRequest?, IClientResponse?)> ParseRequestJson(string command, Stream body)
        {
            // Disposing the reader also closes the body stream.
            using (var reader = new StreamReader(body, Encoding.UTF8))
                return await ParseRequestJson(command, await reader.ReadToEndAsync());
        }

        public async Task<(IClientRequest?, IClientResponse?)> ParseRequestJson(string command, string body)
        {
            if (!commands.TryGetValue(command, out var method))
                return (null, CommandNotFound(command));

            var type = method.GetParameters()[0].ParameterType;
            try
            {
                // An empty or whitespace body gives a default-constructed request, which needs a
                // parameterless constructor; a body of JSON null gives a null request.
                var request = string.IsNullOrWhiteSpace(body) ? Activator.CreateInstance(type) : JsonConvert.DeserializeObject(body, type);
                return ((IClientRequest)request, null);
            }
            catch (JsonException e)
            {
                logger.Warning(e, $"failed to parse request of [{command}]");
                return (null, ClientResponse.BadRequest(ErrorCode.RequestAbnormal, "Request cannot be parsed"));
            }
        }

        public async Task<(IClientRequest?, IClientResponse?)> ParseRequestMultipart(string command, Stream body)
        {
            if (!commands.TryGetValue(command, out var method))
                return (null, CommandNotFound(command));

            // The whole body stream goes into the first FormFileUpload property; with no such
            // property, the request carries no body and its other properties stay default.
            var request = (IClientRequest)Activator.CreateInstance(method.GetParameters()[0].ParameterType);
            request.GetType().GetProperties()
                .FirstOrDefault(a => a.PropertyType == typeof(FormFileUpload))
                ?.SetValue(request, new FormFileUpload(body));
            return (request, null);
        }

        public async Task<IClientResponse?> ProcessMessage(string command, IClientRequest? request)
        {
            if (!commands.TryGetValue(command, out var method))
                return CommandNotFound(command);

            try
            {
                // Invoke wraps a synchronous throw in TargetInvocationException, while an
                // exception stored in the returned task is rethrown unwrapped by the await. The
                // catch below unwraps the first case.
                var task = (Task)method.Invoke(Container.GetService(method.DeclaringType), new object[] { request });
                await task;
                // Result is read by reflection because the method's Task<T> varies in T; the value
                // must be an IClientResponse, or the cast throws.
                return (IClientResponse)task.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(task);
            }
            catch (Exception ex)
            {
                var e = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
                switch (e)
                {
                    // ArgumentOutOfRangeException derives from ArgumentException, so it has to be
                    // matched first.
                    case ArgumentOutOfRangeException _:
                        return ClientResponse.BadRequest(ErrorCode.ArgumentOutOfRange, e.Message);
                    case ArgumentException _:
                        return ClientResponse.BadRequest(ErrorCode.ArgumentIncompatible, e.Message);
                    default:
                        logger.Error(e, $"failed to process command [{command}]");
                        return ClientResponse.InternalError(ErrorCode.UnknownIssue, "Internal error");
                }
            }
        }

        private static IClientResponse CommandNotFound(string command)
            => ClientResponse.Failure(ResponseStatus.NotFound, ErrorCode.CommandNotFound, $"Command [{command}] not found");
    }
}
