using System;

namespace WelnoRio.RamanController {
    /// <summary>
    /// The Ctrl+D automated run, read from automation.xml in the settings folder: the analyte file
    /// to use, the test type and known concentration shown on the form, and the run name that
    /// stands in for the cartridge number.
    /// </summary>
    [Serializable]
    public class AutomatedOrcOperation {
        public string AnalyteFilename { get; set; }
        public string TestType { get; set; }
        public string Concentration { get; set; }
        public string RunName { get; set; }
    }
}
