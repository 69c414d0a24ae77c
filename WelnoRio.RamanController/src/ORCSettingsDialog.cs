using WelnoRio.Serialization.Application;
using WelnoRio.UI.Dialogs;

namespace WelnoRio.RamanController {
    /// <summary>
    /// The program's settings dialog: the generic settings tabs on this program's settings.
    /// </summary>
    public class ORCSettingsDialog : GenericSettingsDialog {
        public ORCSettingsDialog(ApplicationSettings appSettings) : base(ref appSettings) {
        }
    }
}
