/*
 * Exception for BPM workflow errors that can carry an NSBPMExceptionType in a public field; only
 * the (message, type) constructor sets it, and the others leave its default.
 */
using System;
using System.Web;

namespace BelleRia.BPMWorkFlow
{
    public class NSBPMException :Exception
    {
        public NSBPMExceptionType exceptionType;


        public NSBPMException()
        {
        }

        public NSBPMException(string message)
            : base(message)
        {
        }

        public NSBPMException(string message, NSBPMExceptionType type)
            : base(message)
        {
            this.exceptionType = type;
        }

        public NSBPMException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
