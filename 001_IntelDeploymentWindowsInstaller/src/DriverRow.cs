/*
 * Holds one driver-package row read from the installer database and carries it into custom actions
 * as JSON keyed by the row id. SetInfoFromDatabase fills the row from a record, using default
 * flags and section names when those columns are null or blank. FromCustomActionData reverses the
 * keying scheme of ToCustomActionDataKey. Only [DataMember] properties survive that round trip.
 * The lookups SetupInf, Directory, Files and RelativeFilePaths each build on the previous one, and
 * each caches its result on first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Intel.Tools.DeviceManager;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    [DataContract]
    public class DriverRow : RowWithComponent
    {
        #region Base CAD Serialization/Deserialization from Row

        private const String CADKeyPrefix = "DriverRow_";

        public override string ToCustomActionDataKey()
        {
            // For Id "Drv1" the key is "DriverRow_Drv1", the prefix FromCustomActionData matches
            // on.
            return DriverRow.CADKeyPrefix + this.Id;
        }

        public static DriverRow[] FromCustomActionData(CustomActionData customActionData)
        {
            var returnList = new List<DriverRow>();
            // One serializer is built once and reused for every matching entry.
            var serializer = new DataContractJsonSerializer(typeof (DriverRow));
            // A null argument gives an empty array rather than an exception.
            if (customActionData != null)
            {
                foreach (var entry in customActionData)
                {
                    // Keys without the prefix are skipped, so other row types can share the same
                    // custom action data.
                    if (entry.Key.StartsWith(CADKeyPrefix))
                    {
                        try
                        {
                            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(entry.Value)))
                            {
                                returnList.Add(serializer.ReadObject(stream) as DriverRow);
                            }
                        }
                        catch (Exception exception)
                        {
                            // An entry that fails to deserialize is reported, not left out.
                            throw new InvalidDataException(String.Format("Custom action data entry '{0}' is not a valid driver row.", entry.Key), exception);
                        }
                    }
                }
            }
            // The array follows the enumeration order of the custom action data.
            return returnList.ToArray();
        }

        #endregion

        /// <summary>
        /// Not a data member, so it is empty on rows rebuilt by FromCustomActionData.
        /// </summary>
        public String SetupInf_ { get; set; }
        
        [DataMember]
        public String InfFilePath { get; set; }
        [DataMember]
        public DriverPackageInstallFlags InstallFlags { get; set; }
        [DataMember]
        public DriverPackageInstallFlags UninstallFlags { get; set; }
        [DataMember]
        public CustomDriverInstallFlags CustomFlags { get; set; }
        [DataMember]
        public int InstallSequence { get; set; }
        [DataMember]
        public int UninstallSequence { get; set; }
        [DataMember]
        public String InstallSection { get; set; }
        [DataMember]
        public String UninstallSection { get; set; }

        public const DriverPackageInstallFlags DefaultInstallFlags = DriverPackageInstallFlags.ForceIfNecessary | DriverPackageInstallFlags.InstallSilent;
        public const DriverPackageInstallFlags DefaultUninstallFlags = DriverPackageInstallFlags.UninstallForce;
        public const CustomDriverInstallFlags DefaultCustomFlags = CustomDriverInstallFlags.None;
        private const String DefaultInstallSection = "DefaultInstall";
        private const String DefaultUninstallSection = "DefaultUninstall";

        private TempFileRow _SetupInf;

        public TempFileRow SetupInf
        {
            get
            {
                if (_SetupInf == null)
                {
                    // Finds the TempFile row whose Id equals SetupInf_. If none matches, the field
                    // stays null and the search runs again on the next read.
                    this._SetupInf = TempFileTable.FromDatabase(Database).Rows.FirstOrDefault(row => row.Id == this.SetupInf_);
                }
                return _SetupInf;
            }
        }

        private DirectoryRow _DirectoryRow;

        public DirectoryRow Directory
        {
            get
            {
                if (_DirectoryRow == null)
                {
                    // The driver's root directory is the directory of its setup INF row.
                    this._DirectoryRow = this.SetupInf.Directory;
                }
                return _DirectoryRow;
            }
        }

        private TempFileRow[] _Files;

        public TempFileRow[] Files
        {
            get
            {
                if (_Files == null)
                {
                    _Files = this.Directory.GetAllDescendantFiles();
                }
                return _Files;
            }
        }

        public DriverRow()
        {
            this.IdColumnName = "Driver";
        }

        private Dictionary<String, String> _RelativeFilePaths;

        //Files relative to the Directory root.
        public Dictionary<String, String> RelativeFilePaths
        {
            get
            {
                if (_RelativeFilePaths == null)
                {
                    // Keyed by TempFile row Id, with each path made relative to Directory.
                    // ToDictionary throws ArgumentException if two files share an Id.
                    this._RelativeFilePaths = this.Files.ToDictionary(tempFileRow => tempFileRow.Id, tempFileRow => tempFileRow.GetRelativePathFrom(this.Directory));
                }
                return _RelativeFilePaths;
            }
        }
        protected override void SetInfoFromDatabase(Record record)
        {
            base.SetInfoFromDatabase(record);
            SetupInf_ = GetRequiredNonEmptyString("SetupInf_", record);
            // The cast with as yields null for a null or non-integer column, which selects the
            // default. For example, an empty InstallFlags column gives ForceIfNecessary |
            // InstallSilent.
            var installFlags = record["InstallFlags"] as int?;
            var uninstallFlags = record["UninstallFlags"] as int?;
            var customFlags = record["CustomFlags"] as int?;
            InstallFlags = installFlags.HasValue ? (DriverPackageInstallFlags)installFlags : DefaultInstallFlags;
            UninstallFlags = uninstallFlags.HasValue ? (DriverPackageInstallFlags)uninstallFlags : DefaultUninstallFlags;
            CustomFlags = customFlags.HasValue ? (CustomDriverInstallFlags)customFlags : DefaultCustomFlags;
            // Valid sequences run from 0 to 999 inclusive, so 1000 fails the check.
            InstallSequence = GetRequiredValidValue<int>("InstallSequence", record, value => value >= 0 && value <= 999);
            UninstallSequence = GetRequiredValidValue<int>("UninstallSequence", record, value => value >= 0 && value <= 999);
            InstallSection = record["InstallSection"] as String;
            UninstallSection = record["UninstallSection"] as String;
            // Null, empty or whitespace-only section names fall back to "DefaultInstall" and
            // "DefaultUninstall".
            if (String.IsNullOrWhiteSpace(this.InstallSection))
            {
                this.InstallSection = DriverRow.DefaultInstallSection;
            }
            if (String.IsNullOrWhiteSpace(this.UninstallSection))
            {
                this.UninstallSection = DriverRow.DefaultUninstallSection;
            }
        }
    }
}
