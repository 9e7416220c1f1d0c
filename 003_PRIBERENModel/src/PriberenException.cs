using System;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Root class of all PRIBEREN exceptions
    /// </summary>
    public class PriberenException : Exception
    {
        public PriberenException(string message, Exception innerException = null) : base(message, innerException)
        { }
    }

    /// <summary>
    /// Carries a stable enum error code next to the message, for callers that react to the code
    /// instead of the text.
    /// </summary>
    public class PriberenException<ErrorType> : PriberenException where ErrorType : Enum
    {
        /// <summary>
        /// Machine-readable stable Priberen error code
        /// </summary>
        public ErrorType ErrorCode { get; }

        public PriberenException(ErrorType errorCode, string message = null, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
