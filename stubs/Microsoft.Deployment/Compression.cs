// Stand-in for Microsoft.Deployment.Compression(.Cab), the managed cabinet API whose real package calls
// Windows' cabinet.dll: the unpacking is handed to Debian's gcab.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.Compression
{
    public class ArchiveProgressEventArgs : EventArgs
    {
        public ArchiveProgressEventArgs(string currentFileName, int currentFileNumber, int totalFiles)
        {
            CurrentFileName = currentFileName;
            CurrentFileNumber = currentFileNumber;
            TotalFiles = totalFiles;
        }

        public string CurrentFileName { get; private set; }
        public int CurrentFileNumber { get; private set; }
        public int TotalFiles { get; private set; }
    }
}

namespace Microsoft.Deployment.Compression.Cab
{
    public class CabInfo
    {
        public CabInfo(string path) { FullName = path; }

        public string FullName { get; private set; }

        /// <summary>Unpacks the named files of the cabinet, each to the destination name at the same
        /// index (relative names lie under destDirectory), calling the handler after each file.</summary>
        public void UnpackFiles(IList<string> fileNames, string destDirectory, IList<string> destFileNames, EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            string unpacked = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(unpacked);
            try
            {
                Gcab("-x -C \"" + unpacked + "\" \"" + Path.GetFullPath(FullName) + "\"");
                for (int i = 0; i < fileNames.Count; i++)
                {
                    string source = Path.Combine(unpacked, fileNames[i]);
                    if (!File.Exists(source)) throw new FileNotFoundException("The cabinet holds no file " + fileNames[i], source);
                    string destination = Path.Combine(destDirectory ?? "", destFileNames != null ? destFileNames[i] : fileNames[i]);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
                    File.Copy(source, destination, true);
                    // Calls the handler once per file, after copying it, with only the name and
                    // counts; the real DTF also reports archive start and finish and partial
                    // progress, told apart by a ProgressType this stub lacks.
                    if (progressHandler != null) progressHandler(this, new ArchiveProgressEventArgs(fileNames[i], i + 1, fileNames.Count));
                }
            }
            finally { Directory.Delete(unpacked, true); }
        }

        static void Gcab(string arguments)
        {
            var start = new ProcessStartInfo("gcab", arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new IOException("gcab " + arguments + " failed: " + error);
            }
        }
    }
}
