/*
 * Declares an exception that adds nothing to SpectrometerException; its three constructors forward
 * the message and inner exception directly to the base.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerUnknownDeviceException : SpectrometerException
    {
        public SpectrometerUnknownDeviceException() : base() { }
        public SpectrometerUnknownDeviceException(string message) : base(message) { }
        public SpectrometerUnknownDeviceException(string message, Exception inner) : base(message, inner) { }
    }
}
