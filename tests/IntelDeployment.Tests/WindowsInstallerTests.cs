/*
 * xUnit tests for the typed table wrappers over real packages built by TestPackage. They cover
 * loading and per-database caching, staging temp files to their resolved destinations, extracting
 * an embedded cabinet, defaults and round trips of driver rows through CustomActionData, and the
 * validation errors raised for bad rows. Each test disposes the database before the package, so
 * the temp folder can be deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.Deployment.WindowsInstaller;
using Intel.Tools.DeviceManager;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using static Intel.Deployment.Tests.TestPackage;

namespace Intel.Deployment.Tests
{
    public class WindowsInstallerTests
    {
        [Fact]
        public void TypedTablesLoadFromDatabaseAndSession()
        {
            using (var package = Standard())
            using (var database = package.Open())
            {
                var session = new Session(database);
                // Only DrvComp is expected: the "Unmanaged" row, which has no ComponentId, does
                // not appear among the loaded rows.
                Assert.Equal(new[] { "DrvComp" }, ComponentTable.FromDatabase(database).Rows.Select(row => row.Id));
                Assert.Equal(4, DirectoryTable.FromSession(session).Rows.Count);
                Assert.Equal(new[] { "Drv1", "Drv2" }, DriverTable.FromDatabase(database).Rows.Select(row => row.Id));
                Assert.Equal(new[] { "1", "2" }, MediaTable.FromDatabase(database).Rows.Select(row => row.Id));
                Assert.Equal("Reg1", RegistryTable.FromDatabase(database)[0].Id);
                // The TempFile row's "DRV~1.INF|drv.inf" yields the long name after the '|'.
                Assert.Equal("drv.inf", TempFileTable.FromSession(session)["Inf"].FileName);

                // Assert.Same shows that a table is loaded once per database and then shared,
                // whether it is reached through the database or through a session on it.
                Assert.Same(ComponentTable.FromDatabase(database), ComponentTable.FromSession(session));
                Assert.Same(DirectoryTable.FromSession(session), DirectoryTable.FromDatabase(database));
                Assert.Same(DriverTable.FromDatabase(database), DriverTable.FromSession(session));
                Assert.Same(MediaTable.FromDatabase(database), MediaTable.FromSession(session));
                Assert.Same(RegistryTable.FromDatabase(database), RegistryTable.FromSession(session));
                Assert.Same(TempFileTable.FromSession(session), TempFileTable.FromDatabase(database));

                var table = MediaTable.FromDatabase(database);
                database.Close();
                using (var reopened = new Database(database.FilePath))
                {
                    // Once the database is closed and reopened as a new Database object, a new
                    // table instance is loaded, so the cache follows the database object.
                    Assert.NotSame(table, MediaTable.FromDatabase(reopened));
                }
            }

            using (var package = new TestPackage().Table("Media", MediaColumns, MediaTypes, ",1,,#data.cab,,"))
            using (var database = package.Open())
            {
                // A Media row with an empty DiskId, its key column, is rejected when the table
                // loads.
                Assert.Throws<InvalidDataException>(() => MediaTable.FromDatabase(database));
            }
        }

        [Fact]
        public void TempFilesAreStagedToTheirDestinations()
        {
            using (var package = Standard())
            using (var database = package.Open())
            {
                var session = new Session(database);
                string drivers = Directory.CreateDirectory(Path.Combine(package.Folder, "drivers")).FullName;
                string x64 = Directory.CreateDirectory(Path.Combine(drivers, "x64")).FullName;
                // Directory properties are pointed at real temp folders so that destinations
                // resolve inside the package folder.
                session["DRVDIR"] = drivers;
                session["SUBDIR"] = x64;
                session["INSTALLSYS"] = "1";
                var files = TempFileTable.FromSession(session);
                TempFileRow inf = files["Inf"], sys = files["Sys"], readme = files["Readme"];

                Assert.Equal(Path.Combine(drivers, "drv.inf"), inf.Destination);
                // OTHERDIR is never set on the session, so Readme has no resolvable destination
                // and its Destination is null.
                Assert.Null(readme.Destination);
                // With INSTALLSYS set to "1", Sys's condition holds and Readme's "NOT INSTALLSYS"
                // fails; Inf has no condition and counts as true.
                Assert.True(inf.EvaluateCondition(session));
                Assert.True(sys.EvaluateCondition(session));
                Assert.False(readme.EvaluateCondition(session));

                File.WriteAllText(inf.IntermediateFilePath, "new inf");
                File.WriteAllText(inf.Destination, "old inf");
                // A move overwrites an existing destination file and removes the intermediate
                // file, so a second move has nothing left to move and throws
                // FileNotFoundException.
                inf.MoveToDestination();
                Assert.Equal("new inf", File.ReadAllText(inf.Destination));
                Assert.False(File.Exists(inf.IntermediateFilePath));
                Assert.Throws<FileNotFoundException>(() => inf.MoveToDestination());

                File.WriteAllText(sys.IntermediateFilePath, "sys");
                // With makeCopy the intermediate file stays in place after the copy, and only
                // Dispose deletes it.
                sys.MoveToDestination(makeCopy: true);
                Assert.Equal("sys", File.ReadAllText(sys.Destination));
                sys.Dispose();
                Assert.False(File.Exists(sys.IntermediateFilePath));

                File.WriteAllText(readme.IntermediateFilePath, "readme");
                // A file with a null destination cannot be moved and throws ArgumentException even
                // though its intermediate file exists.
                Assert.Throws<ArgumentException>(() => readme.MoveToDestination());
            }
        }

        [Fact]
        public void EmbeddedCabinetIsExtractedToIntermediateFiles()
        {
            using (var package = Standard())
            using (var database = package.Open())
            {
                var media = MediaTable.FromDatabase(database)["1"];
                var progress = new List<string>();
                // The callback reports each file name as it is extracted; the expected order
                // matches the order the files were packed in Standard.
                media.ExtractFiles((sender, args) => progress.Add(args.CurrentFileName));

                Assert.True(media.IsEmbedded);
                Assert.Equal(new[] { "Inf", "Sys", "Readme" }, progress);
                // A cabinet entry extracts to the IntermediateFilePath of the TempFile row with
                // the same Id, which ties the Media and TempFile tables together.
                Assert.Equal("sys bytes", File.ReadAllText(TempFileTable.FromDatabase(database)["Sys"].IntermediateFilePath));
                string folder = media.IntermediateContentsFolder;
                media.Dispose();
                Assert.False(Directory.Exists(folder));

                var external = MediaTable.FromDatabase(database)["2"];
                Assert.False(external.IsEmbedded);
                // Only embedded cabinets can be extracted here; an external one throws
                // NotImplementedException.
                Assert.Throws<NotImplementedException>(() => external.ExtractFiles());
            }
        }

        [Fact]
        public void DriverRowsLoadAndTravelThroughCustomActionData()
        {
            using (var package = Standard())
            using (var database = package.Open())
            {
                var drivers = DriverTable.FromDatabase(database);
                DriverRow plain = drivers["Drv1"], explicitRow = drivers["Drv2"];

                // Drv1's empty columns load as defaults: ForceIfNecessary | InstallSilent on
                // install, UninstallForce on uninstall, no custom flags, and sections
                // DefaultInstall and DefaultUninstall. Drv2's CustomFlags value 3 is expected to
                // read as Optional | PreInstall.
                Assert.Equal(DriverPackageInstallFlags.ForceIfNecessary | DriverPackageInstallFlags.InstallSilent, plain.InstallFlags);
                Assert.Equal(DriverPackageInstallFlags.UninstallForce, plain.UninstallFlags);
                Assert.Equal(CustomDriverInstallFlags.None, plain.CustomFlags);
                Assert.Equal(new[] { "DefaultInstall", "DefaultUninstall" }, new[] { plain.InstallSection, plain.UninstallSection });
                Assert.Equal(CustomDriverInstallFlags.Optional | CustomDriverInstallFlags.PreInstall, explicitRow.CustomFlags);
                Assert.Equal(new[] { "InstallX", "UninstallX" }, new[] { explicitRow.InstallSection, explicitRow.UninstallSection });
                Assert.Equal("{11111111-2222-3333-4444-555555555555}", plain.ComponentGuid);

                // Files holds the INF and the .sys below DRVDIR, not the readme under OTHERDIR,
                // and each relative path is taken from the INF's folder, so Sys becomes
                // "x64\drv.sys".
                Assert.Equal(new[] { "Inf", "Sys" }, plain.Files.Select(file => file.Id));
                Assert.Equal("drv.inf", plain.RelativeFilePaths["Inf"]);
                Assert.Equal(Path.Combine("x64", "drv.sys"), plain.RelativeFilePaths["Sys"]);

                var data = new CustomActionData();
                plain.AddToCustomActionData(data);
                explicitRow.AddToCustomActionData(data);
                // An unrelated entry holding ';' and '=' shares the data, so the round trip must
                // keep it apart from the driver entries.
                data.Add("Other", "value;with=separators");
                // The data is serialized to a string and parsed back, as it would reach a deferred
                // custom action.
                var restored = DriverRow.FromCustomActionData(new CustomActionData(data.ToString()));

                Assert.Equal(new[] { "Drv1", "Drv2" }, restored.Select(row => row.Id));
                Assert.Equal(explicitRow.InstallFlags, restored[1].InstallFlags);
                Assert.Equal(explicitRow.UninstallSequence, restored[1].UninstallSequence);
                Assert.Equal(explicitRow.UninstallSection, restored[1].UninstallSection);
                Assert.Equal(explicitRow.ComponentGuid, restored[1].ComponentGuid);
            }
        }

        /// <summary>
        /// The cases are an InstallSequence of 1000, an UninstallSequence of -1, each expected as
        /// InvalidDataException, and a Component_ naming a component that does not exist, expected
        /// as IndexOutOfRangeException.
        /// </summary>
        [Theory]
        [InlineData("Drv1,DrvComp,Inf,,,,1000,0,,", typeof(InvalidDataException))]
        [InlineData("Drv1,DrvComp,Inf,,,,0,-1,,", typeof(InvalidDataException))]
        [InlineData("Drv1,Missing,Inf,,,,0,0,,", typeof(IndexOutOfRangeException))]
        public void DriverRowsAreRejected(string driver, Type exception)
        {
            using (var package = new TestPackage()
                .Table("Component", ComponentColumns, ComponentTypes, "DrvComp,{11111111-2222-3333-4444-555555555555},DRVDIR,0,,")
                .Table("Driver", DriverColumns, DriverTypes, driver))
            using (var database = package.Open())
            {
                Assert.Throws(exception, () => DriverTable.FromDatabase(database));
            }
        }

        [Fact]
        public void RegistryRowsNeedAKey()
        {
            // Reg2 has an empty Key, so the load fails and the message names the 'Key' column;
            // Reg1 shows that an empty Name and Value are allowed.
            using (var package = new TestPackage().Table("Registry", RegistryColumns, RegistryTypes, @"Reg1,2,Software\Intel,,,DrvComp", "Reg2,2,,,,DrvComp"))
            using (var database = package.Open())
            {
                var error = Assert.Throws<InvalidDataException>(() => RegistryTable.FromDatabase(database));
                Assert.Contains("'Key'", error.Message);
            }

            using (var package = new TestPackage().Table("Registry", RegistryColumns, RegistryTypes, @"Reg1,2,Software\Intel,,,DrvComp"))
            using (var database = package.Open())
            {
                Assert.Equal(@"Software\Intel", RegistryTable.FromDatabase(database)["Reg1"].Key);
            }
        }
    }
}
