/*
 * Binds four MSI table names to typed table classes built on the generic MsiDatabaseTable base,
 * each paired with its row type. The table name comes from the class attribute, so renaming a
 * class does not change the table it reads. Each class re-declares the three static GetTable
 * overloads with new, hiding the base members and forwarding to the generic GetTable with its own
 * type. Callers therefore get the concrete table type from a Session, a Database or a query
 * context.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml;

namespace Intel.Deployment.WindowsInstaller
{
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/aa368365(v=vs.85).aspx</remarks>
    [MsiDatabaseTable("UwpApplication")]
    public class UwpApplicationTable : MsiDatabaseTable<UwpApplicationRow>
    {
        /// <summary>
        /// Passing the concrete class as the type argument is what makes the result typed; without
        /// these wrappers, a call through the derived name would bind to the hidden base member.
        /// </summary>
        public new static UwpApplicationTable GetTable(Session session) { return GetTable<UwpApplicationTable>(session); }
        public new static UwpApplicationTable GetTable(Database database) { return GetTable<UwpApplicationTable>(database); }
        public new static UwpApplicationTable GetTable(MsiDatabaseQueryContext context) { return GetTable<UwpApplicationTable>(context); }
    }

    /// <summary>Represents the ScheduledTask table</summary>
    [MsiDatabaseTable("ScheduledTask")]
    public class ScheduledTaskTable : MsiDatabaseTable<ScheduledTaskRow>
    {
        public new static ScheduledTaskTable GetTable(Session session) { return GetTable<ScheduledTaskTable>(session); }
        public new static ScheduledTaskTable GetTable(Database database) { return GetTable<ScheduledTaskTable>(database); }
        public new static ScheduledTaskTable GetTable(MsiDatabaseQueryContext context) { return GetTable<ScheduledTaskTable>(context); }
    }

    /// <summary>Represents the File table</summary>
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/aa371618(v=vs.80).aspx</remarks>
    [MsiDatabaseTable("File")]
    public class FileTable : MsiDatabaseTable<FileRow>
    {
        public new static FileTable GetTable(Session session) { return GetTable<FileTable>(session); }
        public new static FileTable GetTable(Database database) { return GetTable<FileTable>(database); }
        public new static FileTable GetTable(MsiDatabaseQueryContext context) { return GetTable<FileTable>(context); }
    }

    /// <summary>Represents the validation table</summary>
    /// <remarks>Record values are not validated because we know the insert operation will fail due to constraints (BadRow).</remarks>
    [MsiDatabaseTable("_Validation", false)]
    public class ValidationTable : MsiDatabaseTable<ValidationRow>
    {
        public new static ValidationTable GetTable(Session session) { return GetTable<ValidationTable>(session); }
        public new static ValidationTable GetTable(Database database) { return GetTable<ValidationTable>(database); }
        public new static ValidationTable GetTable(MsiDatabaseQueryContext context) { return GetTable<ValidationTable>(context); }
    }
}
