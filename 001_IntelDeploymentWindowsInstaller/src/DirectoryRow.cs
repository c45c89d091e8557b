using System;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>
    /// Directory table row, identified by the "Directory" column.
    /// </summary>
    public class DirectoryRow : Row
    {
        public DirectoryRow()
        {
            this.IdColumnName = "Directory";
        }

        public string Directory_Parent { get; set; }

        /// <summary>
        /// "[targetShort|]targetLong[:[sourceShort|]sourceLong]"; a target of "." names the parent itself.
        /// </summary>
        public string DefaultDir { get; set; }

        /// <summary>
        /// The directory's resolved target path, or null while it is unresolved.
        /// </summary>
        public string Destination { get; private set; }

        /// <summary>
        /// Null for a root row, whose parent is null or itself.
        /// </summary>
        public DirectoryRow Parent
        {
            get { return Directory_Parent == null || Directory_Parent == Id ? null : DirectoryTable.FromDatabase(Database)[Directory_Parent]; }
        }

        protected override void SetInfoFromDatabase(Record record)
        {
            base.SetInfoFromDatabase(record);
            Directory_Parent = record["Directory_Parent"] as string;
            DefaultDir = GetRequiredNonEmptyString("DefaultDir", record);
        }

        /// <summary>
        /// The engine keeps a directory's resolved target path in the property named by its Id.
        /// </summary>
        public void SetDestination(Session session)
        {
            var path = session[Id];
            Destination = String.IsNullOrEmpty(path) ? null : path;
        }

        /// <summary>
        /// The path of this directory below the ancestor, built from the target names in between.
        /// </summary>
        public string GetRelativePathFrom(DirectoryRow ancestor)
        {
            if (Id == ancestor.Id)
            {
                return String.Empty;
            }

            if (Parent == null)
            {
                throw new ArgumentException(String.Format("Directory '{0}' is not below directory '{1}'.", Id, ancestor.Id));
            }

            var name = DefaultDir.Split(':')[0].Split('|').Last();
            var parentPath = Parent.GetRelativePathFrom(ancestor);
            return name == "." ? parentPath : Path.Combine(parentPath, name);
        }

        /// <summary>
        /// The temp files in this directory and in every directory below it.
        /// </summary>
        public TempFileRow[] GetAllDescendantFiles()
        {
            return TempFileTable.FromDatabase(Database).Rows.Where(file => IsSelfOrAncestorOf(file.Directory)).ToArray();
        }

        private bool IsSelfOrAncestorOf(DirectoryRow directory)
        {
            for (; directory != null; directory = directory.Parent)
            {
                if (directory.Id == Id)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
