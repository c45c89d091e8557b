/*
 * Defines bit values that describe when and how a custom action runs, plus two reflection
 * attributes that tie row and table classes to MSI column and table names. ExecutionContext values
 * sit in the low bits, and each behavior enum claims its own higher bits, so one value from each
 * can be OR'd into a single ulong without overlap. The attributes are read-only metadata fixed by
 * their constructor arguments.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>Specifies when a custom action executes (see Microsoft documentation).</summary>
    public enum ExecutionContext : ulong
    {
        Unknown         = 0x00000000L,
        Immediate       = 0x00000001L,
        Deferred        = 0x00000002L,
        Rollback        = 0x00000004L,
        Commit          = 0x00000008L,
        Install         = 0x00000010L,
        Modify          = 0x00000020L,
        Repair          = 0x00000040L,
        Uninstall       = 0x00000080L,
        Upgrade         = 0x00000100L,
        /// <summary>
        /// Combines Upgrade (0x100) with Install (0x10) to give 0x110; UpgradeUninstall is likewise
        /// 0x100 | 0x80 = 0x180.
        /// </summary>
        UpgradeInstall  = 0x00000110L,
        UpgradeUninstall= 0x00000180L,
    }

    [Flags]
    public enum InstallActionBehavior : ulong
    {
        /// <summary>
        /// The zero member is the default and carries no bit, so HasFlag can't detect it; only None
        /// sets a bit, here bit 20.
        /// </summary>
        Install = 0,
        None    = 0x00100000L,
    }

    [Flags]
    public enum UninstallActionBehavior : ulong
    {
        Uninstall   = 0,
        None        = 0x01000000L,
    }

    [Flags]
    public enum UpgradeInstallActionBehavior : ulong
    {
        Install                     = 0,
        /// <summary>
        /// The three non-zero members take bits 28, 29 and 30 in turn.
        /// </summary>
        InstallThenUninstallOld     = 0x10000000L,
        UninstallOldThenInstall     = 0x20000000L,
        None                        = 0x40000000L,
    }

    [Flags]
    public enum UpgradeUninstallActionBehavior : ulong
    {
        Uninstall     = 0,
        None          = 0x100000000L,
    }

    [Flags]
    public enum RepairActionBehavior : ulong
    {
        Install = 0,
        None    = 0x1000000000L,
    }

    [Flags]
    public enum ReportingBehavior : ulong
    {
        ReportAll       = 0,
        NoReportingToUI = 0x010000000000L,
        NoReportingToLog= 0x020000000000L,
        /// <summary>
        /// NoReporting is NoReportingToUI | NoReportingToLog.
        /// </summary>
        NoReporting     = 0x030000000000L,
    }

    /// <summary>Marks an <see cref="MsiDatabaseRow{T}"/> class with the column that represents its primary key (if there is a primary key, otherwise multiple ID columns can be given).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class MsiDatabaseRowAttribute : Attribute
    {
        #region Instance Fields
        private readonly ReadOnlyCollection<string> _IdColumnNames;
        #endregion
        #region Constructor(s)
        public MsiDatabaseRowAttribute(params string[] idColumnNames)
        {
            // A params array is null only when null is passed explicitly; it becomes an empty
            // list, so IdColumnNames is never null.
            this._IdColumnNames = new ReadOnlyCollection<string>(idColumnNames ?? new string[0]);

            // Attribute constructors run when the attribute is read through reflection, so
            // declaring two or more names compiles but throws at that point.
            if (this._IdColumnNames.Count > 1)
                throw new NotImplementedException(String.Format("Multiple ID columns are not yet supported. The {0} class's {1} method may fail.", typeof(MsiDatabaseRow<>), nameof(GetHashCode)));
        }
        #endregion
        #region Public Properties
        public ReadOnlyCollection<string> IdColumnNames { get { return this._IdColumnNames; } }
        #endregion
    }

    /// <summary>Marks an <see cref="MsiDatabaseTable{T}"/> class with the name of its table.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class MsiDatabaseTableAttribute : Attribute
    {
        #region Instance Fields
        private readonly string _TableName;
        private readonly Boolean _ValidateRecordValues;
        #endregion
        #region Constructor(s)
        public MsiDatabaseTableAttribute() { }
        /// <summary>
        /// Only this overload turns validation on implicitly; the parameterless one leaves
        /// TableName null and ValidateRecordValues false.
        /// </summary>
        public MsiDatabaseTableAttribute(String tableName)                          { this._TableName = tableName; this._ValidateRecordValues = true; }
        public MsiDatabaseTableAttribute(Boolean validateRecordValues)              { this._ValidateRecordValues = validateRecordValues; }
        public MsiDatabaseTableAttribute(String tableName, Boolean validateRecordValues) { this._TableName = tableName; this._ValidateRecordValues = validateRecordValues; }
        #endregion
        #region Public Properties
        public String TableName { get { return _TableName; } }
        public Boolean ValidateRecordValues { get { return _ValidateRecordValues; } }
        #endregion
    }
}
