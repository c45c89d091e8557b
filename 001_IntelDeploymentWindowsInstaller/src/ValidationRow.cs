using System;
using Microsoft.Tools.WindowsInstallerXml;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>Represents an entry in the <see cref="ValidationTable" />, which defines the data type and range for a column in an MSI database.</summary>
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/aa368365(v=vs.85).aspx</remarks>
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/aa369653(v=vs.85).aspx</remarks>
    [MsiDatabaseRow("Table", "Column")]
    public class ValidationRow : MsiDatabaseRow<ValidationRow>
    {
        #region Constructor(s)
        /// <summary>
        /// A parameterless constructor allows rows to be created generically before their columns
        /// are filled.
        /// </summary>
        public ValidationRow() { }
        #endregion
        #region Public Instance Properties
        /// <summary>Gets or sets the identifier of the table the column belongs to.</summary>
        [MsiDatabaseColumn("Table")]
        public String TableId { get; set; }

        /// <summary>Gets or sets the identifier of the column being validated.</summary>
        [MsiDatabaseColumn("Column")]
        public String ColumnId { get; set; }

        /// <summary>Gets or sets whether the value can be null.</summary>
        [MsiDatabaseColumn]
        public String Nullable { get; set; }

        /// <summary>Gets or sets the minimum value to be stored in the column.</summary>
        [MsiDatabaseColumn]
        public Int32? MinValue { get; set; }

        /// <summary>Gets or sets the maximum value to stored in the column.</summary>
        [MsiDatabaseColumn]
        public Int32? MaxValue { get; set; }

        /// <summary>Gets or sets the foreign key table to be used when validating data in a column.</summary> 
        [MsiDatabaseColumn]
        public String KeyTable { get; set; }

        /// <summary>Gets or sets the foreign key column to be used when validating data in a column.</summary>
        [MsiDatabaseColumn]
        public Int32? KeyColumn { get; set; }

        /// <summary>Gets or sets to the category of the value in the column.</summary>
        [MsiDatabaseColumn]
        public ColumnCategory Category { get; set; }

        /// <summary>Gets or sets a delimited list used to specifies the valid values for a column.</summary>
        [MsiDatabaseColumn]
        public String Set { get; set; }

        /// <summary>Gets or sets the error message displayed if the value fails validation.</summary>
        [MsiDatabaseColumn]
        public String Description { get; set; }
        #endregion
    }
}
