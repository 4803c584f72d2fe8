/*
 * Saves and removes load-profile event type definitions in LP_EVENT_TYPES, and passes reads
 * through to LoadProfileEventType. Saving a type first deletes any row with the same name, so a
 * save replaces the old definition. The public AddEventType deletes and then calls the private
 * overload, which deletes again before inserting. Failed deletes are logged and swallowed, and
 * failed inserts are logged and rethrown.
 */
using System;
using System.Globalization;
using TEDDataLogger.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data.LoadProfile
{
    class LoadProfileTypeManager
    {
        public static void AddEventType(LoadProfileEventType type)
        {
            // The private overload deletes again; by then the row is already gone, so the second
            // delete matches nothing.
            DeleteEventType(type.name);
            AddEventType(type.name, type.kw1up, type.kw2up, type.kw3up, type.kw1down, type.kw2down, type.kw3down, type.variation);
        }
        public static void DeleteEventType(LoadProfileEventType type)
        {
            DeleteEventType(type.name);
        }

        public static LoadProfileEventType GetEventType(String name)
        {
            return LoadProfileEventType.LoadEventType(name);
        }

        public static LoadProfileEventType[] GetEventTypes()
        {
            return LoadProfileEventType.LoadEventTypes();
        }

        /// <summary>
        /// Doubles single quotes so the name stays inside its quoted SQL literal; null passes
        /// through.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The delete runs before the insert, so if the insert throws, the old definition for this
        /// name has already been removed.
        /// </summary>
        private static void AddEventType(string name, float kw1up, float kw2up, float kw3up, float kw1down, float kw2down, float kw3down, float variation)
        {
            DeleteEventType(name);
            try
            {
                // Numbers are joined in the invariant form, so a culture with a decimal comma cannot
                // split 1.5 into two SQL values.
                String sql = "INSERT INTO LP_EVENT_TYPES (NAME, up1kw, up2kw, up3kw, down1kw, down2kw, down3kw, variation) values ('"
                    + EscapeSql(name) + "'," + String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}", kw1up, kw2up, kw3up, kw1down,
                    kw2down, kw3down, variation) + ");";
                Logger.Debug(sql);
                DatabaseManager dbm = DatabaseManager.GetInstance();
                dbm.ExecuteNonQuery(sql);
            }
            catch (System.Exception e)
            {
                // A failure is logged and thrown on, so callers know the type was not saved.
                Logger.Error("Exception adding LoadProfileEventType", e);
                throw;
            }
        }

        /// <summary>
        /// An exception here is only logged, so callers, including AddEventType, go on as if the
        /// delete succeeded.
        /// </summary>
        public static void DeleteEventType(string name)
        {
            try
            {
                String sql = "DELETE FROM LP_EVENT_TYPES WHERE NAME='" + EscapeSql(name) + "';";
                Logger.Debug(sql);
                DatabaseManager dbm = DatabaseManager.GetInstance();
                dbm.ExecuteNonQuery(sql);
            }
            catch (System.Exception e)
            {
                Logger.Error("Exception deleting LoadProfileEventType", e);
            }
        }
    }
}
