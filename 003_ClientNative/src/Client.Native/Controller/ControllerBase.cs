namespace Caltavio.VidSeg.Client.Helper.Controller
{
    public interface IClientResponse
    {
        ResponseStatus Status { get; }

        object Response { get; }

        ErrorResponse Error { get; }
    }

    public interface IClientResponse<T> : IClientResponse
    {
        new T Response { get; }
    }

    public enum ResponseStatus
    {
        None,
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
