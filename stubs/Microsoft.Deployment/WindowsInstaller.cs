// Stand-in for Microsoft.Deployment.WindowsInstaller, the managed API of the Windows Installer engine
// (whose real package calls Windows' msi.dll). Database, View and Record read real .msi files through
// Debian's libmsi; Session is a plain stand-in of the engine's session: a database and its properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    internal static class LibMsi
    {
        const string Msi = "libmsi.so.0", GObject = "libgobject-2.0.so.0", Gio = "libgio-2.0.so.0", GLib = "libglib-2.0.so.0";
        public const uint ReadOnly = 1, ColumnNames = 0, ColumnTypes = 1;

        [DllImport(Msi)] public static extern IntPtr libmsi_database_new(string path, uint flags, string persist, out IntPtr error);
        [DllImport(Msi)] public static extern IntPtr libmsi_query_new(IntPtr database, string query, out IntPtr error);
        [DllImport(Msi)] public static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
        [DllImport(Msi)] public static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
        [DllImport(Msi)] public static extern bool libmsi_query_close(IntPtr query, out IntPtr error);
        [DllImport(Msi)] public static extern IntPtr libmsi_query_get_column_info(IntPtr query, uint info, out IntPtr error);
        [DllImport(Msi)] public static extern uint libmsi_record_get_field_count(IntPtr record);
        [DllImport(Msi)] public static extern bool libmsi_record_is_null(IntPtr record, uint field);
        [DllImport(Msi)] public static extern int libmsi_record_get_int(IntPtr record, uint field);
        [DllImport(Msi)] public static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);
        [DllImport(Msi)] public static extern IntPtr libmsi_record_get_stream(IntPtr record, uint field);
        [DllImport(Gio)] public static extern IntPtr g_input_stream_read(IntPtr stream, byte[] buffer, UIntPtr count, IntPtr cancellable, out IntPtr error);
        [DllImport(GObject)] public static extern void g_object_unref(IntPtr instance);
        [DllImport(GLib)] public static extern void g_free(IntPtr memory);
        [DllImport(GLib)] public static extern void g_error_free(IntPtr error);

        /// <summary>Throws the GError that a libmsi call left, if any.</summary>
        public static void Check(IntPtr error, string what)
        {
            if (error == IntPtr.Zero) return;
            // GError is { GQuark domain; gint code; gchar *message; }.
            string message = PtrToUtf8(Marshal.ReadIntPtr(error, 8));
            g_error_free(error);
            throw new InstallerException(what + ": " + message);
        }

        public static string PtrToUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero) return null;
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0) length++;
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Reads a record of column information (names or types) as strings.</summary>
        public static string[] ColumnInfo(IntPtr query, uint info)
        {
            IntPtr error;
            IntPtr record = libmsi_query_get_column_info(query, info, out error);
            Check(error, "column information");
            try
            {
                return Enumerable.Range(1, (int)libmsi_record_get_field_count(record)).Select(field => TakeString(libmsi_record_get_string(record, (uint)field))).ToArray();
            }
            finally { g_object_unref(record); }
        }

        public static string TakeString(IntPtr text)
        {
            string value = PtrToUtf8(text);
            g_free(text);
            return value;
        }
    }

    /// <summary>
    /// Carries only a message; the real InstallerException also exposes the installer's error code.
    /// </summary>
    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message) { }
    }

    /// <summary>An .msi database, opened read-only.</summary>
    public class Database : IDisposable
    {
        internal IntPtr Handle { get; private set; }

        public Database(string filePath)
        {
            IntPtr error;
            Handle = LibMsi.libmsi_database_new(filePath, LibMsi.ReadOnly, null, out error);
            LibMsi.Check(error, "Opening " + filePath);
            FilePath = filePath;
            Tables = new TableCollection(this);
        }

        public string FilePath { get; private set; }
        public bool IsClosed { get { return Handle == IntPtr.Zero; } }
        public TableCollection Tables { get; private set; }

        /// <summary>Opens a view on the query that the format and its arguments make.</summary>
        public View OpenView(string sqlFormat, params object[] args)
        {
            if (IsClosed) throw new InvalidOperationException("The database is closed.");
            return new View(this, args.Length == 0 ? sqlFormat : String.Format(sqlFormat, args));
        }

        public void Close()
        {
            if (IsClosed) return;
            LibMsi.g_object_unref(Handle);
            Handle = IntPtr.Zero;
        }

        public void Dispose() { Close(); }
    }

    /// <summary>
    /// Offers only the indexer; the real TableCollection is also a collection of all the database's
    /// tables, with Contains.
    /// </summary>
    public class TableCollection
    {
        readonly Database database;
        internal TableCollection(Database database) { this.database = database; }

        /// <summary>The named table, or null when the database has none.</summary>
        public TableInfo this[string table]
        {
            get
            {
                View view;
                try { view = database.OpenView("SELECT * FROM `{0}`", table); }
                catch (InstallerException) { return null; }
                using (view)
                {
                    return new TableInfo(table, view.ColumnNames.Select(name => new ColumnInfo(name)).ToList());
                }
            }
        }
    }

    public class TableInfo
    {
        internal TableInfo(string name, IList<ColumnInfo> columns) { Name = name; Columns = columns; }
        public string Name { get; private set; }
        public IList<ColumnInfo> Columns { get; private set; }
    }

    /// <summary>
    /// Holds only the name; the real ColumnInfo also gives the column's type and size.
    /// </summary>
    public class ColumnInfo
    {
        internal ColumnInfo(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>A query on a database; enumerating it fetches its records.</summary>
    public class View : IEnumerable<Record>, IDisposable
    {
        IntPtr query;

        internal View(Database database, string sql)
        {
            IntPtr error;
            query = LibMsi.libmsi_query_new(database.Handle, sql, out error);
            LibMsi.Check(error, "Query " + sql);
        }

        internal string[] ColumnNames { get { return LibMsi.ColumnInfo(query, LibMsi.ColumnNames); } }

        public void Execute()
        {
            IntPtr error;
            LibMsi.libmsi_query_execute(query, IntPtr.Zero, out error);
            LibMsi.Check(error, "Execute");
        }

        public IEnumerator<Record> GetEnumerator()
        {
            string[] names = ColumnNames, types = LibMsi.ColumnInfo(query, LibMsi.ColumnTypes);
            while (true)
            {
                IntPtr error;
                IntPtr record = LibMsi.libmsi_query_fetch(query, out error);
                if (record == IntPtr.Zero)
                {
                    // The end of the rows also comes back as an error: nothing is left either way.
                    if (error != IntPtr.Zero) LibMsi.g_error_free(error);
                    yield break;
                }
                yield return new Record(record, names, types);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Close()
        {
            if (query == IntPtr.Zero) return;
            IntPtr error;
            LibMsi.libmsi_query_close(query, out error);
            if (error != IntPtr.Zero) LibMsi.g_error_free(error);
        }

        public void Dispose()
        {
            Close();
            if (query != IntPtr.Zero) LibMsi.g_object_unref(query);
            query = IntPtr.Zero;
        }
    }

    /// <summary>One fetched row. Fields are read by column name: int for integer columns, string for
    /// text, null for a null field.</summary>
    public class Record : IDisposable
    {
        IntPtr handle;
        readonly string[] names, types;

        internal Record(IntPtr handle, string[] names, string[] types)
        {
            this.handle = handle;
            this.names = names;
            this.types = types;
        }

        public bool IsClosed { get { return handle == IntPtr.Zero; } }

        public object this[string fieldName]
        {
            get
            {
                uint field = Field(fieldName);
                if (LibMsi.libmsi_record_is_null(handle, field)) return null;
                switch (Char.ToLowerInvariant(types[field - 1][0]))
                {
                    case 'i': return LibMsi.libmsi_record_get_int(handle, field);
                    case 'v': throw new InvalidOperationException(String.Format("Field '{0}' is a stream.", fieldName));
                    default: return LibMsi.TakeString(LibMsi.libmsi_record_get_string(handle, field));
                }
            }
        }

        /// <summary>Writes the stream in the given field (1-based) to a file.</summary>
        public void GetStream(int field, string filePath)
        {
            if (IsClosed) throw new InvalidOperationException("The record is closed.");
            IntPtr stream = LibMsi.libmsi_record_get_stream(handle, (uint)field);
            if (stream == IntPtr.Zero) throw new InstallerException(String.Format("Field {0} holds no stream.", field));
            try
            {
                using (var file = File.Create(filePath))
                {
                    var buffer = new byte[65536];
                    while (true)
                    {
                        IntPtr error;
                        long read = (long)LibMsi.g_input_stream_read(stream, buffer, (UIntPtr)buffer.Length, IntPtr.Zero, out error);
                        LibMsi.Check(error, "Reading stream");
                        if (read <= 0) break;
                        file.Write(buffer, 0, (int)read);
                    }
                }
            }
            finally { LibMsi.g_object_unref(stream); }
        }

        uint Field(string fieldName)
        {
            if (IsClosed) throw new InvalidOperationException("The record is closed.");
            int index = Array.IndexOf(names, fieldName);
            if (index < 0) throw new ArgumentOutOfRangeException("fieldName", fieldName, "No such field.");
            return (uint)index + 1;
        }

        public void Close()
        {
            if (IsClosed) return;
            LibMsi.g_object_unref(handle);
            handle = IntPtr.Zero;
        }

        public void Dispose() { Close(); }
    }
}
