/*
 * Adds no behavior beyond SpectrometerException; its empty, message and message-with-inner
 * constructors each forward directly to the matching base constructor.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerMetadataException : SpectrometerException
    {
        public SpectrometerMetadataException() : base() { }
        public SpectrometerMetadataException(string message) : base(message) { }
        public SpectrometerMetadataException(string message, Exception inner) : base(message, inner) { }
    }
}
