/*
 * Checks for a ClickOnce update on a two-minute timer once Start is called, and reports the
 * outcome through Status and UpdateAvailable. The constructor records the deployment kind and arms
 * the timer. Each tick subscribes to the current deployment's events and starts an asynchronous
 * check, whose completion handler sets the flag and status text. BeginUpdate downloads the update
 * and reports progress through the same Status property.
 */
using System.Deployment.Application;
using System.Timers;

namespace WelnoRio.Communications.Updater
{
    public class Updater
    {        
        Timer m_timerCheckUpdate;
        /// <summary>
        /// Milliseconds: 2 × 60 × 1000 = 120000, two minutes.
        /// </summary>
        const int m_nInterval = 2 * 60 * 1000;

        public bool UpdateAvailable { get; set; }
        public string Status { get; set; } = string.Empty;

        public Updater()
        {
            Status = ApplicationDeployment.IsNetworkDeployed == true ? "ClickOnce Deployment" : "Standard Deployment";
            m_timerCheckUpdate = new Timer(m_nInterval);
            m_timerCheckUpdate.Elapsed += m_timerCheckUpdate_Elapsed;
        }

        public void Start()
        {
            m_timerCheckUpdate?.Start();
        }

        private void m_timerCheckUpdate_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // ClickOnce update
                var ad = ApplicationDeployment.CurrentDeployment;
                // CurrentDeployment throws when the application is not network deployed, and the
                // empty catch swallows it; the handlers are attached again on each tick.
                ad.CheckForUpdateCompleted += ad_CheckForUpdateCompleted;
                ad.UpdateProgressChanged += ad_UpdateProgressChanged;
                ad.CheckForUpdateAsync();

            }
            catch
            {
            }
        }

        private void ad_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            UpdateAvailable = false;
            if (e.Error != null)
            {
                Status = "ClickOnce server unavailable";
                return;
            }

            if (e.UpdateAvailable)
            {
                // Integer division gives whole kilobytes, for example 5000 bytes shows as 4.
                Status = string.Format("New ClickOnce available {0} ({1} kbytes)", e.AvailableVersion, e.UpdateSizeBytes / 1024);
                UpdateAvailable = true;
            }
            else
            {
                Status = "Latest ClickOnce version";
            }
        }

        private void ad_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            Status = string.Format("{0:D}K out of {1:D}K downloaded - {2:D}% complete", e.BytesCompleted / 1024, e.BytesTotal / 1024, e.ProgressPercentage);
        }

        private void ad_UpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
        }

        private void BeginUpdate()
        {
            // ClickOnce
            var ad = ApplicationDeployment.CurrentDeployment;
            ad.UpdateCompleted += ad_UpdateCompleted;
            ad.UpdateProgressChanged += ad_UpdateProgressChanged;
            ad.UpdateAsync();


        }
    }
}
