/*
 * Defines the command messages exchanged over the WebSocket, each carrying a command name. The
 * subclasses add an event parameter, a request with a numeric id, or a response that echoes that
 * id. A response also carries a status and either a result or an error code and message. Because
 * they derive from EventArgs, they can also be raised as event data.
 */
using System;

namespace Caltavio.VidSeg.Client.Native.WebSocket
{
    public abstract class ClientCommandEntity : EventArgs
    {
        protected ClientCommandEntity(string command)
        {
            Command = command;
        }
        
        public string Command { get; }
    }

    public class ClientEventEntity : ClientCommandEntity
    {
        public ClientEventEntity(string command, object parameter)
            : base(command)
        {
            Parameter = parameter;
        }
        
        public object Parameter { get; }
    }
    
    /// <summary>
    /// Read from incoming JSON. Newtonsoft fills Command and Request through the constructor by
    /// matching parameter names, and sets Id through its setter.
    /// </summary>
    public class ClientRequestEntity : ClientCommandEntity
    {
        public ClientRequestEntity(string command, object request)
            : base(command)
        {
            Request = request;
        }

        public object Request { get; }

        public int Id { get; set; }
    }
    
    public class ClientResponseEntity : ClientCommandEntity
    {
        /// <summary>
        /// Success form: ErrorCode stays 0 and ErrorMsg stays null.
        /// </summary>
        public ClientResponseEntity(string command, int id, Helper.Controller.ResponseStatus statusCode, object response)
            : base(command)
        {
            Id = id;
            StatusCode = statusCode;
            Response = response;
        }

        /// <summary>
        /// Failure form: Response stays null.
        /// </summary>
        public ClientResponseEntity(string command, int id, Helper.Controller.ResponseStatus statusCode, int errorCode, string errorMsg)
            : base(command)
        {
            Id = id;
            StatusCode = statusCode;
            this.ErrorCode = errorCode;
            this.ErrorMsg = errorMsg;
        }
        

        public Helper.Controller.ResponseStatus StatusCode { get; set; }
        
        public int ErrorCode { get; set; }
        
        public string ErrorMsg { get; set; }

        public object Response { get; }

        /// <summary>
        /// Copied from the request's Id so the client can pair each reply with its request.
        /// </summary>
        public int Id { get; set; }
    }
    
}
