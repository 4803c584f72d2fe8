/*
 * Checks, against the one running logger shared by the "logger" collection, three things: how
 * DatabaseManager rolls second readings up into minute, hour, day and month rows for each MTU; how
 * TEDLoggerInstance.TruncateData prunes each table by its keep setting; and how the debug level,
 * set over the data server, filters what Logger writes. Tables are read back through Helpers.Rows,
 * which can also pick rows by their tick string. HTTP requests go through Helpers.Body on the
 * fixture's port. Settings written here persist for later tests unless a test sets them back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TEDDataLogger;
using TEDDataLogger.Data;
using TEDDataLogger.Util;
using Xunit;
using static TEDDataLoggerTests.Helpers;

namespace TEDDataLoggerTests
{
    [Collection("logger")]
    public class DatabaseTests
    {
        /// <summary>
        /// xunit builds one LoggerFixture for the whole collection and hands that same instance to
        /// every test class in it, so Port is the live data server.
        /// </summary>
        private LoggerFixture fixture;

        public DatabaseTests(LoggerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Worked numbers for MTU 1: seconds at 10:00:05 and 10:00:35 carry 2 and 4 kW, so the
        /// 10:00 minute row is 3. The 10:01:00 reading of 6 kW makes its own minute row. The hour
        /// row is (3 + 6) / 2 = 4.5, and the day and month rows repeat it.
        /// </summary>
        [Fact]
        public void AveragesRollUpPerMTU()
        {
            // The readings, kW and rates go into the SQL as numbers under a decimal-comma culture.
            using German german = new German();
            DatabaseManager dm = DatabaseManager.GetInstance();
            DateTime minute = new DateTime(2020, 3, 10, 10, 0, 0);
            for (int mtu = 0; mtu <= 2; mtu++)
            {
                // MTU 0 uses the bare table names; MTU 1 and 2 use tables ending in "_1" and "_2".
                String suffix = mtu == 0 ? "" : "_" + mtu;
                dm.AddSecondData(minute.AddSeconds(5), 1 + mtu, 0.1, 118, mtu);
                dm.AddSecondData(minute.AddSeconds(35), 3 + mtu, 0.3, 122, mtu);
                // Sixty seconds past 10:00 is 10:01:00, outside the 10:00 minute, so only the next
                // minute's LogAverage picks it up.
                dm.AddSecondData(minute.AddSeconds(60), 5 + mtu, 0.5, 120, mtu);
                dm.LogAverage(minute, DatabaseManager.MINUTE_AVERAGE_TYPE, mtu);
                dm.LogAverage(minute.AddMinutes(1), DatabaseManager.MINUTE_AVERAGE_TYPE, mtu);
                Assert.Equal(2f + mtu, (float)Rows("RDU_MINUTE_DATA" + suffix, minute).Single()["kw"]);
                // The volts average the same two seconds: (118 + 122) / 2 = 120.
                Assert.Equal(120f, (float)Rows("RDU_MINUTE_DATA" + suffix, minute).Single()["vrms"]);
                dm.LogAverage(minute, DatabaseManager.HOUR_AVERAGE_TYPE, mtu);
                // The hour row averages the two minute rows rather than the three seconds: (2 + 5)
                // / 2 + mtu = 3.5 + mtu.
                Assert.Equal(3.5f + mtu, (float)Rows("RDU_HOUR_DATA" + suffix, minute).Single()["kw"]);
                dm.LogAverage(minute, DatabaseManager.DAY_AVERAGE_TYPE, mtu);
                // Day rows are keyed at midnight and month rows at the first of the month, so
                // these lookups use those ticks.
                Assert.Equal(3.5f + mtu, (float)Rows("RDU_DAY_DATA" + suffix, minute.Date).Single()["kw"]);
                dm.LogAverage(minute, DatabaseManager.MONTH_AVERAGE_TYPE, mtu);
                Assert.Equal(3.5f + mtu, (float)Rows("RDU_MONTH_DATA" + suffix, new DateTime(2020, 3, 1)).Single()["kw"]);
            }
        }

        [Fact]
        public void TruncateDataRemovesWhatIsOlderThanEachKeepSetting()
        {
            DatabaseManager dm = DatabaseManager.GetInstance();
            SettingsData settings = TEDLoggerInstance.GetInstance().settingsData;
            settings.UpdateSetting("HistorySecondsKeep", "3600");
            settings.UpdateSetting("HistoryMinutesKeep", "180");
            settings.UpdateSetting("HistoryHoursKeep", "48");
            settings.UpdateSetting("HistoryDaysKeep", "10");
            settings.UpdateSetting("EventHistoryDaysKeep", "0");
            DateTime now = DateTime.Now;
            // Each time is chosen to land just inside or just outside one of the keep settings
            // above.
            DateTime[] times = { now.AddHours(-2), now.AddMinutes(-30), now.AddDays(-5), now.AddDays(-1), now.AddDays(-20) };
            for (int mtu = 0; mtu <= 2; mtu++)
            {
                foreach (DateTime t in times)
                {
                    dm.AddSecondData(t, 1, 0.1, 120, mtu);
                    // Each reading is rolled into minute, hour and day rows at its own time, so
                    // every table holds rows of each age.
                    dm.LogAverage(t, DatabaseManager.MINUTE_AVERAGE_TYPE, mtu);
                    dm.LogAverage(t, DatabaseManager.HOUR_AVERAGE_TYPE, mtu);
                    dm.LogAverage(t, DatabaseManager.DAY_AVERAGE_TYPE, mtu);
                }
            }
            // Saving an appliance writes its baseline row to the event history.
            Body(fixture.Port, "/LoadProfileEventType?ACTION=SAVE_EVENT&APPLIANCE_NAME=Kettle&KW1UP=1&KW2UP=0&KW3UP=0&KW1DOWN=1&KW2DOWN=0&KW3DOWN=0&VARIATION=10");
            // Deleting the appliance leaves its history row in place, so emptying the table below
            // can only be TruncateData's doing.
            Body(fixture.Port, "/LoadProfileEventType?ACTION=DEL_EVENT&NAME=Kettle");
            Assert.NotEmpty(Rows("LP_EVENT_HISTORY"));

            TEDLoggerInstance.TruncateData();

            for (int mtu = 0; mtu <= 2; mtu++)
            {
                String suffix = mtu == 0 ? "" : "_" + mtu;
                // True when some row's tick lies in the minute that ends at t, that is, after t −
                // 1 min and up to t.
                Func<String, DateTime, bool> kept = (table, t) => Rows(table + suffix).Any(r => DatabaseManager.TickStringToDateTime((String)r["tick"]) <= t && DatabaseManager.TickStringToDateTime((String)r["tick"]) > t.AddMinutes(-1));
                Assert.False(kept("RDU_SECOND_DATA", now.AddHours(-2)));
                Assert.True(kept("RDU_SECOND_DATA", now.AddMinutes(-30)));
                // One minute of slack past the 180-minute keep covers the minute start that a
                // row's tick sits on.
                Assert.DoesNotContain(Rows("RDU_MINUTE_DATA" + suffix), r => DatabaseManager.TickStringToDateTime((String)r["tick"]) < now.AddMinutes(-181));
                Assert.True(kept("RDU_MINUTE_DATA", now.AddHours(-2)));
                Assert.DoesNotContain(Rows("RDU_HOUR_DATA" + suffix), r => DatabaseManager.TickStringToDateTime((String)r["tick"]) < now.AddHours(-49));
                // Hour rows are keyed to the start of the hour, so the row from a day ago is
                // matched by date alone.
                Assert.Contains(Rows("RDU_HOUR_DATA" + suffix), r => DatabaseManager.TickStringToDateTime((String)r["tick"]).Date == now.AddDays(-1).Date);
                Assert.DoesNotContain(Rows("RDU_DAY_DATA" + suffix), r => DatabaseManager.TickStringToDateTime((String)r["tick"]) < now.AddDays(-11));
                // The day row from five days ago carries that day's midnight as its tick.
                Assert.Contains(Rows("RDU_DAY_DATA" + suffix), r => DatabaseManager.TickStringToDateTime((String)r["tick"]) == now.AddDays(-5).Date);
            }
            // An EventHistoryDaysKeep of 0 removes every event history row.
            Assert.Empty(Rows("LP_EVENT_HISTORY"));
            // A long keep is set again so that event rows written by later tests are not pruned.
            settings.UpdateSetting("EventHistoryDaysKeep", "7300");
        }

        [Fact]
        public void DebugLevelChangesWhatIsWritten()
        {
            // Logger writes to a file named after the assembly's path plus today's date and
            // ".log".
            String log = typeof(Logger).Assembly.Location + "." + DateTime.Now.ToString("yyyyMMdd") + ".log";
            Body(fixture.Port, "/SettingsData?DebugLevel=DEBUG");
            Logger.Debug("written at DEBUG");
            // At ERROR a warning is below the threshold, so its text must not reach the file.
            Body(fixture.Port, "/SettingsData?DebugLevel=ERROR");
            Logger.Warning("dropped at ERROR");
            // WARN is set before the file is read, so later tests log at that level.
            Body(fixture.Port, "/SettingsData?DebugLevel=WARN");
            String text = File.ReadAllText(log);
            Assert.Contains("written at DEBUG", text);
            Assert.DoesNotContain("dropped at ERROR", text);
            // A log file that cannot be created is not the caller's failure.
            Logger.SetAppPath("/nonexistent/TEDDataLogger.dll");
            Logger.Warning("no folder for this log");
            // The real path is restored so that later messages go back to the usual log file.
            Logger.SetAppPath(typeof(Logger).Assembly.Location);
        }
    }
}
