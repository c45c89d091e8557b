namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// The display level: Burn's levels with their values (Unknown, Embedded, None and Passive sort before
    /// Full), Active as another name of Full, and PassiveAtEnd, which shows no page until the end.
    /// </summary>
    public enum Display
    {
        Unknown = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Unknown,
        Embedded = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Embedded,
        None = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.None,
        Passive = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive,
        Full = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full,
        Active = Full,
        PassiveAtEnd
    }
}
