/*
 * Holds the acquisition settings for a spectrometer: integration time, spectrum counts, background
 * scan flags, continuous mode, delay and power level. The default constructor and
 * GetDefaultFocusParameters give two presets. CheckFormat collects every range error and throws
 * them together. ToString gives a one-line summary, and the nested converter maps to and from
 * strings for property-grid style editing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using WelnoRio.Base;

namespace WelnoRio.DataStructures
{
    /// <summary>
    ///     Spectrometer Parameters holds the parameters for control of the spectrometer
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SpectrometerParameters
    {
        /// <summary>
        /// The XmlEnum names are what XML holds; ToString below prints the C# names such as HIGH.
        /// </summary>
        public enum PowerLevelEnum
        {
            [XmlEnum(Name = "Off")]
            OFF = 0,

            [XmlEnum(Name = "Low")]
            LOW,

            [XmlEnum(Name = "MediumLow")]
            MEDIUM_LOW,

            [XmlEnum(Name = "Medium")]
            MEDIUM,

            [XmlEnum(Name = "MediumHigh")]
            MEDIUM_HIGH,

            [XmlEnum(Name = "High")]
            HIGH
        }


        /// <summary>
        /// Property initializers run before this body, so SpectraCount takes the initialized
        /// MaximumSpectra of 3.
        /// </summary>
        public SpectrometerParameters()
        {
            IntegrationTime = 100;
            SpectraCount = MaximumSpectra;
            TakeBackgroundScans = true;
            OneBackgroundScan = false;
            Power = PowerLevelEnum.HIGH;
        }

        /// <summary>
        /// Sets the maximum, minimum and current spectrum counts to the same value, so a single
        /// count fixes all three.
        /// </summary>
        public SpectrometerParameters(int nIntegrationTime, int nSpectralCount, bool bkg, bool one,
            PowerLevelEnum power, bool cont = false)
        {
            IntegrationTime = nIntegrationTime;
            MaximumSpectra = nSpectralCount;
            MinimumSpectra = nSpectralCount;
            SpectraCount = nSpectralCount;
            TakeBackgroundScans = bkg;
            OneBackgroundScan = one;
            Power = power;
            Continuous = cont;
        }

        /// <summary>
        /// One spectrum per acquisition, with a single background scan and continuous mode set.
        /// </summary>
        public static SpectrometerParameters GetDefaultFocusParameters()
        {
            return new SpectrometerParameters(nIntegrationTime: 100, // this needs to be the minimum
                                              nSpectralCount: 1,
                                              bkg: true,
                                              one: true,
                                              power: PowerLevelEnum.HIGH,
                                              cont: true);
        }

        public int IntegrationTime { get; set; } = 100;

        /// <summary>
        ///     For use with Spectrometer.ToString() (compatibility with python server)
        /// </summary>
        private int SpectraCount { get; set; }

        public int MaximumSpectra { get; set; } = 3;

        public int MinimumSpectra { get; set; } = 3;

        public bool TakeBackgroundScans { get; set; } = true;

        public bool OneBackgroundScan { get; set; }

        public bool Continuous { get; set; }

        public int DelayTime { get; set; }

        public PowerLevelEnum Power { get; set; } = PowerLevelEnum.HIGH;

        /// <summary>
        ///     Checks format of spectrometer parameters
        /// </summary>
        /// <exception cref="AggregateException">
        ///     Thrown if there are improper spectrometer parameters
        /// </exception>
        public void CheckFormat()
        {
            var ex_list = new List<Exception>();

            // Integration time is valid from 10 to 30000 inclusive.
            if (IntegrationTime > 30000 || IntegrationTime < 10)
            {
                ex_list.Add(new CheckFormatException("Improper integration time"));
            }

            if (MaximumSpectra < MinimumSpectra)
            {
                ex_list.Add(new CheckFormatException("Maxmimum spectral count < minimum spectrum count"));
            }

            // All errors found are reported in one AggregateException, not just the first.
            if (ex_list.Count > 0)
                throw new AggregateException($"{nameof(SpectrometerParameters)}.CheckFormat error", ex_list);
        }

        public override string ToString()
        {
            // "spectrum" is used only when MaximumSpectra is 1 or less; the defaults give "3
            // spectra for 100ms at power HIGH".
            string spectra = MaximumSpectra > 1 ? "spectra" : "spectrum";

            return $"{MaximumSpectra} {spectra} for {IntegrationTime}ms at power {Power}";
        }

        internal class SpectrometerParametersConverter : ExpandableObjectConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }

                return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// Any string, whatever it holds, yields default parameters.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                    return new SpectrometerParameters();
                }

                return base.ConvertFrom(context, culture, value);
            }

            /// <summary>
            /// Conversion to string gives fixed text rather than the values.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                Type destinationType)
            {
                if (destinationType == typeof(string) && value is SpectrometerParameters)
                {
                    return $"{nameof(SpectrometerParameters)} as a string";
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
