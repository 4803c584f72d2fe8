/*
 * Integration tests that call the logging service's HTTP data server on the fixture's port and
 * check the XML, CSV or file text it answers. Data is seeded straight into the shared
 * DatabaseManager singleton, so a test writes rows and then reads them back over HTTP. The tests
 * share the "logger" collection fixture, so they run one after another against the same server and
 * database.
 */
using System;
using System.IO;
using System.Linq;
using TEDDataLogger.Data;
using Xunit;
using static TEDDataLoggerTests.Helpers;

namespace TEDDataLoggerTests
{
    /// <summary>
    /// xUnit runs the classes of one collection sequentially and hands each the same LoggerFixture
    /// instance.
    /// </summary>
    [Collection("logger")]
    public class DataServerTests
    {
        private LoggerFixture fixture;

        public DataServerTests(LoggerFixture fixture)
        {
            this.fixture = fixture;
        }

        private String Body(String path)
        {
            return Helpers.Body(fixture.Port, path);
        }

        /// <summary>
        /// One reading on 2021-05-10 10:00 (kW 2 whole, 1 and 0.5 on the MTUs) and one a week
        /// earlier (kW 1), rolled up to minutes, hours, days and the month.
        /// </summary>
        private static void History()
        {
            DatabaseManager dm = DatabaseManager.GetInstance();
            foreach (DateTime day in new DateTime[] { new DateTime(2021, 5, 3), new DateTime(2021, 5, 10) })
            {
                DateTime t = day.AddHours(10).AddSeconds(10);
                for (int mtu = 0; mtu <= 2; mtu++)
                {
                    // For May 10 this gives 2, 1 and 0.5 kW for MTUs 0, 1 and 2; for May 3 it
                    // gives 1, 0.5 and 0.25.
                    double kw = (day.Day == 10 ? 2 : 1) / (mtu == 0 ? 1.0 : 2.0 * mtu);
                    dm.AddSecondData(t, kw, kw / 10, 120, mtu);
                    // Each reading is rolled up at every level for its MTU before the next MTU's
                    // reading is written.
                    dm.LogAverage(t, DatabaseManager.MINUTE_AVERAGE_TYPE, mtu);
                    dm.LogAverage(t, DatabaseManager.HOUR_AVERAGE_TYPE, mtu);
                    dm.LogAverage(t, DatabaseManager.DAY_AVERAGE_TYPE, mtu);
                    dm.LogAverage(t, DatabaseManager.MONTH_AVERAGE_TYPE, mtu);
                }
            }
        }

        [Fact]
        public void HistoricalDataGivesHoursDaysOrMonthsWithLastWeeksTotals()
        {
            History();
            // With only a start date the answer is per hour; the 2.00 and 1.00 totals match the 10
            // AM readings of May 10 and May 3.
            String hours = Body("/HistoricalData?START_DATE=05/10/2021");
            Assert.Contains("<resultType>RDU_HOUR_DATA</resultType>", hours);
            Assert.Contains("<string>10 AM 05/10</string>", hours);
            Assert.Contains("<totalKWhUsed>2.00</totalKWhUsed>", hours);
            Assert.Contains("<totalKWhUsedLastWeek>1.00</totalKWhUsedLastWeek>", hours);
            String days = Body("/HistoricalData?START_DATE=05/01/2021&END_DATE=05/10/2021");
            Assert.Contains("<resultType>RDU_DAY_DATA</resultType>", days);
            // 72.00 equals 24 hours at 1 kW on May 3 plus 24 hours at 2 kW on May 10.
            Assert.Contains("<totalKWhUsed>72.00</totalKWhUsed>", days);
            String months = Body("/HistoricalData?START_DATE=01/01/2021&END_DATE=05/31/2021");
            Assert.Contains("<resultType>RDU_MONTH_DATA</resultType>", months);
            Assert.Contains("<string>05/2021</string>", months);
            // 1116.00 equals the 744 hours of May at 1.5 kW, the mean of the two days' readings.
            Assert.Contains("<totalKWhUsed>1116.00</totalKWhUsed>", months);
        }

        [Fact]
        public void LineGraphDataGivesSecondsOrMinutesPerMTU()
        {
            History();
            // TYPE=0 asks for seconds, and each USE_ flag adds one series.
            String seconds = Body("/LineGraphData?TYPE=0&START_DATE=05/10/2021T10X00&END_DATE=05/10/2021T10X01&USE_KW=true&USE_MTU1=true&USE_MTU2=true");
            Assert.Contains("<Date>05/10/2021 10:00:10</Date>", seconds);
            Assert.Contains("<KW>2.00</KW>", seconds);
            Assert.Contains("<M1KW>1.00</M1KW>", seconds);
            Assert.Contains("<M2KW>0.50</M2KW>", seconds);
            // The assertion expects SolarKW to equal MTU 2's 0.5 kW.
            Assert.Contains("<SolarKW>0.50</SolarKW>", seconds);
            String minutes = Body("/LineGraphData?TYPE=1&START_DATE=05/10/2021T10X00&END_DATE=05/10/2021T10X01&USE_MTU2=true");
            Assert.Contains("<Date>05/10/2021 10:00:00</Date>", minutes);
            Assert.Contains("<M2KW>0.50</M2KW>", minutes);
            // Without USE_KW the total series is answered as 0.
            Assert.Contains("<KW>0</KW>", minutes);
        }

        [Fact]
        public void DataExportRequestAnswersACsvOfTheTableAndRange()
        {
            History();
            // Exports MTU 1's minutes for May 10 only.
            String csv = Body("/DataExportRequest?TABLE_NAME=RDU_MINUTE_DATA_1&START_DATE=2021-05-10T00:00&END_DATE=2021-05-11T00:00");
            String[] lines = csv.Trim().Split('\n');
            Assert.Equal("\"TIMESTAMP\",\"KW\",\"DLR\",\"VRMS\"", lines[0]);
            // The timestamp is the minute, 10:00:00, not the reading's 10:00:10, and the expected
            // text uses the current culture's DateTime format through string concatenation; KW 1
            // is MTU 1's May 10 value.
            Assert.Equal("\"" + new DateTime(2021, 5, 10, 10, 0, 0) + "\",\"1\",\"0.1\",\"120\"", lines[1]);
            // The header plus one row: the May 3 minute falls outside the range.
            Assert.Equal(2, lines.Length);
            // With no end date, the start day is exported.
            Assert.Equal(csv, Body("/DataExportRequest?TABLE_NAME=RDU_MINUTE_DATA_1&START_DATE=2021-05-10T00:00"));
            // No *.TED.db file may be left in the test's base directory after the exports.
            Assert.Empty(Directory.GetFiles(AppContext.BaseDirectory, "*.TED.db"));
        }

        [Fact]
        public void SettingsDataIsReadAndChanged()
        {
            Assert.Contains("<Name>DATASERVERPORT</Name>", Body("/SettingsData"));
            String changed = Body("/SettingsData?unique=1&KWTdyMax=300");
            // The response names the setting in upper case; carriage returns are stripped so the
            // check ignores line endings.
            Assert.Contains("<Name>KWTDYMAX</Name>\n        <Value>300</Value>", changed.Replace("\r", ""));
            // The change also reaches the database's stored property.
            Assert.Equal("300", DatabaseManager.GetInstance().GetProperty("KWTdyMax"));
        }

        [Fact]
        public void LoadProfileEventTypesAreSavedToggledAndDeleted()
        {
            Body("/LoadProfileEventType?ACTION=SAVE_EVENT&APPLIANCE_NAME=Dryer&KW1UP=5&KW2UP=0&KW3UP=0&KW1DOWN=5&KW2DOWN=0&KW3DOWN=0&VARIATION=10");
            String saved = Body("/LoadProfileEventType");
            Assert.Contains("<Name>Dryer</Name>", saved);
            Assert.Contains("<KW1up>5</KW1up>", saved);
            Assert.Contains("<Status>ON</Status>", Body("/LoadProfileEventType?ACTION=TOGGLE_EVENT&APPLIANCE_NAME=Dryer"));
            Assert.DoesNotContain("<Name>Dryer</Name>", Body("/LoadProfileEventType?ACTION=DEL_EVENT&NAME=Dryer"));
        }

        [Fact]
        public void LoadProfileEventIsClearedOnRequest()
        {
            // A cleared event is reported with duration -1.
            Assert.Contains("<Duration>-1</Duration>", Body("/LoadProfileEvent?ACTION=CLEAR_EVENT"));
        }

        [Fact]
        public void StaticFilesAreServedWithTheirTypes()
        {
            Assert.Contains("<title>Dashboard</title>", Helpers.Get(fixture.Port, "/dash"));
            Assert.Contains("<title>Remote Dashboard</title>", Helpers.Get(fixture.Port, "/dashremote"));
            String swf = Helpers.Get(fixture.Port, "/TED.swf");
            Assert.Contains("Content-Type: application/x-shockwave-flash", swf);
            Assert.Contains("FWS", swf);
            String js = Helpers.Get(fixture.Port, "/AC_RunActiveContent.js");
            Assert.Contains("Content-Type: application/x-javascript", js);
            Assert.Contains("function AC_FL_RunContent", js);
            // An unknown path answers this fixed text.
            Assert.Equal("Unknown Command.", Body("/nothing"));
        }

        [Fact]
        public void CompactDatabaseRequestPrunesTheDatabase()
        {
            DatabaseManager dm = DatabaseManager.GetInstance();
            // Three days old, so the compaction is expected to remove it.
            DateTime old = DateTime.Now.AddDays(-3);
            dm.AddSecondData(old, 7.77, 0, 120, 0);
            Helpers.Get(fixture.Port, "/CompactDatabase");
            // SQLiteBase returns REAL cells as Single, hence the float cast and the 7.77f literal.
            Assert.DoesNotContain(Rows("RDU_SECOND_DATA"), r => (float)r["kw"] == 7.77f);
        }
    }
}
