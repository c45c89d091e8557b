using System;
using System.IO;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>
    /// A new, uniquely named folder under the user's temp path; Dispose deletes it with its contents.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string FullName { get; private set; }

        public static TempFolder Create()
        {
            var folder = new TempFolder { FullName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) };
            Directory.CreateDirectory(folder.FullName);
            return folder;
        }

        public void Dispose()
        {
            if (Directory.Exists(FullName))
            {
                Directory.Delete(FullName, true);
            }
        }
    }
}
