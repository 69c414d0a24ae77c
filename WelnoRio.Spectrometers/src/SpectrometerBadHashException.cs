/*
 * Defines an exception type that only forwards its empty, message and inner-exception constructors
 * to SpectrometerException, and adds no state.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerBadHashException : SpectrometerException
    {
        public SpectrometerBadHashException() : base() { }
        public SpectrometerBadHashException(string message) : base(message) { }
        public SpectrometerBadHashException(string message, Exception inner) : base(message, inner) { }
    }
}
