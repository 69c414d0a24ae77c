/*
 * Declares an exception subtype of SpectrometerException whose three constructors pass their
 * arguments straight to the base and add nothing else.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerCannotOpenException : SpectrometerException
    {
        public SpectrometerCannotOpenException() : base() { }
        public SpectrometerCannotOpenException(string message) : base(message) { }
        public SpectrometerCannotOpenException(string message, Exception inner) : base(message, inner) { }
    }
}
