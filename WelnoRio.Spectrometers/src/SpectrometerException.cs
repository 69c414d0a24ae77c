/*
 * Defines the base spectrometer exception, which logs its message as soon as it is constructed,
 * and a power-check variant that puts fixed advice text in front of the message.
 */
using System;
using System.Reflection;
using log4net;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerException : Exception
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SpectrometerException()
        {
            log.Error("Spectrometer error");
        }
        public SpectrometerException(string message)
        :base(message)
        {
            log.Error(message);
        }
        public SpectrometerException(string message, Exception inner)
        :base(message, inner)
        {
            log.Error(message + " (" + inner.Message);
        }
    }

    public class SpectrometerCheckPowerException : SpectrometerException
    {
        /// <summary>
        /// A message is appended after a semicolon: a message of timeout gives the advice text, a
        /// space, then ; timeout, while null gives the advice alone with its trailing space.
        /// </summary>
        private static string SpecificMessage(string msg = null)
        {
            return @"Check the spectrometer power switch and/or supply " + (msg == null ? string.Empty : (@"; " + msg));

        }

        public SpectrometerCheckPowerException() : base(SpecificMessage(null))
        { }
        public SpectrometerCheckPowerException(string message) : base(SpecificMessage(message))
        { }
        public SpectrometerCheckPowerException(string message, Exception inner) : base(SpecificMessage(message), inner)
        { }
    }
}
