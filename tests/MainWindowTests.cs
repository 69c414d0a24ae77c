using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// Part 002: the program's start and its main window, used as a user does.
    /// </summary>
    [Collection("Settings folder")]
    public class MainWindowTests
    {
        [Fact]
        public void Start_WithTheUnitInTheSettings_InitialisesIt()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                Assert.IsType<Hamamatsu_C13560>(spectrometer);
                Assert.True(spectrometer.IsInitialized);
                Assert.True(window.Form.Visible);
                Assert.NotEmpty(window.Get<MenuStrip>("menuStrip1").Items);
                Assert.True(window.Get<Button>("m_buttonTakeData").Enabled);
            }
        }
    }
}
