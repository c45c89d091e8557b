/*
 * Builds throwaway Windows Installer databases for tests. Each Table call writes an .idt file into
 * a fresh temp folder and queues an msibuild import argument, and Cabinet writes one file per
 * entry, packs them with gcab and queues a stream addition. Open then runs msibuild once over
 * every queued argument to produce test.msi and opens it, so tables and cabinets must be added
 * before Open. Dispose deletes the whole folder, built database included, and Standard chains
 * these calls into the fixed package most tests use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.Tests
{
    /// <summary>Builds a real .msi with msibuild from .idt text and, if asked, an embedded gcab cabinet.</summary>
    public sealed class TestPackage : IDisposable
    {
        /// <summary>
        /// Each instance gets its own randomly named folder, which the constructor creates, so
        /// packages built in parallel do not share files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly List<string> arguments = new List<string>();

        public TestPackage() { Directory.CreateDirectory(Folder); }

        /// <summary>Columns and types are space-separated, row values comma-separated; the first column is the key.</summary>
        public TestPackage Table(string name, string columns, string types, params string[] rows)
        {
            string path = Path.Combine(Folder, name + ".idt");
            // The .idt header is three lines: column names, column types, then the table name
            // followed by the key column, for example "Directory\tDirectory" for the Directory
            // table.
            var lines = new[] { columns.Replace(' ', '\t'), types.Replace(' ', '\t'), name + "\t" + columns.Split(' ')[0] }
                .Concat(rows.Select(row => row.Replace(',', '\t')));
            File.WriteAllText(path, String.Join("\n", lines) + "\n");
            arguments.AddRange(new[] { "-i", path });
            return this;
        }

        /// <summary>Embeds a cabinet stream holding one file per "Id=content".</summary>
        public TestPackage Cabinet(string name, params string[] files)
        {
            string content = Directory.CreateDirectory(Path.Combine(Folder, "cab")).FullName;
            // This query is lazy: the files are written only when String.Join enumerates it while
            // building the gcab command line, which still happens before gcab starts.
            var names = files.Select(file => file.Split('=')).Select(pair => { File.WriteAllText(Path.Combine(content, pair[0]), pair[1]); return pair[0]; });
            // gcab runs inside the cab folder, so the entries are stored under their bare Ids
            // ("Inf", "Sys"), the names the TempFile rows use.
            Run("gcab", "-c " + Path.Combine(Folder, name) + " " + String.Join(" ", names), content);
            // "-a" stores the cabinet as a database stream under this name, which a Media row
            // refers to as "#name".
            arguments.AddRange(new[] { "-a", name, Path.Combine(Folder, name) });
            return this;
        }

        public Database Open()
        {
            string msi = Path.Combine(Folder, "test.msi");
            // msibuild creates the database and applies the queued -i and -a arguments in the
            // order the builder calls were made.
            Run("msibuild", msi + " " + String.Join(" ", arguments));
            return new Database(msi);
        }

        static void Run(string program, string args, string folder = null)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, WorkingDirectory = folder ?? "" }))
            {
                process.WaitForExit();
                // A nonzero exit code is turned into an exception that carries the full command
                // line, so a malformed table fails the test at once.
                if (process.ExitCode != 0) throw new InvalidOperationException(program + " " + args + " failed");
            }
        }

        /// <summary>
        /// The folder is deleted recursively, so any Database opened from test.msi should be
        /// disposed first; the tests' nested using blocks do this.
        /// </summary>
        public void Dispose() { Directory.Delete(Folder, true); }

        /// <summary>
        /// In the Windows Installer type codes, lowercase s/i marks a non-nullable string or
        /// integer and uppercase S/I a nullable one; the number is the width.
        /// </summary>
        public const string ComponentColumns = "Component ComponentId Directory_ Attributes Condition KeyPath", ComponentTypes = "s72 S38 s72 i2 S255 S72";
        public const string DirectoryColumns = "Directory Directory_Parent DefaultDir", DirectoryTypes = "s72 S72 S255";
        public const string MediaColumns = "DiskId LastSequence DiskPrompt Cabinet VolumeLabel Source", MediaTypes = "I2 I4 S64 S255 S32 S72";
        public const string TempFileColumns = "TempFile DiskId FileName Directory_ Condition", TempFileTypes = "s72 I2 S255 S72 S255";
        public const string DriverColumns = "Driver Component_ SetupInf_ InstallFlags UninstallFlags CustomFlags InstallSequence UninstallSequence InstallSection UninstallSection";
        public const string DriverTypes = "s72 S72 S72 I4 I4 I4 I2 I2 S255 S255";
        public const string RegistryColumns = "Registry Root Key Name Value Component_", RegistryTypes = "s72 i2 S255 S255 S255 s72";

        /// <summary>A driver package: an INF in DRVDIR, its .sys one folder below, a readme elsewhere, all in one embedded cabinet.</summary>
        public static TestPackage Standard()
        {
            // Media 1 uses the embedded "#data.cab" and Media 2 an external cabinet. "Unmanaged"
            // has no ComponentId, Drv1 leaves its flag and section columns empty while Drv2 sets
            // them, and Readme's condition is the opposite of Sys's.
            return new TestPackage()
                .Table("Component", ComponentColumns, ComponentTypes, "DrvComp,{11111111-2222-3333-4444-555555555555},DRVDIR,0,,", "Unmanaged,,DRVDIR,0,,")
                .Table("Directory", DirectoryColumns, DirectoryTypes, "TARGETDIR,,SourceDir", "DRVDIR,TARGETDIR,DRV|Drivers", "SUBDIR,DRVDIR,x64", "OTHERDIR,TARGETDIR,Other")
                .Table("Media", MediaColumns, MediaTypes, "1,3,,#data.cab,,", "2,4,,external.cab,,")
                .Table("TempFile", TempFileColumns, TempFileTypes, "Inf,1,DRV~1.INF|drv.inf,DRVDIR,", "Sys,1,drv.sys,SUBDIR,INSTALLSYS", "Readme,1,readme.txt,OTHERDIR,NOT INSTALLSYS")
                .Table("Driver", DriverColumns, DriverTypes, "Drv1,DrvComp,Inf,,,,5,10,,", "Drv2,DrvComp,Inf,1,4,3,0,999,InstallX,UninstallX")
                .Table("Registry", RegistryColumns, RegistryTypes, @"Reg1,2,Software\Intel,Name,Value,DrvComp")
                .Cabinet("data.cab", "Inf=inf text", "Sys=sys bytes", "Readme=readme text");
        }
    }
}
