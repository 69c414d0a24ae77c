using System;
using System.IO;
using System.Windows.Forms;
using log4net.Config;
using WelnoRio.Serialization.Application;
using WelnoRio.Serialization.Reports;

namespace WelnoRio.RamanController {
    static class Program {
        /// <summary>
        /// Reads the settings (TheORC.xml), prepares the program folders and runs the main window;
        /// a file given as the argument is opened by the window.
        /// </summary>
        [STAThread]
        static void Main() {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            ReportFontResolver.Install();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ApplicationSettings settings = ApplicationSettings.Deserialize();
            settings.PrepareFileSystem();
            Application.Run(new AdvancedORCForm(settings));
        }
    }
}
