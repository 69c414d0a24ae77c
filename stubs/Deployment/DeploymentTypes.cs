// Stand-in for the event arguments, delegates and exception of System.Deployment.Application
// (ClickOnce) that the Updater names. Nothing raises the events here, since the program is never
// network-deployed.
using System.ComponentModel;

namespace System.Deployment.Application
{
    public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);

    public delegate void DeploymentProgressChangedEventHandler(object sender, DeploymentProgressChangedEventArgs e);

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CheckForUpdateCompletedEventArgs(Exception error, bool bCancelled, object userState)
            : base(error, bCancelled, userState)
        {
        }

        public bool UpdateAvailable { get; }

        public Version AvailableVersion { get; }

        public long UpdateSizeBytes { get; }
    }

    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DeploymentProgressChangedEventArgs(int nProgressPercentage, object userState)
            : base(nProgressPercentage, userState)
        {
        }

        public long BytesCompleted { get; }

        public long BytesTotal { get; }
    }

    public class InvalidDeploymentException : Exception
    {
        public InvalidDeploymentException(string message) : base(message)
        {
        }
    }
}
