/*
 * Reads a row whose id column is named "Registry" and requires a non-empty Key value.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
namespace Intel.Deployment.WindowsInstaller
{
    public class RegistryRow : Row
    {
        public RegistryRow()
        {
            this.IdColumnName = "Registry";
        }
        public String Key { get; set; }
        protected override void SetInfoFromDatabase(Record record)
        {
            base.SetInfoFromDatabase(record);
            Key = GetRequiredNonEmptyString("Key", record);
        }
    }
}
