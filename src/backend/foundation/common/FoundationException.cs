using System;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// The exception thrown when a foundation operation fails.
    /// </summary>
    public class FoundationException : Exception
    {
        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        public FoundationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with the given message and the exception that caused it.
        /// </summary>
        public FoundationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
