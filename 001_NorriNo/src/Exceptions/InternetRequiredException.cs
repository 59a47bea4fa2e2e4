/*
 * Plain Exception subclass whose only constructor passes a message to the base.
 */
using System;

namespace NorriNo.Exceptions
{
    public class InternetRequiredException : Exception
    {
        public InternetRequiredException(string message) : base(message)
        {
        }
    }
}
