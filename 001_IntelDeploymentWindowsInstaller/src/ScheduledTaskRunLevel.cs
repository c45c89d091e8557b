using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>Controls whether a scheduled task runs with administrator (elevated) privileges or with limited user privileges.</summary>
    public enum ScheduledTaskRunLevel
    {

        /// <summary>Run the task with limited user privileges.</summary>
        LeastPrivilege = 0,
        /// <summary>Run the task with the highest available (elevated) privileges.</summary>
        HighestAvailable = 1,
    }
}
