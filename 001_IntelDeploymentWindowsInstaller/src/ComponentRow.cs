using System;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>
    /// Component table row, identified by the "Component" column.
    /// </summary>
    public class ComponentRow : Row
    {
        public ComponentRow()
        {
            this.IdColumnName = "Component";
        }

        /// <summary>
        /// Guid.Empty when the ComponentId column is null; ComponentTable drops such rows.
        /// </summary>
        public Guid ComponentId { get; set; }

        protected override void SetInfoFromDatabase(Record record)
        {
            base.SetInfoFromDatabase(record);
            var componentId = record["ComponentId"] as string;
            ComponentId = String.IsNullOrEmpty(componentId) ? Guid.Empty : new Guid(componentId);
        }
    }
}
