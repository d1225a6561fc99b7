/*
 * Business exception that carries a category beside its message. The one-argument constructor
 * files it as SystemError, so a caller must pass CustomError explicitly to mark it otherwise.
 */
using System;

namespace BelleRia.Base
{
    public enum NSBusinessExceptionType
    {
        SystemError = 0,
        CustomError = 1
    }

    /// <summary>
    /// 业务异常
    /// </summary>
    public class NSBusinessException : Exception
    {
        public NSBusinessExceptionType ExceptionType { get; private set; }

        public NSBusinessException(string message)
            : this(message, NSBusinessExceptionType.SystemError)
        {
        }

        public NSBusinessException(string message, NSBusinessExceptionType type)
            : base(message)
        {
            ExceptionType = type;
        }
    }
}
