/*
 * Exercises the logger's packet path with hand-built frames. NewPacket makes a firmware 8 or 9
 * body, Put16 and Put32 write little-endian fields at fixed offsets, and Frame adds the DLE
 * framing and doubles any DLE byte. The static Helpers.Feeder then parses the frame and stores it,
 * and results are read back from the RDU tables and from the data server's XML replies. Firmware 8
 * rate rules are checked directly through EnergyPacket.CalculateCurrentRate on packets built by
 * Rate. All tests share one logger and one Feeder, so values such as EnergyPacket.FIRMWARE and the
 * logger's settings carry from test to test, and some tests put them back before they end.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using TEDDataLogger;
using TEDDataLogger.Data;
using Xunit;
using static TEDDataLoggerTests.Helpers;

namespace TEDDataLoggerTests
{
    [Collection("logger")]
    public class PacketTests
    {
        private LoggerFixture fixture;

        public PacketTests(LoggerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartReadsTheStandInOnItsPortOnceASecond()
        {
            Assert.True(fixture.StartRows.Length >= 3);
            Assert.Equal(120.5f, (float)fixture.StartRows[0]["vrms"]);
            Assert.Equal("/dev/ttyUSB0", SettingsData.GetInstance().COMPort.Value);
            Assert.Equal("/dev/ttyUSB0", DatabaseManager.GetInstance().GetProperty("COMPort"));
        }

        [Fact]
        public void D2XXStartReadsTheStandInThroughTheDriver()
        {
            // The type name is checked by string. A D2XX manager is what the start creates when
            // the fixture has cleared USE_VCP_DRIVER.
            Assert.Equal("TEDD2XXDeviceManager", TEDDeviceManager.GetCurrentInstance().GetType().Name);
            Assert.True(fixture.StartRows.Length >= 3);
        }

        [Fact]
        public void RestartedDeviceManagerKeepsItsPortWhenTheOldOneIsCollected()
        {
            // No restart for inactivity while this runs.
            TEDDeviceManager.heartBeatTimer = DateTime.Now.AddHours(1);
            // Restarting replaces the current device manager with a new one.
            TEDLoggerInstance.GetInstance().restart();
            // Forcing a collection and running pending finalizers lets any finalizer of the
            // discarded manager run before the new manager's port is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            TEDDeviceManager manager = TEDDeviceManager.GetCurrentInstance();
            // isOpen is looked up by name through reflection and must report that the port is
            // still open.
            Assert.True((bool)manager.GetType().GetMethod("isOpen").Invoke(manager, null));
            // Setting the heartbeat back to now restores normal inactivity checking.
            TEDDeviceManager.heartBeatTimer = DateTime.Now;
        }

        [Fact]
        public void SettingsAreStoredWithDefaultsAndSurviveAReload()
        {
            // Defaults are written to the database at start, so a keep value can be read as a
            // stored property.
            Assert.Equal("172800", DatabaseManager.GetInstance().GetProperty("HistorySecondsKeep"));
            SettingsData.GetInstance().UpdateSetting("KwNowMax", "25");
            // ReloadInstance rebuilds the settings from the database, so the 25 must come from the
            // stored row, not the old object.
            SettingsData.ReloadInstance();
            Assert.Equal("25", SettingsData.GetInstance().KWNowMax.Value);

            // A reset to the defaults, as the viewer's menu does it.
            SettingsData settings = SettingsData.GetInstance();
            // ResetSettings puts every setting back to its default, which is why the fixture's
            // values are written again below.
            settings.ResetSettings();
            Assert.Equal("20", settings.GetSetting("KwNowMax").Value);
            Assert.Equal("6000", settings.GetSetting("CO2MtdMax").Value);
            Assert.Equal("100", settings.GetSetting("CO2MtdScale").Value);
            SettingsData.ReloadInstance();
            SettingsData.GetInstance().UpdateSetting("COMPort", "/dev/ttyUSB0");
            SettingsData.GetInstance().UpdateSetting("DataServerPort", fixture.Port.ToString());
            // The logger keeps its own SettingsData reference, so it is pointed at the reloaded
            // instance.
            TEDLoggerInstance.GetInstance().settingsData = SettingsData.GetInstance();
        }

        [Fact]
        public void Firmware9PacketIsUnstuffedDecodedAndStored()
        {
            // 2.72 kW is 0x0110, so the frame carries a doubled DLE.
            Assert.True(Feeder.Feed(Reading(2.72, 118.7, 0.1111)));
            Assert.Contains(Rows("RDU_SECOND_DATA"), r => (float)r["kw"] == 2.72f && (float)r["vrms"] == 118.7f);
            String dashboard = Body(fixture.Port, "/DashboardData");
            // The dashboard prints kW with three decimals and the rate with four; the rate field
            // holds 0.1111 × 10000 = 1111.
            Assert.Contains("<KWNow>2.720</KWNow>", dashboard);
            Assert.Contains("<CurrentRate>0.1111</CurrentRate>", dashboard);
        }

        [Fact]
        public void Firmware8PacketTakesItsRateFromTheTariff()
        {
            byte[] p = NewPacket(8);
            p[2] = 1 << 2; // flat plan, no seasons
            // The rate field holds 1150, which is 0.1150 in the dashboard (1150 / 10000).
            Put16(p, 84, 1150);
            Put16(p, 249, 3.33 * 100);
            Put16(p, 253, 121 * 10);
            Assert.True(Feeder.Feed(Frame(p)));
            // A 278-byte body is what switches FIRMWARE to 8.
            Assert.Equal(8, EnergyPacket.FIRMWARE);
            Assert.Contains(Rows("RDU_SECOND_DATA"), r => (float)r["kw"] == 3.33f);
            Assert.Contains("<CurrentRate>0.1150</CurrentRate>", Body(fixture.Port, "/DashboardData"));
            // A normal 280-byte reading sets FIRMWARE back to 9 for the tests that follow.
            Feeder.Feed(Reading(1.5, 120.5, 0.1234));
            Assert.Equal(9, EnergyPacket.FIRMWARE);
        }

        [Fact]
        public void LedFlagsSignedDollarPeaksAndHistoryDaysAreDecoded()
        {
            byte[] p = NewPacket(9);
            // Negative values pass through the signed short: −125 is stored as the bytes 0x83 and
            // 0xFF.
            Put16(p, 150, -1.25 * 100);  // today's dollar peak
            Put16(p, 154, -3.5 * 100);   // month-to-date dollar peak
            // The day sits above the low three bits: 25 << 3 | 2 is 202.
            p[178] = (25 << 3) | 2;      // history record 0: day 25, YearHigh 2
            p[261] = 0x10;               // red LED only
            Put16(p, 278, 1234);
            Assert.True(Feeder.Feed(Frame(p)));
            String dashboard = Body(fixture.Port, "/DashboardData");
            Assert.Contains("<DlrPeakTdy>-1.25</DlrPeakTdy>", dashboard);
            Assert.Contains("<DlrPeakMtd>-3.50</DlrPeakMtd>", dashboard);
            Assert.Contains("<LEDStatus>RED</LEDStatus>", dashboard);
            Assert.Equal(25, Feeder.m_EnergyPacket.m_HistData.Mnth[0].Day);
            Assert.Equal(2, Feeder.m_EnergyPacket.m_HistData.Mnth[0].YearHigh);
            // Currency is formatted with two decimals.
            Assert.Equal("1.13", XMLObject.formatCurrency(1.13));
        }

        /// <summary>
        /// Setting the month's low voltage ten days back makes a packet whose meter-read day is
        /// today start a new cycle. The low then resets to the reading's 121 V, even though 121 is
        /// higher than 100.
        /// </summary>
        [Fact]
        public void MeterReadDayStartsANewMonthlyLowVoltage()
        {
            TEDLoggerInstance logger = TEDLoggerInstance.GetInstance();
            logger.LowVrmsMTDValue = 100;
            logger.LowVrmsMTDDate = DateTime.Now.AddDays(-10);
            byte[] p = NewPacket(9);
            p[106] = (byte)DateTime.Now.Day;
            Put16(p, 249, 1 * 100);
            Put16(p, 253, 121 * 10);
            Put16(p, 278, 1234);
            Feeder.Feed(Frame(p));
            Assert.Equal(121, logger.LowVrmsMTDValue);
            // Once a low of the new cycle is stored, the rest of the day keeps it.
            logger.LowVrmsMTDValue = 110;
            Feeder.Feed(Frame(p));
            Assert.Equal(110, logger.LowVrmsMTDValue);
        }

        /// <summary>
        /// Byte 109 set to 1 selects the per-MTU fields at 262 to 274. The trailing comments give
        /// the values each raw count stands for.
        /// </summary>
        [Fact]
        public void DualMTUPacketStoresEachMTU()
        {
            byte[] p = NewPacket(9);
            p[109] = 1;
            Put16(p, 249, 4.44 * 100);
            Put32(p, 262, 100000);   // 1.6095 kW
            Put32(p, 266, 200000);   // 3.219 kW
            Put32(p, 270, 6864989);  // 120.0 V
            Put32(p, 274, 6922197);  // 121.0 V
            Put16(p, 278, 1234);
            Assert.True(Feeder.Feed(Frame(p)));
            DataRow mtu1 = Rows("RDU_SECOND_DATA_1").Last();
            DataRow mtu2 = Rows("RDU_SECOND_DATA_2").Last();
            Assert.Equal(1.6095, (float)mtu1["kw"], 3);
            Assert.Equal(120.0, (float)mtu1["vrms"], 1);
            Assert.Equal(3.219, (float)mtu2["kw"], 3);
            Assert.Equal(121.0, (float)mtu2["vrms"], 1);
            // Dollars are kW times the rate, rounded to cents: 1.6095 × 0.1234 ≈ 0.1986, which
            // gives 0.20.
            Assert.Equal(Math.Round(1.6095 * 0.1234, 2), (float)mtu1["dlr"], 2);
        }

        [Fact]
        public void BrokenOrWrongLengthFramesAreDropped()
        {
            byte[] frame = Reading(5.55, 120, 0.1234);
            // Dropping the last two bytes removes the closing DLE 0x03, so no packet is complete.
            Assert.False(Feeder.Feed(frame.Take(frame.Length - 2).ToArray()));
            // A 279-byte body matches neither packet length, so its 5.55 kW is never stored.
            byte[] shortPacket = NewPacket(9).Take(279).ToArray();
            Put16(shortPacket, 249, 5.55 * 100);
            Feeder.Feed(Frame(shortPacket));
            Assert.DoesNotContain(Rows("RDU_SECOND_DATA"), r => (float)r["kw"] == 5.55f);
            // A full input buffer whose last byte is a DLE holds no packet.
            byte[] full = new byte[1000];
            full[999] = 0x10;
            Assert.False(Feeder.Feed(full));
        }

        /// <summary>
        /// Builds a packet holding only the setup fields the rate calculation reads. Rates are
        /// given in ten-thousandths, so 1150 is 0.115. kwhMtd stands in for the month-to-date
        /// energy used by tiered plans.
        /// </summary>
        private static float Rate(int plan, bool seasons, DateTime when, double kwhMtd, short numRates, short[] rates, short[] ranges)
        {
            EnergyPacket ep = new EnergyPacket();
            ep.m_SetupData.PlanType = (byte)plan;
            ep.m_SetupData.ynSeason = seasons;
            ep.m_SetupData.NumEnergyRates = (byte)numRates;
            ep.m_SetupData.SummerStart = 152; // June 1st
            ep.m_SetupData.SummerEnd = 244;   // September 1st
            rates.CopyTo(ep.m_SetupData.KwhRate, 0);
            ranges.CopyTo(ep.m_SetupData.KwhBreakPeakTimeRanges, 0);
            ep.m_LogData.KwhMtdSum = kwhMtd;
            return EnergyPacket.CalculateCurrentRate(ep, when);
        }

        /// <summary>
        /// January 15 falls before summer start and July 15 falls inside the summer range set in
        /// Rate.
        /// </summary>
        private static DateTime Winter(int hour) { return new DateTime(2021, 1, 15, hour, 0, 0); }
        private static DateTime Summer(int hour) { return new DateTime(2021, 7, 15, hour, 0, 0); }

        [Fact]
        public void Firmware8FlatRateFollowsTheSeason()
        {
            short[] rates = { 1150, 1300 };
            // Without seasons the first rate applies all year. With seasons winter takes the first
            // rate and summer the second.
            Assert.Equal(0.115f, Rate(1, false, Summer(0), 0, 2, rates, new short[0]));
            Assert.Equal(0.115f, Rate(1, true, Winter(0), 0, 2, rates, new short[0]));
            Assert.Equal(0.13f, Rate(1, true, Summer(0), 0, 2, rates, new short[0]));
        }

        [Fact]
        public void Firmware8TierRateFollowsMonthToDateUse()
        {
            short[] rates = { 1000, 1200, 1500 };
            short[] ranges = { 0, 500, 1000 };
            // Tiers break at 500 and 1000: 100 → 0.10, 700 → 0.12 and 1200 → 0.15.
            Assert.Equal(0.10f, Rate(2, false, Winter(0), 100, 3, rates, ranges));
            Assert.Equal(0.12f, Rate(2, false, Winter(0), 700, 3, rates, ranges));
            Assert.Equal(0.15f, Rate(2, false, Winter(0), 1200, 3, rates, ranges));
            short[] seasonRates = { 1000, 1200, 1400, 1600 };
            short[] seasonRanges = { 0, 500, 0, 0, 800 };
            // With seasons and two tiers, winter breaks at 500 while summer uses the later rates
            // and breaks at 800. So 700 costs 0.12 in winter, 0.14 in summer, and 900 costs 0.16
            // in summer.
            Assert.Equal(0.12f, Rate(2, true, Winter(0), 700, 2, seasonRates, seasonRanges));
            Assert.Equal(0.14f, Rate(2, true, Summer(0), 700, 2, seasonRates, seasonRanges));
            Assert.Equal(0.16f, Rate(2, true, Summer(0), 900, 2, seasonRates, seasonRanges));
        }

        [Fact]
        public void Firmware8TimeOfUseRateFollowsTheClockAndSeason()
        {
            // Peak from 10:00 to 12:00 in winter and from 14:00 to 16:00 in summer.
            short[] ranges = { 600, 720, 0, 0, 840, 960, 0, 0 };
            // Off-peak and peak rates for winter, then for summer: 0.08, 0.20, 0.09 and 0.25.
            short[] rates = { 800, 2000, 900, 2500 };
            // Without seasons the winter window and rates apply: 11:00 is peak, 13:00 is off-peak.
            Assert.Equal(0.2f, Rate(3, false, Winter(11), 0, 1, rates, ranges));
            Assert.Equal(0.08f, Rate(3, false, Winter(13), 0, 1, rates, ranges));
            Assert.Equal(0.2f, Rate(3, true, Winter(11), 0, 1, rates, ranges));
            Assert.Equal(0.25f, Rate(3, true, Summer(15), 0, 1, rates, ranges));
            // In summer 11:00 lies outside the 14:00–16:00 peak, so the summer off-peak rate of
            // 0.09 applies.
            Assert.Equal(0.09f, Rate(3, true, Summer(11), 0, 1, rates, ranges));
        }

        [Fact]
        public void LoadStepMatchingAnApplianceIsRecordedAndARateChangeClosesIt()
        {
            // The readings, kW and rates go into the SQL as numbers under a decimal-comma culture.
            using German german = new German();
            // Heater is saved with a 60 kW rise and fall on the first leg and a 10 variation.
            Body(fixture.Port, "/LoadProfileEventType?ACTION=SAVE_EVENT&APPLIANCE_NAME=Heater&KW1UP=60&KW2UP=0&KW3UP=0&KW1DOWN=60&KW2DOWN=0&KW3DOWN=0&VARIATION=10");
            // Six steady 0.5 kW readings set the baseline for the step to be measured against.
            for (int i = 0; i < 6; i++) Feeder.Feed(Reading(0.5, 120, 0.1234));
            // The jump to 60.5 kW is a 60 kW step, matching Heater's rise.
            for (int i = 0; i < 4; i++) Feeder.Feed(Reading(60.5, 120, 0.1234));
            DataRow on = Rows("LP_EVENT_HISTORY").Last();
            Assert.Equal("Heater", on["name"]);
            Assert.Equal(60f, (float)on["kw"]);
            Assert.Contains("<Delta>60</Delta>", Body(fixture.Port, "/LoadProfileEvent"));
            Assert.Contains("<Status>ON</Status>", Body(fixture.Port, "/LoadProfileEventType"));

            // Over half a minute on, then the rate changes: the load is closed at the old rate.
            Thread.Sleep(31000);
            // The rate change from 0.1234 to 0.2 closes the open load, and the closed row keeps
            // the old rate.
            Feeder.Feed(Reading(60.5, 120, 0.2));
            DataRow closed = Rows("LP_EVENT_HISTORY").Last();
            Assert.Equal(60f, (float)closed["kw"]);
            Assert.Equal(0.1234f, (float)closed["currentrate"]);

            String report = Body(fixture.Port, "/LoadProfileData?EVENT_TYPE=Heater");
            Assert.Contains("<ElapsedMinutes>1</ElapsedMinutes>", report);
            Assert.Contains("<Cost>0.12</Cost>", report); // 60 kW for one minute at 0.1234
            // The drop back to 0.5 kW records an off row with 0 kW, and the appliance's status
            // becomes OFF.
            for (int i = 0; i < 4; i++) Feeder.Feed(Reading(0.5, 120, 0.2));
            Assert.Equal(0f, (float)Rows("LP_EVENT_HISTORY").Last()["kw"]);
            Assert.Contains("<Status>OFF</Status>", Body(fixture.Port, "/LoadProfileEventType"));
        }
    }
}
