/*
 * Holds one ScheduledTask table entry as plain settable properties, with the run level held as a
 * ScheduledTaskRunLevel value.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>Represents an entry in the ScheduledTask table.</summary>
    [MsiDatabaseRow("ScheduledTask")]
    public class ScheduledTaskRow : MsiDatabaseRow<ScheduledTaskRow>
    {
        #region Instance Properties
        public String Name { get; set; }
        public String Author { get; set; }
        public String Group { get; set; }
        public String Command { get; set; }
        /// <summary>
        /// Defaults to LeastPrivilege, the enum's zero value, until set.
        /// </summary>
        public ScheduledTaskRunLevel RunLevel { get; set; }
        public String Condition { get; set; }
        #endregion
    }
}
