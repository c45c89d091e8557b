using System;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller.Example
{
    /// <summary>
    /// Plays a custom action's part: stages the package's temp files into their target folders, then
    /// hands the driver rows to a deferred action through CustomActionData and reads them back there.
    /// Usage: CustomActionExample.exe package.msi [PROPERTY=VALUE ...] (a directory's target path is the
    /// property named by its Directory id, as the engine resolves it).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: CustomActionExample.exe package.msi [PROPERTY=VALUE ...]");
                return 2;
            }

            using (var database = new Database(args[0]))
            {
                var session = new Session(database);
                foreach (string[] property in args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)))
                {
                    session[property[0]] = property.Length > 1 ? property[1] : "";
                }

                // Loading the temp files with the session resolves their destinations.
                TempFileTable.FromSession(session);
                foreach (MediaRow media in MediaTable.FromSession(session).Rows)
                {
                    media.ExtractFiles((sender, e) => Console.WriteLine("Extracted {0} ({1}/{2})", e.CurrentFileName, e.CurrentFileNumber, e.TotalFiles));
                    foreach (TempFileRow file in media.Files.Where(file => file.EvaluateCondition(session)))
                    {
                        // The engine creates the folders of what it installs.
                        if (file.Destination != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(file.Destination));
                        }
                        file.MoveToDestination();
                    }
                    media.Dispose();
                }

                var customActionData = new CustomActionData();
                foreach (DriverRow driver in DriverTable.FromSession(session).Rows)
                {
                    driver.AddToCustomActionData(customActionData);
                }

                foreach (DriverRow driver in DriverRow.FromCustomActionData(new CustomActionData(customActionData.ToString())))
                {
                    Console.WriteLine("Deferred action got driver {0} of component {1}: install {2} ({3}, sequence {4}), uninstall {5} ({6}, sequence {7}), custom flags {8}",
                        driver.Id, driver.ComponentGuid, driver.InstallSection, driver.InstallFlags, driver.InstallSequence,
                        driver.UninstallSection, driver.UninstallFlags, driver.UninstallSequence, driver.CustomFlags);
                }

                foreach (DriverRow driver in DriverTable.FromSession(session).Rows)
                {
                    Console.WriteLine("Files of driver {0}: {1}", driver.Id, String.Join(", ", driver.RelativeFilePaths.Values));
                }
            }

            return 0;
        }
    }
}
