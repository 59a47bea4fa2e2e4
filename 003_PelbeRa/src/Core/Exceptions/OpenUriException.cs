/*
 * Exception that carries only a message, passed through to Exception.
 */
using System;

namespace PelbeRa.Core.Exceptions
{
    public class OpenUriException : Exception
    {
        public OpenUriException(string message) : base(message)
        {
        }
    }

}
