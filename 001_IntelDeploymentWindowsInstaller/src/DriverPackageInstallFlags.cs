using System;

namespace Intel.Tools.DeviceManager
{
    /// <summary>
    /// Flags of a driver package's install and uninstall.
    /// </summary>
    [Flags]
    public enum DriverPackageInstallFlags
    {
        ForceIfNecessary = 0x1,
        InstallSilent = 0x2,
        UninstallForce = 0x4
    }
}
