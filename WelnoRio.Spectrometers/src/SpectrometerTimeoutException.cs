/*
 * Declares a timeout exception and two subtypes of it, none with members of their own; every
 * constructor forwards its arguments unchanged to its direct base. Since both subtypes derive from
 * SpectrometerTimeoutException, a handler for it or for SpectrometerException also catches them.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerTimeoutException : SpectrometerException
    {
        public SpectrometerTimeoutException() : base() { }
        public SpectrometerTimeoutException(string message) : base(message) { }
        public SpectrometerTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Has no message-only constructor, unlike its siblings, so callers must use the empty form or
    /// pass both a message and an inner exception.
    /// </summary>
    public class SpectrometerWriteTimeoutException : SpectrometerTimeoutException
    {
        public SpectrometerWriteTimeoutException() : base() { }
        public SpectrometerWriteTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    public class SpectrometerReadTerminatingCharacterTimeoutException : SpectrometerTimeoutException
    {
        public SpectrometerReadTerminatingCharacterTimeoutException() : base() { }
        public SpectrometerReadTerminatingCharacterTimeoutException(string message) : base(message) { }
        public SpectrometerReadTerminatingCharacterTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}
