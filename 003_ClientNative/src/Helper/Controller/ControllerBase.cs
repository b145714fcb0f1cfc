/*
 * Defines the response model that controller commands return. A controller derives from
 * ControllerBase and builds an IClientResponse through its protected helpers. Each helper sets a
 * ResponseStatus and, on failure, an ErrorResponse that carries an int code and a message. Untyped
 * results use ClientResponse and typed results use ClientResponse<T>, and both satisfy
 * IClientResponse. ProduceAttribute only annotates a command, and IsSuccess classifies a status by
 * whether its value is in the 2xx range.
 */
using System;
using Caltavio.VidSeg.Client.Native;
using Newtonsoft.Json;

namespace Caltavio.VidSeg.Client.Helper.Controller
{
    /// <summary>
    /// What every request of a controller's command implements.
    /// </summary>
    public interface IClientRequest
    {
    }

    /// <summary>
    /// The error body both servers send.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// Serialized under the JSON key "ErrorCode" instead of "Code", so the body matches what
        /// the servers send.
        /// </summary>
        [JsonProperty("ErrorCode")]
        public int Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// The untyped result holds its payload as object. The success helpers in ControllerBase leave
    /// that payload null.
    /// </summary>
    public class ClientResponse : IClientResponse
    {
        public ResponseStatus Status { get; set; }

        public object Response { get; set; }

        public ErrorResponse Error { get; set; }

        public static ClientResponse BadRequest(int code, string message) => Failure(ResponseStatus.BadRequest, code, message);

        public static ClientResponse InternalError(int code, string message) => Failure(ResponseStatus.InternalError, code, message);

        /// <summary>
        /// Internal so that ControllerBase can reuse it for status codes that have no public
        /// factory here, such as NotFound and BadGateway.
        /// </summary>
        internal static ClientResponse Failure(ResponseStatus status, int code, string message)
            => new ClientResponse { Status = status, Error = new ErrorResponse { Code = code, Message = message } };
    }

    /// <summary>
    /// Typed counterpart of ClientResponse. Code that only sees IClientResponse still reaches the
    /// payload through the explicit implementation below.
    /// </summary>
    public class ClientResponse<T> : IClientResponse<T>
    {
        public ResponseStatus Status { get; set; }

        public T Response { get; set; }

        public ErrorResponse Error { get; set; }

        /// <summary>
        /// Boxes the typed payload as object. For a ClientResponse&lt;int&gt; with Response 5,
        /// IClientResponse.Response returns a boxed 5.
        /// </summary>
        object IClientResponse.Response => Response;
    }

    /// <summary>
    /// The base of the controllers: each public method taking one <see cref="IClientRequest"/> is a command.
    /// </summary>
    public abstract class ControllerBase
    {
        protected IClientResponse Ok() => new ClientResponse { Status = ResponseStatus.Ok };

        protected IClientResponse<T> Ok<T>(T value) => new ClientResponse<T> { Status = ResponseStatus.Ok, Response = value };

        protected IClientResponse Accepted() => new ClientResponse { Status = ResponseStatus.Accepted };

        protected IClientResponse NoContent() => new ClientResponse { Status = ResponseStatus.NoContent };

        /// <summary>
        /// Always reports ErrorCode.FileNotFound (130), whatever the id. For id "abc" the message
        /// is "[abc] not found".
        /// </summary>
        protected IClientResponse NotFound(string id) => ClientResponse.Failure(ResponseStatus.NotFound, ErrorCode.FileNotFound, NotFoundMessage(id));

        protected IClientResponse<T> NotFound<T>(string id) => Failure<T>(ResponseStatus.NotFound, ErrorCode.FileNotFound, NotFoundMessage(id));

        protected IClientResponse BadRequest(int code, string message) => ClientResponse.BadRequest(code, message);

        protected IClientResponse<T> BadRequest<T>(int code, string message) => Failure<T>(ResponseStatus.BadRequest, code, message);

        protected IClientResponse BadGateway(int code, string message) => ClientResponse.Failure(ResponseStatus.BadGateway, code, message);

        protected IClientResponse<T> BadGateway<T>(int code, string message) => Failure<T>(ResponseStatus.BadGateway, code, message);

        protected IClientResponse<T> Unauthorized<T>(int code, string message) => Failure<T>(ResponseStatus.Unauthorized, code, message);

        /// <summary>
        /// An empty or null id gives "[] not found", because interpolating null yields an empty
        /// string.
        /// </summary>
        private static string NotFoundMessage(string id) => $"[{id}] not found";

        /// <summary>
        /// Typed twin of ClientResponse.Failure. It is needed because ClientResponse has no generic
        /// failure factory, and the Response property is left at default(T).
        /// </summary>
        private static IClientResponse<T> Failure<T>(ResponseStatus status, int code, string message)
            => new ClientResponse<T> { Status = status, Error = new ErrorResponse { Code = code, Message = message } };
    }

    /// <summary>
    /// Documents a response a command may give; nothing reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ProduceAttribute : Attribute
    {
        public ProduceAttribute(ResponseStatus status, int code = 0, string description = null)
        {
            Status = status;
            Code = code;
            Description = description;
        }

        public ResponseStatus Status { get; }

        public int Code { get; }

        public string Description { get; }
    }

    public static class ResponseStatusExtensions
    {
        /// <summary>
        /// True only for values 200 to 299, meaning Ok, Accepted and NoContent. None (0), Continue
        /// (100) and every 4xx or 5xx member return false.
        /// </summary>
        public static bool IsSuccess(this ResponseStatus status) => (int)status >= 200 && (int)status < 300;
    }

    public interface IClientResponse
    {
        ResponseStatus Status { get; }

        object Response { get; }

        ErrorResponse Error { get; }
    }

    public interface IClientResponse<T> : IClientResponse
    {
        /// <summary>
        /// Hides the object-typed Response so that typed callers get T without a cast.
        /// </summary>
        new T Response { get; }
    }

    /// <summary>
    /// Apart from None, each value equals the matching HTTP status code, so IsSuccess can test
    /// numeric ranges. None is 0, the value of an unset status.
    /// </summary>
    public enum ResponseStatus
    {
        None,
        Continue = 100,

        Ok = 200,

        Accepted = 202,

        NoContent = 204,

        BadRequest = 400,

        Unauthorized = 401,

        NotFound = 404,

        InternalError = 500,

        BadGateway = 502,
    }
}
