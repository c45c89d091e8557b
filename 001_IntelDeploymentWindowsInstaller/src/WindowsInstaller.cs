using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Intel.Deployment.WindowsInstaller
{
    #region Enumerations

    public enum CustomActionExecutionTime
    {
        Deferred = 16,
        Rollback = 17,
        Commit = 18,
        Immediate = 19
    }

    /// <summary>
    /// Values are single bits, so they combine with '|'. None (0) means no flag is set.
    /// </summary>
    [FlagsAttribute]
    public enum CustomDriverInstallFlags
    {
        None = 0,
        /// <summary>
        /// Driver is optional
        /// </summary>
        Optional = 0x00000001,
        /// <summary>
        /// The preinstall flag produces the Windows Device Installer equivalent of /p, forcing the driver to be preinstalled instead of installing it on a device. If this option is specified, the DeviceInstanceId specifies which devices are updated by the preinstalled driver. If the devices are already present on the computer, the driver is installed for those devices.
        /// </summary>
        PreInstall = 0x00000002,
        /// <summary>
        /// Driver is permanent
        /// </summary>
        Permanent = 0x00000004,
        /// <summary>
        /// If the driver is an OEM driver, a pnputil command is used to pre-install the driver; if the device is present in the system, the driver is also installed on it.
        /// </summary>
        CreateDevice = 0x00000008,
        /// <summary>
        /// This flag uninstalls the driver by using the SetupUninstallOEMInf function. Also, the .inf file for the driver is deleted. If you also want to delete the .sys file and the other driver files, specify the SUOI_FORCE_DELETE flag (0x00000001).
        /// </summary>
        RemoveDevice = 0x00000010,
        /// <summary>
        /// Run network configuration.
        /// </summary>
        NetworkConfiguration = 0x00000020,
        /// <summary>
        /// Install referenced INF Install Section
        /// </summary>
        InstallSection = 0x00000040
    }

    /// <summary>
    /// Using this type is a compile error. Each value is the matching CustomDriverInstallFlags bit
    /// shifted left by 8, e.g. Optional 0x1 becomes 0x100.
    /// </summary>
    [Obsolete("Use CustomDriverInstallFlags instead.", true)]
    [FlagsAttribute]
    public enum CustomDriverInstallFlags_Legacy
    {
        /// <summary>
        /// Driver is optional
        /// </summary>
        Optional = 0x00000100,
        /// <summary>
        /// The preinstall flag produces the Windows Device Installer equivalent of /p, forcing the driver to be preinstalled instead of installing it on a device. If this option is specified, the DeviceInstanceId specifies which devices are updated by the preinstalled driver. If the devices are already present on the computer, the driver is installed for those devices.
        /// </summary>
        PreInstall = 0x00000200,
        /// <summary>
        /// Driver is permanent
        /// </summary>
        Permanent = 0x00000400,
        /// <summary>
        /// If the driver is an OEM driver, a pnputil command is used to pre-install the driver; if the device is present in the system, the driver is also installed on it.
        /// </summary>
        CreateDevice = 0x00000800,
        /// <summary>
        /// This flag uninstalls the driver by using the SetupUninstallOEMInf function. Also, the .inf file for the driver is deleted. If you also want to delete the .sys file and the other driver files, specify the SUOI_FORCE_DELETE flag (0x00000001).
        /// </summary>
        RemoveDevice = 0x00001000
    }

    #endregion
}

namespace Intel.Deployment.WindowsInstaller
{
    public class TempFileRow : Row, IDisposable
    {
        public int DiskId { get; set; }
        public string FileName { get; set; }

        public string Directory_ { get; set; }

        /// <summary>
        /// Get path to the intermediate tempfile. This only exists until the tempfile is moved to its final [Destination].
        /// </summary>
        public string IntermediateFilePath
        {
            get
            {
                if (_IntermediateFilePath == null)
                {
                    // Built once and cached. Reading it looks up Media, so it throws when no Media
                    // row matches DiskId. For a folder "C:\Stage" and Id "Tmp1" the path is
                    // "C:\Stage\Tmp1".
                    _IntermediateFilePath = Path.Combine(Media.IntermediateContentsFolder, Id);
                }

                return _IntermediateFilePath;
            }
        }

        /// <summary>
        /// Get item's destination path.
        /// </summary>
        public string Destination { get; private set; }

        public string Condition
        {
            get { return _Condition; }
            private set
            {
                if (_Condition != value)
                {
                    _Condition = value;
                    // Clears the cached result so EvaluateCondition asks the session again for the
                    // new condition.
                    _EvaluatedConditionResult = null;
                }
            }
        }

        public MediaRow Media
        {
            get
            {
                if (_Media == null)
                {
                    // Reuses the cached Media table for this database and takes the first row with
                    // a matching DiskId.
                    _Media = MediaTable.FromDatabase(Database).Rows.FirstOrDefault(row => row.DiskId == DiskId);

                    if (_Media == null)
                    {
                        throw new IndexOutOfRangeException(String.Format("A Media table row with DiskId '{0}' could not be found.", DiskId));
                    }
                }

                return _Media;
            }
        }

        public DirectoryRow Directory
        {
            get
            {
                if (_Directory == null)
                {
                    // Unlike Media, a missing directory row leaves this null instead of throwing.
                    _Directory = DirectoryTable.FromDatabase(Database).Rows.FirstOrDefault(row => row.Id == Directory_);
                }

                return _Directory;
            }
        }

        MediaRow _Media;
        DirectoryRow _Directory;
        string _Destination;
        string _IntermediateFilePath;
        string _Condition;
        private bool? _EvaluatedConditionResult = null;

        public TempFileRow()
            : base()
        {
            IdColumnName = "TempFile";
        }

        protected override void SetInfoFromDatabase(Record record)
        {
            base.SetInfoFromDatabase(record);

            // DiskId must be in 1..32767 (Int16.MaxValue).
            DiskId = GetRequiredValidValue<int>("DiskId", record, value => value > 0 && value <= Int16.MaxValue);
            // Keeps only the text after the last '|', so "SHORT~1.TXT|long name.txt" gives "long
            // name.txt". A value without '|' is kept whole.
            FileName = GetRequiredNonEmptyString("FileName", record).Split('|').Last();
            Directory_ = GetRequiredNonEmptyString("Directory_", record);

            // Condition may be null, which EvaluateCondition treats as true.
            Condition = record["Condition"] as string;
        }

        protected override void SetInfoFromDatabase(Session session)
        {
            base.SetInfoFromDatabase(session);

            // Destination stays null when the directory row is missing or its destination is
            // unresolved. MoveToDestination then throws ArgumentException.
            if (Directory != null)
            {
                Directory.SetDestination(session);

                if (Directory.Destination != null)
                {
                    Destination = Path.Combine(Directory.Destination, FileName);
                }
            }
        }

        public string GetRelativePathFrom(DirectoryRow directory)
        {
            // Requires Directory to resolve, since a null Directory is dereferenced here.
            return Path.Combine(Directory.GetRelativePathFrom(directory), FileName);
        }

        public bool EvaluateCondition(Session session)
        {
            if (!_EvaluatedConditionResult.HasValue)
            {
                // A null, empty or whitespace condition counts as true without asking the session.
                // The result is cached until Condition changes.
                _EvaluatedConditionResult = String.IsNullOrWhiteSpace(Condition) || session.EvaluateCondition(Condition, true);
            }

            return _EvaluatedConditionResult.Value;
        }

        public void SetTrueCondition()
        {
            // An empty condition makes EvaluateCondition return true, and the setter drops any
            // cached false.
            Condition = String.Empty;
        }

        /// <summary>
        /// Moves file from the media's [IntermediateContentsFolder] to [Destination]. If file already exists at [Destination], it will be replaced.
        /// </summary>
        /// <param name="makeCopy">If true, create a copy of the file rather than moving.</param>
        public void MoveToDestination(bool makeCopy = false)
        {
            // Reading IntermediateFilePath here can throw IndexOutOfRangeException before this
            // check when the Media row is missing.
            if (String.IsNullOrWhiteSpace(IntermediateFilePath) || String.IsNullOrWhiteSpace(Destination))
            {
                throw new ArgumentException(String.Format("Invalid file move information. Intermediate file: '{0}' Destination: '{1}'",
                    IntermediateFilePath ?? "null", Destination ?? "null"));
            }

            if (!File.Exists(IntermediateFilePath))
            {
                throw new FileNotFoundException(String.Format("Intermediate file not found. {0}: {1}", this.Id, IntermediateFilePath));
            }

            Log.WriteLine("{0} {1}: Intermediate file: '{2}' Destination: '{3}'", makeCopy ? "Copying" : "Moving", Id, IntermediateFilePath, Destination);

            // File.Move throws if the target exists, so any existing destination is deleted first.
            // This runs for copies too, even though File.Copy is told to overwrite.
            if (File.Exists(Destination))
            {
                System.IO.File.Delete(Destination);
                Log.WriteLine("    Destination file already exists, deleting file destination location.");
            }

            if (makeCopy)
            {
                File.Copy(IntermediateFilePath, Destination, true);
            }
            else
            {
                // After a move the intermediate file is gone and Dispose finds nothing to delete.
                // After a copy, Dispose removes the intermediate file.
                File.Move(IntermediateFilePath, Destination);
            }
        }

        /// <summary>
        /// The finalizer deletes the intermediate file if Dispose was never called. The existence
        /// check makes repeated calls harmless.
        /// </summary>
        ~TempFileRow()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Reads the backing field, not the property, so Dispose never triggers a Media lookup.
            // File.Exists returns false for a null path, so a row whose path was never built
            // deletes nothing.
            if (File.Exists(_IntermediateFilePath))
            {
                File.Delete(_IntermediateFilePath);
            }
        }
    }
}

namespace Intel.Deployment.WindowsInstaller
{
    public class Table<TRow>
        where TRow : Row, new()
    {
        /// <summary>
        /// Static fields of a generic class are separate per TRow, so each row type has its own
        /// list. Tables are added in the constructor and never removed.
        /// </summary>
        protected static List<Table<TRow>> _SingletonTables;

        private static List<Table<TRow>> SingletonTables
        {
            get
            {
                return _SingletonTables ?? (_SingletonTables = new List<Table<TRow>>());
            }
        }

        protected string Name { get; set; }

        public List<string> Columns { get; private set; }

        public Database Database { get; set; }

        public List<TRow> Rows { get; set; }

        /// <summary>
        /// Returns null when no row matches. The match is an ordinal, case-sensitive string
        /// comparison, and a row with a null Id throws.
        /// </summary>
        public TRow this[string ID]
        {
            get { return Rows.FirstOrDefault(row => row.Id.Equals(ID)); }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside Rows.
        /// </summary>
        public TRow this[int index]
        {
            get { return Rows[index]; }
        }

        protected Table(string tableName, Database database)
            : base()
        {
            SingletonTables.Add(this);

            Name = tableName;
            Database = database;
            InitializeTable();
        }

        protected Table(string tableName, Session session)
            : base()
        {
            SingletonTables.Add(this);

            Name = tableName;
            Database = session.Database;
            InitializeTable(session);
        }

        private void InitializeTable(Session session = null)
        {
            int recordNum = 0;

            TableInfo sqlTable = Database.Tables[Name];
            // Blank column names are left out of Columns.
            Columns = sqlTable.Columns.Select(column => column.Name).Where(colName => !String.IsNullOrWhiteSpace(colName)).ToList();
            Rows = new List<TRow>();

            using (View view = Database.OpenView("select * from `{0}`", Name))
            {
                view.Execute();

                try
                {
                    foreach (Record record in view)
                    {
                        if (record != null)
                        {
                            try
                            {
                                // The record is closed in finally, so it is released even when
                                // building the row throws.
                                Rows.Add(Row.FromDatabaseRecord<TRow>(record, this, Database, session));
                            }
                            finally
                            {
                                if (!record.IsClosed)
                                {
                                    record.Close();
                                }
                            }
                        }
                        else
                        {
                            Log.WriteException("{0} table record {1} is null.", Name, recordNum);
                        }

                        ++recordNum;
                    }
                }
                finally
                {
                    view.Close();
                }
            }
        }

        protected static Table<TRow> GetSingletonTable(string tableName, Database database)
        {
            foreach (var table in SingletonTables)
            {
                // A table is reused only for the same name and an equal Database that is still
                // open. After the database closes, a fresh table is loaded.
                if (tableName.Equals(table.Name) && !table.Database.IsClosed && database.Equals(table.Database))
                {
                    return table;
                }
            }

            return null;
        }
    }

    public class ComponentTable : Table<ComponentRow>
    {
        private const string TableName = "Component";

        ComponentTable(Database database)
            : base(TableName, database)
        {
            // Rows whose ComponentId is Guid.Empty are dropped, so the indexers and Rows see only
            // the rest.
            Rows.RemoveAll(row => row.ComponentId == Guid.Empty);
        }

        public static ComponentTable FromDatabase(Database database)
        {
            // If the cached table is not a ComponentTable, the cast yields null and a new table is
            // built.
            return GetSingletonTable(TableName, database) as ComponentTable ?? new ComponentTable(database);
        }

        public static ComponentTable FromSession(Session session)
        {
            return FromDatabase(session.Database);
        }
    }

    public class DirectoryTable : Table<DirectoryRow>
    {
        private const string TableName = "Directory";

        DirectoryTable(Database database)
            : base(TableName, database)
        {
        }

        DirectoryTable(Session session)
            : base(TableName, session)
        {
        }

        public static DirectoryTable FromDatabase(Database database)
        {
            return GetSingletonTable(TableName, database) as DirectoryTable ?? new DirectoryTable(database);
        }

        public static DirectoryTable FromSession(Session session)
        {
            // If a table was already loaded through FromDatabase for this database, that one is
            // returned even though it was built without the session.
            return GetSingletonTable(TableName, session.Database) as DirectoryTable ?? new DirectoryTable(session);
        }

        /// <summary>
        /// Loads the Directory table with the session if needed and resolves every row's
        /// destination.
        /// </summary>
        public static void SetDestinations(Session session)
        {
            foreach (DirectoryRow directory in FromSession(session).Rows)
            {
                directory.SetDestination(session);
            }
        }
    }

    public class DriverTable : Table<DriverRow>
    {
        private const string TableName = "Driver";

        DriverTable(Database database)
            : base(TableName, database)
        {
        }

        public static DriverTable FromDatabase(Database database)
        {
            return GetSingletonTable(TableName, database) as DriverTable ?? new DriverTable(database);
        }
        public static DriverTable FromSession(Session session)
        {
            return FromDatabase(session.Database);
        }
    }

    public class MediaTable : Table<MediaRow>
    {
        private const string TableName = "Media";

        MediaTable(Database database)
            : base(TableName, database)
        {
        }

        public static MediaTable FromDatabase(Database database)
        {
            return GetSingletonTable(TableName, database) as MediaTable ?? new MediaTable(database);
        }

        public static MediaTable FromSession(Session session)
        {
            return FromDatabase(session.Database);
        }
    }

    public class RegistryTable : Table<RegistryRow>
    {
        private const string TableName = "Registry";

        RegistryTable(Database database)
            : base(TableName, database)
        {
        }

        public static RegistryTable FromDatabase(Database database)
        {
            return GetSingletonTable(TableName, database) as RegistryTable ?? new RegistryTable(database);
        }

        public static RegistryTable FromSession(Session session)
        {
            return FromDatabase(session.Database);
        }
    }

    public class TempFileTable : Table<TempFileRow>
    {
        private const string TableName = "TempFile";

        TempFileTable(Database database)
            : base(TableName, database)
        {
        }

        TempFileTable(Session session)
            : base(TableName, session)
        {
        }

        public static TempFileTable FromDatabase(Database database)
        {
            return GetSingletonTable(TableName, database) as TempFileTable ?? new TempFileTable(database);
        }

        public static TempFileTable FromSession(Session session)
        {
            return GetSingletonTable(TableName, session.Database) as TempFileTable ?? new TempFileTable(session);
        }
    }
}
