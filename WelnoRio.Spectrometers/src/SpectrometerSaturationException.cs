/*
 * Defines a subtype of SpectrometerException whose constructors only pass the message and inner
 * exception through, so it differs from its base in type alone.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerSaturationException : SpectrometerException
    {
        public SpectrometerSaturationException() : base() { }
        public SpectrometerSaturationException(string message) : base(message) { }
        public SpectrometerSaturationException(string message, Exception inner) : base(message, inner) { }
    }
}
