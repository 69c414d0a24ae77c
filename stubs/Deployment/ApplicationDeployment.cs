// Stand-in for System.Deployment.Application.ApplicationDeployment (ClickOnce), whose Mono assembly
// has no types. The program is never network-deployed here: IsNetworkDeployed is false and
// CurrentDeployment throws InvalidDeploymentException, as ClickOnce does for a program started
// from its own folder, so no deployment object ever exists.
using System.ComponentModel;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Application is not network deployed."); }
        }

        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;

        public event DeploymentProgressChangedEventHandler UpdateProgressChanged;

        public event AsyncCompletedEventHandler UpdateCompleted;

        public void CheckForUpdateAsync()
        {
            throw new InvalidDeploymentException("Application is not network deployed.");
        }

        public void UpdateAsync()
        {
            throw new InvalidDeploymentException("Application is not network deployed.");
        }
    }
}
