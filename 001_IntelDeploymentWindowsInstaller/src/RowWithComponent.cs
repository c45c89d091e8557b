/*
 * Base for rows that belong to a Component table entry. After the base fields are read, it
 * requires a Component_ value and resolves it to that component's GUID. Both are data members, so
 * they are serialized along with derived rows such as DriverRow.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using System.Runtime.Serialization;

namespace Intel.Deployment.WindowsInstaller
{
    [DataContract]
    public abstract class RowWithComponent : Row
    {
        [DataMember]
        public String Component_ { get; set; }
        [DataMember]
        public String ComponentGuid { get; set; }

        protected override void SetInfoFromDatabase(Microsoft.Deployment.WindowsInstaller.Record record)
        {
            base.SetInfoFromDatabase(record);
            this.Component_ = GetRequiredNonEmptyString("Component_", record);
            var componentRow = ComponentTable.FromDatabase(Database).Rows.Find(cmp => cmp.Id.Equals(this.Component_));
            if (componentRow != null)
            {
                // Format "B" writes the GUID as hyphenated hex groups inside braces.
                this.ComponentGuid = componentRow.ComponentId.ToString("B");
            }
            else
            {
                // A row cannot load without its component, so an unknown reference throws.
                throw new IndexOutOfRangeException(String.Format("Cannot find the Component table row: '{0}'", this.Component_));
            }
        }

    }
}
