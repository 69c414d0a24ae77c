/*
 * Declares an exception type with no extra state; all three constructors forward unchanged to
 * SpectrometerException, which handlers of that type therefore also catch.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerNotOpenException : SpectrometerException
    {
        public SpectrometerNotOpenException() : base() { }
        public SpectrometerNotOpenException(string message) : base(message) { }
        public SpectrometerNotOpenException(string message, Exception inner) : base(message, inner) { }
    }
}
