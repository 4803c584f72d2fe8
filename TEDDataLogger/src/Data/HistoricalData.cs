/*
 * Loads usage history for a date range from one of three aggregate tables and keeps it as parallel
 * string arrays and formatted totals. The constructor orders the two dates, extends the end by one
 * day, picks the table from the range length, then fills the arrays and totals for that window and
 * the totals for the same window seven days earlier. resultType must be set before either load,
 * since both queries use it as the table name. The parameterless constructor leaves every array
 * empty and every total "0".
 */
using System;
using System.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
    /// <summary>
    /// Sets the element name XmlSerializer uses for the root when this object is written as XML.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("HistoricalData", Namespace = "", IsNullable = false)]
    public class HistoricalData:XMLObject
    {
        /// <summary>
        /// Table names; DetermineResultType returns one of these and both queries select from it
        /// directly.
        /// </summary>
        public const string RESULT_TYPE_HOURS = "RDU_HOUR_DATA";
        public const string RESULT_TYPE_DAYS = "RDU_DAY_DATA";
        public const string RESULT_TYPE_MONTHS = "RDU_MONTH_DATA";
        
        private DateTime startDate = new DateTime();
        private DateTime endDate = new DateTime();
        public String resultType;

        /// <summary>
        /// Parallel arrays: index i in dates, kw, dlr and vrms all describe the same row. They stay
        /// empty when no row falls in the range.
        /// </summary>
        public String[] dates = new String[0];
        public String[] kw = new String[0];
        public String[] dlr = new String[0];
        public String[] vrms = new String[0];

        public String totalKWhUsed = "0";
        public String totalDlrSpent = "0";

        public String totalKWhUsedLastWeek = "0";
        public String totalDlrSpentLastWeek = "0";

        public HistoricalData()
            : base()
        { 
        }
        //build object based on database
        public HistoricalData(DateTime startDate, DateTime endDate)
            : base()
        {           
            //always want to add one day
            
            if (endDate.Ticks > startDate.Ticks)
            {
                this.endDate = endDate;
                this.startDate = startDate;
            }
            else
            {
                // Reversed or equal input lands here; the swap keeps startDate the earlier value
                // either way.
                this.endDate = startDate;
                this.startDate = endDate;
            }

            // The end bound is exclusive in the queries, so adding a day takes in all of the end
            // date: a start and end on the same day give a 24-hour window.
            this.endDate = this.endDate.AddDays(1);
 
            Logger.Debug("-----------DETERMINE RESULT TYPE-------------");
            // Must run before the loads, which use resultType as the table name.
            resultType = DetermineResultType();
            Logger.Debug("-----------RESULT TYPE:resultType-------------");
            Logger.Debug("-----------LOADING THIS WEEK VALUES-------------");
            LoadDateValues();
            Logger.Debug("-----------LOADING LAST WEEK VALUES-------------");
            LoadLastWeekValues();
            Logger.Debug("-----------DONE-------------");
        }
        private void LoadDateValues()
        {
            DatabaseManager manager = DatabaseManager.GetInstance();
          
            string startTick = DatabaseManager.DateTimeToTickString(this.startDate);
            string endTick = DatabaseManager.DateTimeToTickString(this.endDate);
         
            // Start is inclusive and end exclusive, so a row at exactly endTick belongs to the
            // next window.
            string query = "SELECT TICK, KW, DLR, VRMS FROM " + resultType + " Where TICK >='" + startTick + "' AND TICK <'" + endTick + "';";
            Logger.Debug("Using Query " + query);
            DataTable table = manager.ExecuteQuery(query);
            Logger.Debug("RESULT ROWCOUNT: " + table.Rows.Count);
            DataRow[] rows = table.Select();
            // With no rows the arrays stay empty and the totals keep "0".
            if (rows.Length == 0) return;

            this.dates = new String[rows.Length];
            this.kw = new String[rows.Length];
            this.dlr = new String[rows.Length];
            this.vrms = new String[rows.Length];

            int count = 0;

            float kwhTotal = 0;
            float dlrTotal = 0;
            // Starts at 1 January of year 1, so the first row gets the date in its label unless it
            // falls on 1 January.
            DateTime lastDate = new DateTime();

            // Each stored kw and dlr is multiplied by the hours the row covers: 1 for hour rows,
            // 24 for day rows, and for month rows 24 times the days in that row's month, set per
            // row below. A month row with kw 1.5 in a 30-day month gives 1.5 × 720 = 1080.
            float divisor = 1;
            //value is in hours, switch to kw?
            if (resultType == RESULT_TYPE_DAYS) divisor = 24;

            foreach (DataRow row in rows) {
                if (resultType == RESULT_TYPE_MONTHS)
                {
                    DateTime thisDate = DatabaseManager.TickStringToDateTime((String)row["tick"]);
                    float days = DateTime.DaysInMonth(thisDate.Year, thisDate.Month);
                    divisor = 24 * days;
                }
                
                String tick = (String)row["tick"];
                DateTime date = DatabaseManager.TickStringToDateTime(tick);
                
                // Hour rows show just the hour, such as "3 PM", and add month and day on the first
                // row of each new day; day and month rows replace the label entirely.
                String formatDate = String.Format("{0:h tt}", date);
                if (date.Day != lastDate.Day || date.Month != lastDate.Month)
                {
                    lastDate = date;
                    formatDate = String.Format("{0:h tt MM/dd}", date);
                }
                if (resultType == RESULT_TYPE_MONTHS)
                {
                    formatDate = String.Format("{0:MM/yyyy}", date);
                }
                else if (resultType == RESULT_TYPE_DAYS)
                {
                    formatDate = String.Format("{0:MM/dd}", date);
                }

                this.dates[count] = formatDate;

                // Totals are summed from the unrounded products, so they can differ from the sum
                // of the two-decimal strings.
                kwhTotal += (float)row["kw"] * divisor;
                dlrTotal += (float)row["dlr"] * divisor;

                this.kw[count] = String.Format("{0:0.00}", (float)row["kw"] * divisor);
                this.dlr[count] = String.Format("{0:0.00}", (float)row["dlr"] * divisor);
                // Voltage is not multiplied by the divisor.
                this.vrms[count] = String.Format("{0:0.00}", (float)row["vrms"]);
                count++;
                
            }
            this.totalKWhUsed = String.Format("{0:0.00}", kwhTotal);
            this.totalDlrSpent = String.Format("{0:0.00}", dlrTotal);
        }

        private void LoadLastWeekValues()
        {
            DatabaseManager manager = DatabaseManager.GetInstance();
            // Shifts both bounds back seven days, keeping the same length and the table chosen for
            // the current range.
            DateTime startDate = this.startDate.AddDays(-7);
            DateTime endDate = this.endDate.AddDays(-7);
            string startTick = DatabaseManager.DateTimeToTickString(startDate);
            string endTick = DatabaseManager.DateTimeToTickString(endDate);


            string query = "SELECT TICK, KW, DLR, VRMS FROM " + resultType + " Where TICK >='" + startTick + "' AND TICK <'" + endTick + "';";
            Logger.Debug("Using Query " + query);
            DataTable table = manager.ExecuteQuery(query);
            Logger.Debug("Last week RESULT ROWCOUNT: " + table.Rows.Count);
            DataRow[] rows = table.Select();

            float kwhTotal = 0;
            float dlrTotal = 0;
            int count = 0;

            float divisor = 1;
            //value is in hours, switch to kw?
            if (resultType == RESULT_TYPE_DAYS) divisor = 24;

            // Only totals are computed here; with no rows they come out as "0.00".
            foreach (DataRow row in rows)
            {
                if (resultType == RESULT_TYPE_MONTHS)
                {
                    DateTime thisDate = DatabaseManager.TickStringToDateTime((String)row["tick"]);
                    float days = DateTime.DaysInMonth(thisDate.Year, thisDate.Month);
                    divisor = 24 * days;
                }

                kwhTotal += (float)row["kw"] * divisor;
                dlrTotal += (float)row["dlr"] * divisor;
                count++;
            }
            this.totalKWhUsedLastWeek = String.Format("{0:0.00}", kwhTotal);
            this.totalDlrSpentLastWeek = String.Format("{0:0.00}", dlrTotal);

        }

        /// <summary>
        /// Figures out what values to use in the key. (Hours, days, months, etc)
        /// </summary>
        /// <returns>Database to use</returns>
        private String DetermineResultType()
        {
            // Ranges over 60 days use month rows, over 3 days day rows, else hour rows. Since the
            // end already has a day added, the 1st to the 10th of a month spans 10 days and gives
            // day rows, while a single day spans 1 and gives hour rows.
            TimeSpan diff = endDate.Subtract(startDate);
            Logger.Debug("ts:" + diff.Days);
            //if date is over 2 months, use averages
            if (diff.TotalDays > 60) return HistoricalData.RESULT_TYPE_MONTHS;
            //use days
            if (diff.TotalDays > 3) return HistoricalData.RESULT_TYPE_DAYS;
            //else hours
            //note, this finds max 24 hours. if you go more than that it won't work
            return HistoricalData.RESULT_TYPE_HOURS;
        }
    }
}
