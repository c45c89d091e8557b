/*
 * Represents one Media table row and unpacks the files of its cabinet. SetInfoFromDatabase reads
 * DiskId, which also becomes Id, and Cabinet. A leading '#' marks the cabinet as embedded in the
 * database's streams. On first read, DecompressedFile extracts the embedded cabinet to a temporary
 * file. ExtractFiles then opens that file with CabInfo and writes each chosen TempFile row's entry
 * to its IntermediateFilePath. Dispose, also run by the finalizer, deletes the extracted cabinet
 * and releases the intermediate folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    public class MediaRow : Row, IDisposable
    {
        public int DiskId { get; private set; }
        public String Cabinet { get; private set; }
        public bool IsEmbedded { get; set; }
        private String _DecompressedFile;
        public String DecompressedFile
        {
            get
            {
                // Extraction happens at most once per instance, and the file is reused by every
                // later ExtractFiles call.
                if (_DecompressedFile == null)
                {
                    _DecompressedFile = GetDecompressedFile();
                }
                return _DecompressedFile;
            }
        }
        private TempFolder _IntermediateContentsFolder;
        /// <summary>
        /// The folder is created on first read and kept until Dispose.
        /// </summary>
        public String IntermediateContentsFolder
        {
            get
            {
                if (_IntermediateContentsFolder == null)
                {
                    _IntermediateContentsFolder = TempFolder.Create();
                }
                return _IntermediateContentsFolder.FullName;
            }
        }
        private List<TempFileRow> _Files;
        public List<TempFileRow> Files
        {
            get
            {
                if (_Files == null)
                {
                    // Every TempFile row whose DiskId equals this disk, cached after the first
                    // read.
                    this._Files = TempFileTable.FromDatabase(Database).Rows.Where(row => row.DiskId == this.DiskId).ToList();
                }
                return _Files;
            }
        }

        private String GetDecompressedFile()
        {
            String decompressedFileLocation = null;
            if (IsEmbedded)
            {
                decompressedFileLocation = ExtractCabinet();
            }
            else
            {
                decompressedFileLocation = System.IO.Path.Combine(Directory.GetParent(Database.FilePath).FullName, Cabinet);
                throw new NotImplementedException("Non-embedded cab files not yet supported.");
            }
            // This checks that the stream extraction actually produced a file before it is handed
            // to CabInfo.
            if (!File.Exists(decompressedFileLocation))
            {
                throw new FileNotFoundException(String.Format("Could not find cabinet file {0}: '{1}'", Cabinet, decompressedFileLocation), decompressedFileLocation);
            }
            Log.WriteLine("{0} cabinet {1}: {2}", (IsEmbedded ? "Extracted" : "Found"), Cabinet, decompressedFileLocation);
            return decompressedFileLocation;

        }

        private String ExtractCabinet()
        {
            // GetTempFileName creates an empty file to reserve a unique name. Deleting it keeps
            // only the path for the stream write.
            String tempPath = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(tempPath);
            // Reads the _Streams row whose Name equals the cabinet name with its '#' already
            // removed.
            MsiProperties.GetStreamValue(Database, "_Streams", "Data", String.Format("Name='{0}'", Cabinet), tempPath);
            return tempPath;
        }

        protected override void SetInfoFromDatabase(Record record)
        {
            this.DiskId = GetRequiredValidValue<int>("DiskId", record);
            // For DiskId 1 the Id is "1".
            this.Id = this.DiskId.ToString();
            this.Cabinet = GetRequiredNonEmptyString("Cabinet", record);
            this.IsEmbedded = false;
            // "#data.cab" becomes Cabinet "data.cab" with IsEmbedded true. "disk1.cab" stays
            // unchanged with IsEmbedded false.
            if (this.Cabinet.StartsWith("#"))
            {
                this.Cabinet = this.Cabinet.Substring(1);
                this.IsEmbedded = true;
            }
        }

        public void ExtractFiles() 
        {
            ExtractFiles(tempFileRows: null, progressHandler: null);
        }

        public void ExtractFiles(List<TempFileRow> tempFileRows)
        {
            ExtractFiles(tempFileRows, progressHandler: null);
        }

        public void ExtractFiles(EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            ExtractFiles(tempFileRows: null, progressHandler: progressHandler);
        }
        
        public void ExtractFiles(List<TempFileRow> tempFileRows, EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            // Null selects every file on this disk.
            tempFileRows = tempFileRows ?? this.Files;
            // Rows belonging to other media are dropped, even when the caller passes them in.
            tempFileRows = tempFileRows.Where(row => row.Media == this).ToList();
            Log.WriteLine("Extracting files:");
            tempFileRows.ForEach(row => Log.WriteLine("  {0}: {1} ({2})", row.Id, row.IntermediateFilePath, row.FileName));
            var cabInfo = new CabInfo(this.DecompressedFile);
            // The two lists are matched by position: the cabinet entry named by each row's Id is
            // written to that row's IntermediateFilePath.
            cabInfo.UnpackFiles(fileNames: tempFileRows.Select(row => row.Id).ToList(), destDirectory: null,
                destFileNames: tempFileRows.Select(row => row.IntermediateFilePath).ToList(), progressHandler: progressHandler);
        }

        ~MediaRow()
        {
            // Running Dispose from the finalizer lets the temporary files be removed even when
            // Dispose was never called.
            Dispose();
        }

        public void Dispose()
        {
            // Only an extracted embedded cabinet is deleted. File.Exists(null) returns false, so a
            // cabinet that was never extracted is skipped.
            if (IsEmbedded && File.Exists(_DecompressedFile))
            {
                File.Delete(_DecompressedFile);
            }
            if (_IntermediateContentsFolder != null)
            {
                _IntermediateContentsFolder.Dispose();
                // Clearing the field means a second Dispose, for example from the finalizer, does
                // not dispose the folder again.
                _IntermediateContentsFolder = null;
            }
        }
    }
}
