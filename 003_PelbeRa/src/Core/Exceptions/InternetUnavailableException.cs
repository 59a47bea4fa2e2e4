/*
 * Exception that carries only a message, handed to the base Exception.
 */
using System;

namespace PelbeRa.Core.Exceptions
{
    public class InternetUnavailableException : Exception
    {
        public InternetUnavailableException(string message) : base(message)
        {

        }
    }
}
