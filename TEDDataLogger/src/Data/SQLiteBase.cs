using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

namespace TEDDataLogger.Data
{
    /// <summary>
    /// One connection to an SQLite database file, through the system's sqlite3 library. Query
    /// results come back as a DataTable: REAL as Single, INTEGER as Int64, TEXT as String and
    /// NULL as "".
    /// </summary>
    public class SQLiteBase
    {
        private const int SQLITE_OK = 0;
        private const int SQLITE_ROW = 100;
        private const int SQLITE_DONE = 101;
        private const int SQLITE_INTEGER = 1;
        private const int SQLITE_FLOAT = 2;
        private const int SQLITE_NULL = 5;

        [DllImport("sqlite3")]
        private static extern int sqlite3_open(byte[] filename, out IntPtr db);
        [DllImport("sqlite3")]
        private static extern int sqlite3_close(IntPtr db);
        [DllImport("sqlite3")]
        private static extern int sqlite3_busy_timeout(IntPtr db, int ms);
        [DllImport("sqlite3")]
        private static extern int sqlite3_db_release_memory(IntPtr db);
        [DllImport("sqlite3")]
        private static extern IntPtr sqlite3_errmsg(IntPtr db);
        [DllImport("sqlite3")]
        private static extern int sqlite3_prepare_v2(IntPtr db, byte[] sql, int nByte, out IntPtr stmt, IntPtr tail);
        [DllImport("sqlite3")]
        private static extern int sqlite3_step(IntPtr stmt);
        [DllImport("sqlite3")]
        private static extern int sqlite3_finalize(IntPtr stmt);
        [DllImport("sqlite3")]
        private static extern int sqlite3_column_count(IntPtr stmt);
        [DllImport("sqlite3")]
        private static extern IntPtr sqlite3_column_name(IntPtr stmt, int col);
        [DllImport("sqlite3")]
        private static extern int sqlite3_column_type(IntPtr stmt, int col);
        [DllImport("sqlite3")]
        private static extern double sqlite3_column_double(IntPtr stmt, int col);
        [DllImport("sqlite3")]
        private static extern long sqlite3_column_int64(IntPtr stmt, int col);
        [DllImport("sqlite3")]
        private static extern IntPtr sqlite3_column_text(IntPtr stmt, int col);
        [DllImport("sqlite3")]
        private static extern int sqlite3_column_bytes(IntPtr stmt, int col);

        /// <summary>
        /// Native connection handle; it is IntPtr.Zero after CloseDatabase, which is how a second
        /// close is skipped.
        /// </summary>
        private IntPtr db;

        public SQLiteBase(String path)
        {
            // sqlite3_open creates the file when it does not exist, so a missing database is not
            // an error here.
            if (sqlite3_open(Utf8(path), out db) != SQLITE_OK)
            {
                throw new Exception("Could not open database " + path + ": " + Error());
            }
            // The viewer and the logger share the file, so a locked database is waited for.
            sqlite3_busy_timeout(db, 10000);
        }

        public DataTable ExecuteQuery(String query)
        {
            byte[] sql = Utf8(query);
            IntPtr stmt;
            // The byte count includes the trailing zero that Utf8 appends. Only the first
            // statement of the text is prepared, since the tail pointer is not read.
            if (sqlite3_prepare_v2(db, sql, sql.Length, out stmt, IntPtr.Zero) != SQLITE_OK)
            {
                throw new Exception(Error());
            }
            DataTable table = new DataTable();
            try
            {
                int columns = sqlite3_column_count(stmt);
                for (int i = 0; i < columns; i++)
                {
                    // Columns are typed Object because SQLite types each value, not each column,
                    // so one column can hold Int64, Single and String cells side by side.
                    table.Columns.Add(Text(sqlite3_column_name(stmt, i), -1), typeof(Object));
                }
                int rc;
                // Any result other than SQLITE_ROW ends the loop; SQLITE_DONE is the normal end
                // and anything else is raised below.
                while ((rc = sqlite3_step(stmt)) == SQLITE_ROW)
                {
                    Object[] values = new Object[columns];
                    for (int i = 0; i < columns; i++)
                    {
                        switch (sqlite3_column_type(stmt, i))
                        {
                            case SQLITE_INTEGER: values[i] = sqlite3_column_int64(stmt, i); break;
                            case SQLITE_FLOAT: values[i] = (Single)sqlite3_column_double(stmt, i); break;
                            case SQLITE_NULL: values[i] = ""; break;
                            // Covers TEXT and BLOB. C# evaluates arguments left to right, so
                            // sqlite3_column_text runs before sqlite3_column_bytes and the count
                            // is the length of that UTF-8 text, without its terminator.
                            default: values[i] = Text(sqlite3_column_text(stmt, i), sqlite3_column_bytes(stmt, i)); break;
                        }
                    }
                    table.Rows.Add(values);
                }
                if (rc != SQLITE_DONE)
                {
                    // Error() is evaluated before the finally block finalizes the statement, so
                    // the message still describes the failed step.
                    throw new Exception(Error());
                }
            }
            finally
            {
                sqlite3_finalize(stmt);
            }
            return table;
        }

        public void ExecuteNonQuery(String query)
        {
            // Any rows the statement returns are read and discarded.
            ExecuteQuery(query);
        }

        public void disableCache()
        {
            ExecuteNonQuery("PRAGMA cache_size = 0;");
        }

        public void releaseMemory()
        {
            // Asks sqlite3 to free memory this connection holds but is not using; the connection
            // stays open.
            sqlite3_db_release_memory(db);
        }

        public void CloseDatabase()
        {
            if (db != IntPtr.Zero)
            {
                sqlite3_close(db);
                db = IntPtr.Zero;
            }
        }

        private String Error()
        {
            return Text(sqlite3_errmsg(db), -1);
        }

        private static byte[] Utf8(String text)
        {
            // The appended zero makes the byte array a C string for sqlite3_open and
            // sqlite3_prepare_v2.
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        // Reads UTF-8 text of the given length, or up to its terminating zero when length is -1.
        private static String Text(IntPtr p, int length)
        {
            if (p == IntPtr.Zero) return "";
            if (length < 0)
            {
                // Counts bytes up to the zero terminator, e.g. a name "kw" followed by 0 gives
                // length 2.
                length = 0;
                while (Marshal.ReadByte(p, length) != 0) length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(p, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
