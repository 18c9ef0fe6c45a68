/*
 * Exception for failed sends that carries a numeric code and, through the three-argument
 * constructor, the raw error response bytes, which are otherwise null.
 */
using System;

namespace LanlaZa.DesignServiceApplication.Utils
{
    public class SendingException : Exception
    {
        public int ExceptionCode { get; }
        public byte[] ErrorResponse { get; }

        public SendingException(string message, int exceptionCode, byte[] errorResponse):this(message, exceptionCode)
        {
            ErrorResponse = errorResponse;
        }
        public SendingException(string message, int exceptionCode) : base(message)
        {
            ExceptionCode = exceptionCode;
        }
    }
}
