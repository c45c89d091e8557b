using System;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    public static class MsiProperties
    {
        /// <summary>
        /// Writes the stream in the column of the first table row that the where clause selects to a file.
        /// </summary>
        public static void GetStreamValue(Database database, string table, string column, string where, string filePath)
        {
            using (View view = database.OpenView("SELECT `{0}` FROM `{1}` WHERE {2}", column, table, where))
            {
                view.Execute();
                Record record = view.FirstOrDefault();

                if (record == null)
                {
                    throw new FileNotFoundException(String.Format("No {0} row matches {1}.", table, where));
                }

                try
                {
                    record.GetStream(1, filePath);
                }
                finally
                {
                    record.Close();
                }
            }
        }
    }
}
