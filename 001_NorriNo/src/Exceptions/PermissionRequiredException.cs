/*
 * Plain Exception subclass whose only constructor passes a message to the base.
 */
using System;

namespace NorriNo.Exceptions
{
    public class PermissionRequiredException : Exception
    {
        public PermissionRequiredException(string message) : base(message)
        {
        }
    }
}
