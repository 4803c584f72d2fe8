/*
 * Builds plot points for a line graph from per-second or per-minute rows, optionally combining the
 * main table with the tables suffixed _1 and _2. The constructor orders the dates and stores the
 * flags, then PopulateValues queries each selected table over the window. The first selected
 * source, in the order main, _1, _2, sets the number of points and supplies each point's time; the
 * others are used only when their row count matches. Unlike HistoricalData no day is added, so the
 * end date is an exclusive bound as given.
 */
using System;
using System.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
    [System.Xml.Serialization.XmlRootAttribute("LineItemGraphData", Namespace = "", IsNullable = false)]
    public class LineGraphData:XMLObject
    {
        /// <summary>
        /// Any resultType other than RESULT_TYPE_MINUTES reads the per-second table.
        /// </summary>
        public const int RESULT_TYPE_SECONDS = 0;
        public const int RESULT_TYPE_MINUTES = 1;

        private DateTime startDate = new DateTime();
        private DateTime endDate = new DateTime();
        private bool useKW = false;
        private bool useMTU1 = false;
        private bool useMTU2 = false;

        public int resultType = 0;

        public PlotPoint[] points = new PlotPoint[0];

        public LineGraphData()
            : base()
        {
            
        }
        

        public LineGraphData(DateTime startDate, DateTime endDate, int resultType, bool useKW, bool useMTU1, bool useMTU2)
            : base()
        {
            if (endDate.Ticks > startDate.Ticks)
            {
                this.endDate = endDate;
                this.startDate = startDate;
            }
            else
            {
                this.endDate = startDate;
                this.startDate = endDate;
            }
            this.resultType = resultType;
            this.useKW = useKW;
            this.useMTU1 = useMTU1;
            this.useMTU2 = useMTU2;
            PopulateValues();
        }

        private void PopulateValues()
        {
            DatabaseManager manager = DatabaseManager.GetInstance();

            string startTick = DatabaseManager.DateTimeToTickString(startDate);
            string endTick = DatabaseManager.DateTimeToTickString(endDate);
            string tableName = "RDU_SECOND_DATA";
            if(resultType == RESULT_TYPE_MINUTES){
                tableName = "RDU_MINUTE_DATA";
            }
            string sQuery = "SELECT TICK, KW, VRMS FROM " + tableName + " Where TICK >='" + startTick + "' AND TICK <'" + endTick + "';";
            // The _1 and _2 tables are read with the same columns and the same tick window as the
            // base table.
            string sM1Query = "SELECT TICK, KW, VRMS FROM " + tableName + "_1 Where TICK >='" + startTick + "' AND TICK <'" + endTick + "';";
            string sM2Query = "SELECT TICK, KW, VRMS FROM " + tableName + "_2 Where TICK >='" + startTick + "' AND TICK <'" + endTick + "';";

            DataTable kwTable, mtu1Table, mtu2Table;
            // Unselected sources keep these empty arrays, so the later length checks need no null
            // tests.
            DataRow[] kwRows = new DataRow[0], mtu1Rows = new DataRow[0], mtu2Rows = new DataRow[0];

            if (useKW)
            {
                kwTable = manager.ExecuteQuery(sQuery);
                kwRows = kwTable.Select();
            }
            if (useMTU1)
            {
                mtu1Table = manager.ExecuteQuery(sM1Query);
                mtu1Rows = mtu1Table.Select();
            }
            if (useMTU2)
            {
                mtu2Table = manager.ExecuteQuery(sM2Query);
                mtu2Rows = mtu2Table.Select();
            }

            //what database to use?
            if (useKW)
                points = new PlotPoint[kwRows.Length];
            else if (useMTU1)
                points = new PlotPoint[mtu1Rows.Length];
            else
                points = new PlotPoint[mtu2Rows.Length];

            // If no flag is set, the count comes from the empty mtu2Rows and the method returns
            // with no points.
            if (points.Length == 0) return;

            // Rows are paired by position, not by tick, so an equal row count is the only check
            // that an extra source lines up.
            bool bMTU1Usable = useMTU1 && points.Length == mtu1Rows.Length;
            bool bMTU2Usable = useMTU2 && points.Length == mtu2Rows.Length;

            if (!bMTU1Usable) Logger.Debug("Not using data from MTU1");
            if (!bMTU2Usable) Logger.Debug("Not using data from MTU2");

            for (int i = 0; i < points.Length; i++)
            {
                string tickValue = "";
                if (useKW) tickValue = (string)kwRows[i]["tick"];
                else if (useMTU1) tickValue = (string)mtu1Rows[i]["tick"];
                else tickValue = (string)mtu2Rows[i]["tick"];

                DateTime date = DatabaseManager.TickStringToDateTime(tickValue);
                // Drops the millisecond part so the time is a whole second before it is formatted.
                date = date.AddMilliseconds(-1 * date.Millisecond);

                string formatDate = String.Format("{0:MM/dd/yyyy HH:mm:ss}", date);

                points[i] = new PlotPoint();
                points[i].Date = formatDate;

                // A source left out keeps 0 here, so SolarKW below reduces to the other source's
                // value, or 0.00 with neither.
                float mtu1Kw = 0;
                float mtu2Kw = 0;

                if (useKW)
                {
                    points[i].KW = string.Format("{0:0.00}", (float)kwRows[i]["kw"]);
                    points[i].VOLT = string.Format("{0:0.00}", (float)kwRows[i]["vrms"]);
                }
                if (bMTU1Usable && useMTU1)
                {
                    mtu1Kw = (float)mtu1Rows[i]["kw"];
                    points[i].M1KW = string.Format("{0:0.00}", (float)mtu1Rows[i]["kw"]);
                    points[i].M1VOLT = string.Format("{0:0.00}", (float)mtu1Rows[i]["vrms"]);
                }
                if (bMTU2Usable && useMTU2)
                {
                    mtu2Kw = (float)mtu2Rows[i]["kw"];
                    points[i].M2KW = string.Format("{0:0.00}", (float)mtu2Rows[i]["kw"]);
                    points[i].M2VOLT = string.Format("{0:0.00}", (float)mtu2Rows[i]["vrms"]);
                }
                // SolarKW is _1 kw minus _2 kw: 3.20 and 1.00 give "2.20".
                points[i].SolarKW = string.Format("{0:0.00}", (mtu1Kw - mtu2Kw));
            }
        }
    }
}
