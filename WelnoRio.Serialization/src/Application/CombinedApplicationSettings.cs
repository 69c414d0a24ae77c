/*
 * Extends ApplicationSettings with a custom data path and a constructor that builds an instance
 * from existing settings plus a spectrometer.
 */
using System;
using System.Xml.Serialization;
using WelnoRio.Spectrometers;

namespace WelnoRio.Serialization.Application
{
    [Serializable]
    public class CombinedApplicationSettings : ApplicationSettings
    {
        string m_strCustomUserDataPath;

        public override Spectrometer Spectrometer { get => m_spectrometer; set => m_spectrometer = value; }
        public string CustomUserDataPath { get => m_strCustomUserDataPath; set => m_strCustomUserDataPath = value; }

        public CombinedApplicationSettings() : base() { }

        /// <summary>
        /// Copies only LastSpectrometer and LastAnalyte; every other setting, including Permissions
        /// and CustomUserDataPath, keeps its default.
        /// </summary>
        public CombinedApplicationSettings(ApplicationSettings settings, Spectrometer s)
        {
            LastSpectrometer = settings.LastSpectrometer;
            LastAnalyte = settings.LastAnalyte;
            Spectrometer = s;
        }
    }
}
