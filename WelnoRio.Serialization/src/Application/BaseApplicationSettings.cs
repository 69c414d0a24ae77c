/*
 * Supplies static folder and file paths and the permission bit masks shared by the settings
 * classes. XmlSerializer does not write static members. Each derived path is computed once from
 * applicationSettingsPath or DefaultUserDataPath when the type initializes, so assigning
 * ApplicationSettingsPath later moves none of the files built from it.
 */
using WelnoRio.DataStructures;
using WelnoRio.Spectrometers;
using System;
using System.IO;
using System.Xml.Serialization;

namespace WelnoRio.Serialization.Application
{
    [Serializable]
    public class BaseApplicationSettings
    {
        /// <summary>
        /// Declared before the paths built from it because static initializers run in text order.
        /// Moving it below them would make those initializers see null.
        /// </summary>
        private static string applicationSettingsPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "WelnoRio");
        [XmlIgnore]
        public static string ApplicationSettingsPath { get { return applicationSettingsPath; } set { applicationSettingsPath = value; } }
        [XmlIgnore]
        //Settings file Full Path
        public static string ApplicationSettingsFile = System.IO.Path.Combine(ApplicationSettingsPath, "TheORC.xml");                  //Settings file
        [XmlIgnore]
        public static string AnalytesPath = System.IO.Path.Combine(ApplicationSettingsPath, "analytes");                                        //xml analyte configuration files go here

        [XmlIgnore]
        //Include/Save Reagents File
        public static string ReagentsFile = System.IO.Path.Combine(ApplicationSettingsPath, "reagents.reagent");

        /// <summary>
        /// Each mask is one bit parsed from a base-2 string: Superuser 128, Database 64, Library
        /// 32, AdvancedORC 2, MiniORC 1. Combine masks with | and test them with Allowed.
        /// </summary>
        [XmlIgnore]
        public static byte MaskSuperuser = Convert.ToByte("10000000", 2);
        [XmlIgnore]
        public static byte MaskMiniORC = Convert.ToByte("00000001", 2);
        [XmlIgnore]
        public static byte MaskAdvancedORC = Convert.ToByte("00000010", 2);
        [XmlIgnore]
        public static byte MaskDatabase = Convert.ToByte("01000000", 2);
        [XmlIgnore]
        public static byte MaskLibrary = Convert.ToByte("00100000", 2);
        [XmlIgnore]        
        //Include/Save Spectrometers File
        public static string SpectrometersFile = System.IO.Path.Combine(ApplicationSettingsPath, "spectrometers.xml");

        //User data file paths and defaults
        [XmlIgnore]
        public static string DefaultUserDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WelnoRio");
        /// <summary>
        /// Derived from DefaultUserDataPath, which must stay declared above it.
        /// </summary>
        [XmlIgnore]
        public static string UserLibraryPath = System.IO.Path.Combine(DefaultUserDataPath, "library");
    }
}
