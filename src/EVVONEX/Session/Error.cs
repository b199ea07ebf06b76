using EVVONEX.Server;

namespace EVVONEX.Session
{
    /// <summary>
    /// A failed server call: what went wrong and in which session method. Passed to error
    /// callbacks, and to those that take a string as its message.
    /// </summary>
    public class Error
    {
        public Error(string message, string methodName)
        {
            Message = message;
            MethodName = methodName;
        }

        /// <summary>
        /// From a failed response: the server's or the transport's error message, or the error
        /// type when there is none.
        /// </summary>
        public Error(Response response, string methodName)
            : this(string.IsNullOrEmpty(response.ErrorMessage) ? response.Error.ToString() : response.ErrorMessage, methodName)
        {
        }

        public string Message { get; private set; }

        public string MethodName { get; private set; }

        public static implicit operator string(Error error)
        {
            return error == null ? null : error.Message;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", MethodName, Message);
        }
    }
}
