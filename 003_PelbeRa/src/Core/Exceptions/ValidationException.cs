/*
 * Exception whose only content is the message given to Exception.
 */
using System;

namespace PelbeRa.Core.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
            
        }
    }

}
