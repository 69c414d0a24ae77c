/*
 * Declares an exception with no members of its own; each constructor hands its arguments unchanged
 * to SpectrometerException, so a handler for that base also catches it.
 */
using System;

namespace WelnoRio.Spectrometers
{
    public class InvalidCalibrationException : SpectrometerException
    {
        public InvalidCalibrationException() : base() { }
        public InvalidCalibrationException(string message) : base(message) { }
        public InvalidCalibrationException(string message, Exception inner) : base(message, inner) { }
    }
}
