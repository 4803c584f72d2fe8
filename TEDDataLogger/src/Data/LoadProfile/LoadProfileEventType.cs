/*
 * Represents a named load-profile event type with three rising and three falling kW thresholds
 * plus a variation value, and carries XML attributes so XMLObject-based serialization can write
 * it. The two static loaders build instances from LP_EVENT_TYPES rows through the DatabaseManager
 * singleton. One returns every row and the other returns a single row matched by name.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data.LoadProfile
{
    [XmlRoot("LoadProfileEventType", Namespace = "", IsNullable = false)]


    public class LoadProfileEventType : XMLObject
    {

        [XmlElement(ElementName = "Name")]
        public String name;
        [XmlElement(ElementName = "KW1up")]
        public float kw1up;
        [XmlElement(ElementName = "KW2up")]
        public float kw2up;
        [XmlElement(ElementName = "KW3up")]
        public float kw3up;
        [XmlElement(ElementName = "KW1down")]
        public float kw1down;
        [XmlElement(ElementName = "KW2down")]
        public float kw2down;
        [XmlElement(ElementName = "KW3down")]
        public float kw3down;
        [XmlElement(ElementName = "Variation")]
        public float variation;

        /// <summary>
        /// Neither constructor sets Status, so loaded instances keep it null unless a caller
        /// assigns it.
        /// </summary>
        [XmlElement(ElementName = "Status")]
        public String status;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when
        /// deserializing.
        /// </summary>
        public LoadProfileEventType()
        {

        }
        public LoadProfileEventType(String name, float kw1up, float kw2up, float kw3up, float kw1down, float kw2down, float kw3down, float variation)
        {

            this.name = name;
            this.kw1down = kw1down;
            this.kw1up = kw1up;
            this.kw2down = kw2down;
            this.kw2up = kw2up;
            this.kw3down = kw3down;
            this.kw3up = kw3up;
            this.variation = variation;
        }

        /// <summary>
        /// Returns an empty array, never null, when the table has no rows. Otherwise it returns one
        /// instance per row, in the order Select returns them.
        /// </summary>
        public static LoadProfileEventType[] LoadEventTypes()
        {

            String query = "SELECT NAME, up1kw, up2kw, up3kw, down1kw, down2kw, down3kw, variation FROM LP_EVENT_TYPES";
            Logger.Debug("Using Query:" + query);
            DatabaseManager dm = DatabaseManager.GetInstance();

            DataTable data = dm.ExecuteQuery(query);
            DataRow[] results = data.Select();

            if (results.Length == 0)
            {

                return new LoadProfileEventType[0];
            }
            else
            {
                // The array is sized from Rows.Count, which equals results.Length here because
                // Select() with no filter returns every row.
                LoadProfileEventType[] returnVal = new LoadProfileEventType[data.Rows.Count];

                int i = 0;
                foreach (DataRow c in results)
                {
                    // Reading "name" works although the query selects NAME, because DataTable
                    // column lookup falls back to a case-insensitive match. The (float) casts are
                    // unboxing casts, so each numeric column must come back as a single-precision
                    // value. A DBNull or a double throws InvalidCastException, which is not caught
                    // here.
                    string name = (string)c["name"];
                    float kw1up = (float)c["up1kw"];
                    float kw2up = (float)c["up2kw"];
                    float kw3up = (float)c["up3kw"];
                    float kw1down = (float)c["down1kw"];
                    float kw2down = (float)c["down2kw"];
                    float kw3down = (float)c["down3kw"];
                    float variation = (float)c["variation"];


                    returnVal[i] = new LoadProfileEventType(name, kw1up, kw2up, kw3up, kw1down, kw2down, kw3down, variation);
                    i++;
                }
                Logger.Debug("RESULT ARRAY COUNT: " + returnVal.Length);
                return returnVal;
            }
        }




        /// <summary>
        /// Returns null when no row matches, whereas LoadEventTypes returns an empty array in that
        /// case.
        /// </summary>
        public static LoadProfileEventType LoadEventType(String eventType)
        {

            // Single quotes are doubled so the name stays inside the SQL string literal, and a
            // null name becomes an empty one. For example, Peak's becomes where name='Peak''s'.
            String query = "SELECT NAME, up1kw, up2kw, up3kw, down1kw, down2kw, down3kw, variation FROM LP_EVENT_TYPES where name='" + (eventType ?? "").Replace("'", "''") + "'";
            Logger.Debug("Using Query:" + query);
            DatabaseManager dm = DatabaseManager.GetInstance();

            DataTable data = dm.ExecuteQuery(query);
            DataRow[] results = data.Select();

            if (results.Length == 0)
            {

                return null;
            }
            else
            {
                // Every matching row is converted, although only the first is returned.
                LoadProfileEventType[] returnVal = new LoadProfileEventType[data.Rows.Count];

                int i = 0;
                foreach (DataRow c in results)
                {
                    string name = (string)c["name"];
                    float kw1up = (float)c["up1kw"];
                    float kw2up = (float)c["up2kw"];
                    float kw3up = (float)c["up3kw"];
                    float kw1down = (float)c["down1kw"];
                    float kw2down = (float)c["down2kw"];
                    float kw3down = (float)c["down3kw"];
                    float variation = (float)c["variation"];


                    returnVal[i] = new LoadProfileEventType(name, kw1up, kw2up, kw3up, kw1down, kw2down, kw3down, variation);
                    i++;
                }

                return returnVal[0];//should only ever have one result if queried by name. otherwise we will have a problem
            }
        }


    }
}
