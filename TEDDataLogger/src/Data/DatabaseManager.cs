using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using TEDDataLogger.Util;
using TEDDataLogger.Data;

namespace TEDDataLogger.Data {
    public class DatabaseManager {

        /**
		 * This class will connect on startup to the SQLiteDB.
		 * Provides Methods pertaining to inserting, deleting and performing avgs 
		 * on all tables.
		 * 
		 * 
		 */

        // declare standard data logger location
        static String appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private static String DB_PATH = Path.Combine(appPath, "TED.db");
        private static SQLiteBase db;

        public static String MINUTE_AVERAGE_TYPE = "MINUTE_AVERAGE_TYPE";
        public static String HOUR_AVERAGE_TYPE = "HOUR_AVERAGE_TYPE";
        public static String DAY_AVERAGE_TYPE = "DAY_AVERAGE_TYPE";
        public static String MONTH_AVERAGE_TYPE = "MONTH_AVERAGE_TYPE";

        static Object queryLock = new Object();

        /**
		 * Opens the SQLiteDB file and creates the base tables.
		 * 
		 */
        private DatabaseManager() {
            Console.WriteLine(!System.IO.File.Exists(DB_PATH));
            db = new SQLiteBase(DB_PATH);
            CreateDatabase();
            // Caching is turned off only after the tables exist.
            db.disableCache();
        }
        public void ReleaseMemory() {
            db.releaseMemory();
        }

        /// <summary>
        /// The single instance is built when the class is first used, and building it opens the
        /// database file and creates the tables.
        /// </summary>
        static DatabaseManager dbMgr = new DatabaseManager();
        public static DatabaseManager GetInstance() {
            return dbMgr;
        }

        /// <summary>
        /// The finalizer closes the shared connection held in the static field.
        /// </summary>
        ~DatabaseManager() {
            db.CloseDatabase();
        }

        /**
		 * If not already created. Create the base tables.
		 * 
		 */

        private static void CreateDatabase() {
            // for easy search
            //        _____________________________
            //        |            |              | src  |  
            //        |            |              | table               = name of source table minus 'RDU_' prefix
            //        | minute     | second       | second-minute avg   = 1 source row (tbl=second) = 1 dest row (tbl=minute)
            //        | hour       | minute       | minute-hour avg     = 1 source row (tbl=minute) = 1 dest row (tbl=hour)
            //        | day        | hour         | hour-day avg        = 1 source row (tbl=hour)   = 1 dest row (tbl=day)
            //        | month      | day          | day-month avg       = 1 source row (tbl=day)    = 1 dest row (tbl=month)
            //        dest table


            Logger.Info("Creating new database");
            // IF NOT EXISTS makes this safe to run on every start, and existing tables and data
            // are kept.
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LP_EVENT_TYPES(NAME TEXT, up1kw REAL, up2kw REAL, up3kw REAL, down1kw REAL,down2kw REAL,down3kw REAL, variation REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LP_EVENT_LOG(kw1 REAL, kw2 REAL, kw3 REAL, kw4 REAL, kw5 REAL, count INTEGER, range REAL, diff REAL, type TEXT, tick TEXT);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LP_EVENT_HISTORY(name TEXT, kw REAL, tick TEXT, currentrate REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LP_EVENT_HISTORY_1(name TEXT, kw REAL, tick TEXT, currentrate REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LP_EVENT_HISTORY_2(name TEXT, kw REAL, tick TEXT, currentrate REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_PROPERTIES(NAME TEXT,VALUE TEXT);");

            // MTU 0
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_SECOND_DATA(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MINUTE_DATA(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_HOUR_DATA(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_DAY_DATA(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MONTH_DATA(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");

            //MTU1
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_SECOND_DATA_1(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MINUTE_DATA_1(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_HOUR_DATA_1(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_DAY_DATA_1(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MONTH_DATA_1(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");

            //MTU2
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_SECOND_DATA_2(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MINUTE_DATA_2(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_HOUR_DATA_2(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_DAY_DATA_2(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS RDU_MONTH_DATA_2(tick TEXT, kw REAL, dlr REAL, Vrms REAL);");
        }

        /**************************************DATA METHODS************************/

        /**
		 * logs TED MTU data coming from .dat files or from Active TCP connections.
		 * The milliseconds of the timestamp are dropped before logging.
		 * 
		 * @param time The DateTime object asociated with logging data.
		 * 
		 * @param kw The KW value of the reading.
		 * @param dlr The $ amt of the reading.
		 * @param vrms The VRMS amt of the reading.
		 * 
		 */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSecondData(DateTime time, double kw, double dlr, double vrms, int MTU_NO) {
            Logger.Info("Adding Data (" + MTU_NO + " ): time: " + time.ToShortDateString() + " " + time.ToLongTimeString() +
                        " kw: " + kw + " dlr: " + dlr + " vrms: " + vrms);
            // Milliseconds are cut so every stored tick falls on a whole second, e.g. 12:00:05.730
            // is stored as 12:00:05.000.
            time = time.AddMilliseconds(-1 * time.Millisecond);
            // Values are joined into the SQL text in the invariant form, so a culture with a
            // decimal comma cannot split one value into two.
            String values = String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", kw, dlr, vrms);
            try {
                // Only MTU numbers 0, 1 and 2 are written; any other number logs the message above
                // and stores nothing.
                if (MTU_NO == 0) {
                    ExecuteQuery("INSERT INTO RDU_SECOND_DATA" + "(tick, kw, dlr, vrms) values ('" + DateTimeToTickString(time) +
                                    "', " + values + ");");
                }
                if (MTU_NO == 1) {
                    ExecuteQuery("INSERT INTO RDU_SECOND_DATA_1" + "(tick, kw, dlr, vrms) values ('" + DateTimeToTickString(time) +
                                    "', " + values + ");");
                }
                if (MTU_NO == 2) {
                    ExecuteQuery("INSERT INTO RDU_SECOND_DATA_2" + "(tick, kw, dlr, vrms) values ('" + DateTimeToTickString(time) +
                                    "', " + values + ");");
                }
            } catch (Exception e) {
                Logger.Error("Exception logging data", e);
            }
        }

        public static DateTime TickStringToDateTime(String tickString) {
            long time = long.Parse(tickString);
            return new DateTime(time);
        }

        public static String DateTimeToTickString(DateTime dt) {
            long time = dt.Ticks;
            String tickString = time.ToString();
            // Tick strings are compared as text in every WHERE clause, so they must all have one
            // length for text order to match time order; one leading zero is added to any value
            // shorter than 20 digits.
            if (tickString.Length < 20) {
                tickString = "0" + tickString;
            }
            return tickString;
        }

        /**
		 * Calculates and logs the TED MTU avgivity.  There are 2 sets of avgs per time of avg.
		 * ie. MINUTE_AVERAGE_TYPE needs to look at the second table for the last second, and pulls
		 * 	all data from the last minute avg compares the dates and adds to the minute table if
		 * 	it does not exist, or updates the avgs and re adds to the table.
		 * 
		 *
		 *@param time The DateTime non_tick_precise object asociated with logging data.
		 *@param averageType must be one of (MINUTE_AVERAGE_TYPE, 
		 *			HOUR_AVERAGE_TYPE, DAY_AVERAGE_TYPE, MONTH_AVERAGE_TYPE).
		 * 
		 */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LogAverage(DateTime time, String averageType, int MTU_NO) {
            // Starts at the first of the month so an unrecognised averageType leaves low equal to
            // high, and the range query then matches no rows and the method returns without
            // writing.
            DateTime low = new DateTime(time.Year, time.Month, 1, 0, 0, 0, 0);
            DateTime high = low;
            if (averageType == MONTH_AVERAGE_TYPE) {
                low = new DateTime(time.Year, time.Month, 1, 0, 0, 0, 0);
                high = low.AddMonths(1);
            }
            if (averageType == DAY_AVERAGE_TYPE) {
                low = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, 0);
                high = low.AddDays(1);
            }
            if (averageType == HOUR_AVERAGE_TYPE) {
                low = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, 0);
                high = low.AddHours(1);
            }
            if (averageType == MINUTE_AVERAGE_TYPE) {
                low = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, 0);
                high = low.AddMinutes(1);
            }
            String tickLow = DateTimeToTickString(low);
            String tickHigh = DateTimeToTickString(high);

            Logger.Debug("-------------Logging data between " + low + " and " + high);
            // The window is half-open, from low inclusive to high exclusive, so a row stamped
            // exactly on the next boundary belongs to the next period, e.g. 12:01:00 counts toward
            // the 12:01 minute, not 12:00.
            String queryString = "Select kw, dlr, vrms from " + GetSourceTable(averageType, MTU_NO) +
                            "  where tick >= '" + tickLow + "' and tick < '" + tickHigh + "';";
            Logger.Debug(queryString);

            DataTable resultSet = ExecuteQuery(queryString);

            int count = 0;
            float kwSum = 0f;
            float dlrSum = 0f;
            float vrmsSum = 0f;
            DataRow[] rows = resultSet.Select();
            // Without rows there is nothing to divide by, and any existing average for the period
            // is left unchanged.
            if (rows.Length == 0) {
                return;
            }
            foreach (DataRow row in rows) {
                // Each value is unboxed as float, so the column values returned by the query must
                // be floats for this cast to succeed.
                kwSum += (float)row["kw"];
                dlrSum += (float)row["dlr"];
                vrmsSum += (float)row["vrms"];
                count++;
            }
            resultSet.Clear();

            // This is a plain mean of the source rows, not weighted by time, e.g. minute values
            // 2.0, 3.0 and 4.0 give an hour average of 3.0 even if other minutes are missing.
            float kwAvg = kwSum / count;
            float dlrAvg = dlrSum / count;
            float vrmsAvg = vrmsSum / count;

            Logger.Debug(averageType + " Average: " + time.ToShortDateString() + " " + time.ToLongTimeString() +
                    " kwAvg: " + kwAvg + " dlrAvg: " + dlrAvg + " vrmsAvg: " + vrmsAvg);

            try {
                // The destination row for this period is keyed by tickLow, so removing it first
                // lets a repeated call replace the running average instead of adding a second row
                // for the same period.
                ExecuteQuery("DELETE FROM " + GetDestTable(averageType, MTU_NO) + " WHERE tick = '" + tickLow + "';");
                ExecuteQuery("INSERT INTO " + GetDestTable(averageType, MTU_NO) +
                        " (tick, kw, dlr, vrms) values ('" + tickLow +
                        "', " + String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", kwAvg, dlrAvg, vrmsAvg) + ");");
            } catch (Exception e) {
                Logger.Error("Exception caught", e);
            }
        }

        /**
		 * Truncates the database of all data beyond a certain age.  Should be run just a few times a day.
		 * 
		 * @param seconds Number of Seconds to keep data in the Second Data table;
		 * @param minutes Number of Minutes to keep data in the Minute Data table;
		 * @param hours Number of Hours to keep data in the Hour Data table;
		 * @param days Number of Days to keep data in the Day Data table;
		 * 
		 */

        public void TruncateOldData(long seconds, long minutes, long hours, long days,
                                    long logDays, long historyDays) {
            Logger.Info("Compacting Database");
            // Every cutoff is measured back from the same instant, so all tables are cut at one
            // consistent moment.
            DateTime currentTime = DateTime.Now;
            DateTime secondBreak = currentTime.AddSeconds(-1 * seconds);
            Logger.Debug("SECOND BREAK: " + secondBreak);
            DateTime minuteBreak = currentTime.AddMinutes(-1 * minutes);
            DateTime hourBreak = currentTime.AddHours(-1 * hours);
            Logger.Debug("HOUR BREAK: " + hourBreak + " : " + hours);
            DateTime dayBreak = currentTime.AddDays(-1 * days);
            Logger.Debug("DAY BREAK: " + dayBreak + " : " + days);

            //LP_EVENT_TABLE can be its own beast
            DateTime lp_secondBreak = currentTime.AddDays(-1 * historyDays);

            Logger.Debug("DELETING OLD DATA");
            ExecuteNonQuery("DELETE FROM RDU_SECOND_DATA where tick < '" + DateTimeToTickString(secondBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_MINUTE_DATA where tick < '" + DateTimeToTickString(minuteBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_HOUR_DATA where tick < '" + DateTimeToTickString(hourBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_DAY_DATA where tick < '" + DateTimeToTickString(dayBreak) + "'");
            // History rows are kept for historyDays days; logDays is accepted but not used by this
            // method.
            ExecuteNonQuery("DELETE FROM LP_EVENT_HISTORY where tick < '" + DateTimeToTickString(lp_secondBreak) + "'");

            ExecuteNonQuery("DELETE FROM RDU_SECOND_DATA_1 where tick < '" + DateTimeToTickString(secondBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_MINUTE_DATA_1 where tick < '" + DateTimeToTickString(minuteBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_HOUR_DATA_1 where tick < '" + DateTimeToTickString(hourBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_DAY_DATA_1 where tick < '" + DateTimeToTickString(dayBreak) + "'");
            ExecuteNonQuery("DELETE FROM LP_EVENT_HISTORY_1 where tick < '" + DateTimeToTickString(lp_secondBreak) + "'");

            ExecuteNonQuery("DELETE FROM RDU_SECOND_DATA_2 where tick < '" + DateTimeToTickString(secondBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_MINUTE_DATA_2 where tick < '" + DateTimeToTickString(minuteBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_HOUR_DATA_2 where tick < '" + DateTimeToTickString(hourBreak) + "'");
            ExecuteNonQuery("DELETE FROM RDU_DAY_DATA_2 where tick < '" + DateTimeToTickString(dayBreak) + "'");
            ExecuteNonQuery("DELETE FROM LP_EVENT_HISTORY_2 where tick < '" + DateTimeToTickString(lp_secondBreak) + "'");

            Logger.Debug("COMPACTING DATABASE");
            ExecuteNonQuery("VACUUM");

        }




        private String GetSourceTable(String averageType, int MTU_NO) {
            String MTU_postfix = "";
            // MTU 0 uses the unsuffixed tables and MTUs 1 and 2 add "_1" or "_2"; a negative
            // number also maps to the unsuffixed tables.
            if (MTU_NO > 0) { MTU_postfix = @"_" + MTU_NO; }
            if (averageType == MINUTE_AVERAGE_TYPE) return "RDU_SECOND_DATA" + MTU_postfix;
            if (averageType == HOUR_AVERAGE_TYPE) return "RDU_MINUTE_DATA" + MTU_postfix;
            if (averageType == DAY_AVERAGE_TYPE) return "RDU_HOUR_DATA" + MTU_postfix;
            if (averageType == MONTH_AVERAGE_TYPE) return "RDU_DAY_DATA" + MTU_postfix;
            // Any unrecognised type reads from the second table.
            return "RDU_SECOND_DATA" + MTU_postfix;
        }

        private String GetDestTable(String averageType, int MTU_NO) {
            String MTU_postfix = "";
            if (MTU_NO > 0) { MTU_postfix = @"_" + MTU_NO; }
            if (averageType == MINUTE_AVERAGE_TYPE) return "RDU_MINUTE_DATA" + MTU_postfix;
            if (averageType == HOUR_AVERAGE_TYPE) return "RDU_HOUR_DATA" + MTU_postfix;
            if (averageType == DAY_AVERAGE_TYPE) return "RDU_DAY_DATA" + MTU_postfix;
            if (averageType == MONTH_AVERAGE_TYPE) return "RDU_MONTH_DATA" + MTU_postfix;
            // Any unrecognised type yields a name with no RDU_ prefix.
            return "MINUTE" + MTU_postfix;
        }

        private static String EscapeSql(String text) {
            // Single quotes are doubled so that text can sit inside a quoted SQL literal; null
            // passes through unchanged.
            return text == null ? null : text.Replace("'", "''");
        }

        /**
		 * Gets a small amount of aggregate data from the database.
		 * 
		 * @param name The name of the data to retrieve.
		 *
		 * @return The data contained in the retrieved row as a String.
		 * 
		 */
        public String GetProperty(String name) {
            // Names are upper-cased here and in PutProperty, so lookups ignore case; a missing
            // name returns an empty string, not null.
            DataTable resultSet = ExecuteQuery("Select value from RDU_PROPERTIES where NAME = '" + EscapeSql(name.ToUpper()) + "';");

            if (resultSet.Rows.Count == 0) return "";
            return (String)(resultSet.Rows[0][0]);
        }


        /**
		 * Stores a small amount of aggregate data inside the database.
		 *
		 * @param name The name of the data to be stored.
		 * @param value the data to be stored
		 * 
		 */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PutProperty(String name, String value) {
            // The delete runs before the insert so each name keeps at most one row; both run as
            // separate statements with no transaction between them.
            String deleteString = "DELETE FROM RDU_PROPERTIES WHERE NAME = '" + EscapeSql(name.ToUpper()) + "';";
            String insertString = "INSERT INTO RDU_PROPERTIES(NAME,VALUE) VALUES ('" + EscapeSql(name.ToUpper()) +
                            "', '" + EscapeSql(value) + "');";
            Logger.Debug(deleteString);
            Logger.Debug(insertString);
            ExecuteNonQuery(deleteString);
            ExecuteNonQuery(insertString);
        }

        public PeakValue GetPeakProperty(PeakValue peak) {
            // Peak names are matched exactly, with no upper-casing, unlike property names.
            DataTable resultSet = ExecuteQuery("Select * from RDU_PEAK_DATA where NAME = '" + EscapeSql(peak.name) + "';");

            // When no row is stored, the caller's object is returned unchanged.
            if (resultSet.Rows.Count == 0) {
                Logger.Warning("PeakValue object " + peak.name + " not found in database");
                return peak;
            }
            Logger.Debug(resultSet.Rows[0].ToString());
            Logger.Debug("name: " + peak.name + " ticks: " + resultSet.Rows[0]["PEAKDATE"]);
            // PEAKDATE holds the padded tick string written by PutPeakProperty, and it is parsed
            // back into a DateTime here.
            DateTime highDate = TickStringToDateTime(resultSet.Rows[0]["PEAKDATE"].ToString());
            double highValue = (float)(resultSet.Rows[0]["VALUE"]);
            peak.updateValue(highValue, highDate);
            return peak;
        }

        public void PutPeakProperty(PeakValue peak) {
            ExecuteNonQuery("DELETE FROM RDU_PEAK_DATA WHERE NAME = '" + EscapeSql(peak.name) + "';");
            int isMTD = 0;
            if (peak.isMTD) isMTD = 1;
            ExecuteNonQuery("INSERT INTO RDU_PEAK_DATA(NAME,VALUE,PEAKDATE,ISMTD) VALUES ('" +
                         EscapeSql(peak.name) + "', " + peak.value.ToString(CultureInfo.InvariantCulture) + ", '" + DatabaseManager.DateTimeToTickString(peak.date) +
                         "', " + isMTD + ");");
        }

        /**
		 * Method to allow queries to be made to the database.  
		 * 
		 * @param query The SELECT string to be executed on the database.
		 *
		 * @return The DataTable result of this query.
		 * 
		 */
        public DataTable ExecuteQuery(String query) {
            return ExecuteSQLiteQuery(query, true);
        }

        /**
		 * Method to run SQL queries against the database.
		 * 
		 * @param query The SQL Query to be run.
		 */
        public void ExecuteNonQuery(String query) {
            ExecuteSQLiteQuery(query, false);
        }

        /// <summary>
        /// The method is synchronized and also takes the static lock, so calls are serialised
        /// across all instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        DataTable ExecuteSQLiteQuery(String query, bool hasResults) {
            DataTable result = null;
            // Statements from all threads pass through this lock one at a time.
            lock (queryLock) {
                try {

                    if (hasResults) {
                        result = db.ExecuteQuery(query);
                    } else {
                        db.ExecuteNonQuery(query);
                    }
                } catch (Exception e) {
                    Logger.Error("SQL Exception: " + e.Message, e);
                    // The original exception is logged with its details, and callers receive a new
                    // exception that carries only the message.
                    throw new Exception("Critical Runtime Exception: " + e.Message);
                }
            }
            return result;
        }
    }
}
