using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>
    /// Base of every typed table row. A row is built from its database record and, when a session is
    /// given, completed from the session. Its data members travel to deferred custom actions as JSON.
    /// </summary>
    [DataContract]
    public abstract class Row
    {
        /// <summary>
        /// The row's primary key, read from the column named by IdColumnName.
        /// </summary>
        [DataMember]
        public string Id { get; protected set; }

        public string IdColumnName { get; protected set; }

        public Database Database { get; private set; }

        public static TRow FromDatabaseRecord<TRow>(Record record, Table<TRow> table, Database database, Session session)
            where TRow : Row, new()
        {
            var row = new TRow { Database = database };
            row.SetInfoFromDatabase(record);

            if (session != null)
            {
                row.SetInfoFromDatabase(session);
            }

            return row;
        }

        protected virtual void SetInfoFromDatabase(Record record)
        {
            Id = GetRequiredNonEmptyString(IdColumnName, record);
        }

        protected virtual void SetInfoFromDatabase(Session session)
        {
        }

        protected static string GetRequiredNonEmptyString(string column, Record record)
        {
            var value = record[column] as string;

            if (String.IsNullOrEmpty(value))
            {
                throw new InvalidDataException(String.Format("The required column '{0}' is null or empty.", column));
            }

            return value;
        }

        protected static T GetRequiredValidValue<T>(string column, Record record, Func<T, bool> isValid = null)
        {
            var value = record[column];

            if (!(value is T) || (isValid != null && !isValid((T)value)))
            {
                throw new InvalidDataException(String.Format("The required column '{0}' has a null or invalid value '{1}'.", column, value));
            }

            return (T)value;
        }

        public virtual string ToCustomActionDataKey()
        {
            return GetType().Name + "_" + Id;
        }

        /// <summary>
        /// Adds this row to the custom action data as UTF-8 JSON under ToCustomActionDataKey().
        /// </summary>
        public void AddToCustomActionData(CustomActionData customActionData)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(GetType()).WriteObject(stream, this);
                customActionData.Add(ToCustomActionDataKey(), Encoding.UTF8.GetString(stream.ToArray()));
            }
        }
    }
}
