using System;

namespace WelnoRio.Base
{
    /// <summary>
    /// Raised by CheckFormat when a stored object (analyte, filter, settings) is not well formed.
    /// </summary>
    public class CheckFormatException : Exception
    {
        public CheckFormatException() { }
        public CheckFormatException(string message) : base(message) { }
        public CheckFormatException(string message, Exception inner) : base(message, inner) { }
    }
}
