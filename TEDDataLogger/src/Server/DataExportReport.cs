using System;
using System.Net.Sockets;
using System.Collections;
using TEDDataLogger.Data;
using TEDDataLogger.Util;
using System.IO;
using System.Reflection;
using System.Data;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TEDDataLogger.Server
{
    /// <summary>
    /// Streams one table as CSV for a date window. The query runs on a copy of TED.db named after
    /// the current tick, not on the live file.
    /// </summary>
    public class DataExportReport : DataServerRequest
    {
        public DataExportReport()
        {
        }
        public static bool isHandler(string sRequest)
        {
            // This is a case-insensitive substring match on the whole request line, so the
            // dispatcher's order decides which handler claims a request.
            return sRequest.ToUpper().Contains("DATAEXPORTREQUEST");
        }

        static string appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        static string DB_PATH = Path.Combine(appPath, "TED.db");
        private static object queryLock = new object();
        

        public static bool handleRequest(string sRequest, ref Socket mySocket)
        {

            Hashtable nvc = ParseGetParameters(sRequest);

            String theTimeStamp = DatabaseManager.DateTimeToTickString(DateTime.Now);
            // Each export gets its own copy file, named from the tick string taken at the start of
            // the request.
            String destinationDatabase = Path.Combine(appPath, theTimeStamp + ".TED.db");




            string tableName = GetRequestParameter(nvc, "TABLE_NAME");
            // Only letters, digits and underscores are kept, because the table name is pasted into
            // the SQL text. A missing name becomes the empty string.
            tableName = Regex.Replace(tableName ?? "", "[^A-Za-z0-9_]", "");
            string startStr = GetRequestParameter(nvc, "START_DATE");
            string endStr = GetRequestParameter(nvc, "END_DATE");
            // The "T" between date and time becomes a space and ":00" seconds are added, so
            // "yyyy-MM-ddTHH:mm" becomes "yyyy-MM-dd HH:mm:00".
            if (startStr != "") startStr = startStr.Replace("T", " ") + ":00";
            if (endStr != "") endStr = endStr.Replace("T", " ") + ":00";

            // "(1==1)" is always true, so every later condition can begin with " AND".
            string sql = " WHERE (1==1)";
            DateTimeFormatInfo format = new CultureInfo("en-US", false).DateTimeFormat;

            if (startStr != "")
            {
                // tick is compared with quoted strings. The window is only correct if tick strings
                // sort in the same order as the times they encode.
                string start = DatabaseManager.DateTimeToTickString(DateTime.Parse(startStr));
                sql += " AND tick >='" + start + "'";
            }

            // With no end date, the window runs from the start to one day after it. The upper
            // bound is exclusive.
            if (endStr == "")
            {
                //only one day in the query, build time window
                DateTime vdate = DateTime.Parse(startStr, format, DateTimeStyles.AssumeLocal);
                vdate = vdate.AddDays(1);
                string end = DatabaseManager.DateTimeToTickString(vdate);
                sql += " AND tick <'" + end + "'";
            }
            else
            {
                // A given end date is used as it is and excluded, so the window stops just before
                // it.
                DateTime vdate = DateTime.Parse(endStr, format, DateTimeStyles.AssumeLocal);
                //comment:you don't want to add a day if you are giving start and end date in UI
                string end = DatabaseManager.DateTimeToTickString(vdate);
                sql += " AND tick <'" + end + "'";
            }

            sql = "SELECT * FROM " + tableName + sql;
            Logger.Info(sql);

            //under lock -- only execute one download report at a time

            System.Data.DataTable table = ExecuteSQLiteQuery(destinationDatabase, sql, true);
            
            // The CSV is streamed row by row and its size is not known in advance, so -1 is passed
            // in place of a length.
            SendHeader("HTTP/1.1", "text/csv", -1, " 200 OK", ref mySocket);

            #region Output CSV Header
            //Output Header to the csv file
            string headerOut = "";
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn dCol = table.Columns[i];
                String cName = dCol.ColumnName.ToUpper();
                // Header names are upper-cased and "TICK" becomes "TIMESTAMP", to match the
                // converted values written below.
                if (cName.IndexOf("TICK") >= 0) cName = cName.Replace("TICK", "TIMESTAMP");
                if (i > 0) headerOut = headerOut + ",";
                headerOut = headerOut + "\"" + cName + "\"";
            }
            EncSendToBrowser(headerOut + "\n", ref mySocket);
            #endregion

            #region Output CSV Data
            DataRow[] rows = table.Select();
            foreach (DataRow aRow in rows)
            {
                string line = "";
                //for each column, look in the data row for it. 
                //it's probably there, but we still have to iterate because we can't guarantee the ordering of columns in the row hashtable
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    DataColumn dCol = table.Columns[i];
                    String cName = dCol.ColumnName.ToUpper();
                    // The runtime type name of the cell picks the conversion. A string is used as
                    // it is, a Single is formatted, and anything else is cast to Int64.
                    String sVal = aRow[cName].GetType().ToString();

                    #region Convert Column Values to the appropriate type
                    string value = "";
                    bool isTick = false;
                    if (cName.IndexOf("TICK") >= 0) isTick = true;

                    if (sVal.Equals("System.String"))
                    {
                        if (isTick)
                        {
                            //already in t_ticks, parse to Tick class so we can do dateTime conversions
                            string t_ticks = (String)aRow[cName];
                            DateTime time = DatabaseManager.TickStringToDateTime(t_ticks);
                            // Tick strings are written as DateTime text in the current culture.
                            value = time.ToString();
                        }
                        else
                            value = (String)aRow[cName];

                    }
                    else if (sVal.Equals("System.Single"))
                        value = ((Single)aRow[cName]).ToString();
                    else
                        value = ((Int64)aRow[cName]).ToString();
                    #endregion

                    if (i > 0) line = line + ",";
                    line = line + "\"" + value + "\"";
                }   //end iterating columns
                EncSendToBrowser(line + "\n", ref mySocket);
            }       //end iterating rows
            #endregion

            //** delete temp database

            File.Delete(destinationDatabase);

            Logger.Info("End Export");
            return true;
        }

        private static void EncSendToBrowser(string sBuffer, ref Socket mySocket)
        {
            // ASCII encoding replaces any non-ASCII character with '?'.
            Byte[] bSendData = System.Text.Encoding.ASCII.GetBytes(sBuffer);
            SendToBrowser(bSendData, ref mySocket);
        }

        /*
         * SPECIAL LOCK --- I don't have the source code for Mono's copy so I'm writing this.
         * 
         */
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static DataTable ExecuteSQLiteQuery(string exportDatabasePath, string query, bool hasResults)
        {
            // Deletes any stale copy, copies the live database to exportDatabasePath, then runs
            // the query on that copy. Synchronized already serializes callers, and queryLock also
            // guards the query itself.
            SQLiteBase db = null;

            //delete db if it exists
            File.Delete(exportDatabasePath);

            //make a copy
            File.Copy(DB_PATH, exportDatabasePath);

            //execute query
            DataTable returnValue = null;

            //lock
            lock (queryLock)
            {

            

                try
                {
                    // The database is opened, queried and closed inside the lock, so only one
                    // export query touches SQLite at a time.
                    db = new SQLiteBase(exportDatabasePath);
                    if (hasResults) 
                        returnValue = db.ExecuteQuery(query);
                    else
                        db.ExecuteNonQuery(query);
                    db.CloseDatabase();
                }
                catch (Exception e)
                {
                    Logger.Error("SQL Exception: " + e.Message, e);
                    // The copy is closed and deleted here, as the caller deletes it only after a
                    // query that worked.
                    if (db != null) db.CloseDatabase();
                    File.Delete(exportDatabasePath);
                    throw new Exception("Critical Runtime Exception: " + e.Message);
                }

                // On success the caller owns the copy and must delete it.
                return returnValue;
            }
        }
    }   //end data export report
}
