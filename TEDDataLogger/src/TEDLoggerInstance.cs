/*
 * Runs the logger service through a single lazily created instance that owns the device manager,
 * data server and load event monitor. Initialize connects to the device and starts two repeating
 * timers. One is a 10-second check that resets the device connection when its heartbeat goes
 * stale. The other is a 1-second tick that requests data and, at the first whole minute, starts a
 * 60-second averaging timer. Each EnergyPacket passes through UpdateEnergyPacketData, which stores
 * per-second readings, tracks the month-to-date low voltage, replaces the dashboard snapshot and
 * feeds the load event monitor. The averaging pass rolls second data into minute, hour, day and
 * month averages and truncates old data at midnight.
 */
using System;
using System.Threading;
using TEDDataLogger.Data;
using System.Timers;
using System.Reflection;
using System.Runtime.CompilerServices;
using TEDDataLogger.Server;
using TEDDataLogger.Util;
namespace TEDDataLogger
{
    //SINGLETON PATTERN
    public class TEDLoggerInstance
    {
        /// <summary>
        /// Holds the object that GetInstance creates on its first call; IsInitialized reports
        /// whether it exists yet.
        /// </summary>
        private static TEDLoggerInstance instance = null;
        /// <summary>
        /// OnRequestData sets this once, so the averaging timer is started a single time for the
        /// process.
        /// </summary>
        private static bool averageRunning = false;
        private TEDDeviceManager tedMgr;
        private DataServer dataServer;
        public DashboardData dashboardData = new DashboardData();
        public SettingsData settingsData = SettingsData.GetInstance();
        private Data.LoadProfile.LoadEventMonitor loadEventMonitor;
        /// <summary>
        /// Holds the rate seen on the previous packet. Because it starts at 0, the first packet
        /// with a nonzero rate is reported to the load event monitor as a change from 0.
        /// </summary>
        public float lastCurrentRate = 0;

        /// <summary>
        /// The intervals are in milliseconds: 60000 drives the per-minute averages, 10000 the
        /// connection check and 1000 the data request. The averaging timer is static because the
        /// static OnRequestData handler starts it.
        /// </summary>
        private static System.Timers.Timer m_AverageTimer = new System.Timers.Timer(60000);
        private System.Timers.Timer m_ComTimer = new System.Timers.Timer(10000);
        private System.Timers.Timer m_RequestTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// The month-to-date low voltage and the time it was recorded are restored from settings
        /// when the instance is created. A stored value that fails to parse throws out of the first
        /// GetInstance call, and the instance stays null.
        /// </summary>
        public double LowVrmsMTDValue = Double.Parse(SettingsData.GetInstance().LowVrmsMTDValue.Value);
        public DateTime LowVrmsMTDDate = DatabaseManager.TickStringToDateTime(SettingsData.GetInstance().LowVrmsMTDDate.Value);
        /*****************************************
         * CONSTRUCTORS
         *******************************************/
        private TEDLoggerInstance()
        {
            // Logs the executing assembly's version once, when the single instance is built.
            String version = Assembly.GetExecutingAssembly().GetName(false).Version.ToString();
            Logger.Info("VERSION " + version + " ------------------------------------------------------");
        }

        /*****************************************
         * STATIC METHODS
         *******************************************/
        //THE PROPER WAY TO INSTANTIATE THIS OBJECT BECAUSE IT IS A SINGLETON
        public static TEDLoggerInstance GetInstance()
        {
            // Creates the instance on the first call and returns that same object afterwards.
            // Because the constructor is private, this is the only way to obtain it.
            if (instance == null)
            {
                Logger.Info("Returning new instance of TEDLoggerInstance");
                instance = new TEDLoggerInstance();
            }
            return instance;
        }

        /*******************************************
         * ACCESSOR METHODS
         ********************************************/
        //USED TO CHECK IF THE SINGLETON HAS ALREADY BEEN INITIALIZED
        public static bool IsInitialized()
        {
            return (instance == null) ? false : true;
        }

        /// <summary>
        /// Closes the current device connection and then asks TEDDeviceManager.GetInstance for one.
        /// The two steps have separate try blocks, so a failed close still leads to a reconnect
        /// attempt. If Close throws, tedMgr is not cleared before GetInstance runs.
        /// </summary>
        public void restart()
        {
            Logger.Info("RESTARTING THE SERVICE");
            try
            {
                tedMgr.Close();
                tedMgr = null;
                GC.Collect();
            }
            catch (Exception e)
            {
                Logger.Error("Error Closing Connection to RDU" + e.Message, e);
            }
            try
            {
                tedMgr = TEDDeviceManager.GetInstance(settingsData);
            }
            catch (Exception e)
            {
                Logger.Error("Error Connecting to RDU" + e.Message, e);
            }



        }

        /// <summary>
        /// Each stage has its own try block, so a failed device connection or data server does not
        /// stop the timers from starting. Each call attaches another handler to the same timers, so
        /// this is run once per instance.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug("Initializing the service");

            Logger.Debug("Starting the TED Device Manager");
            try
            {
                tedMgr = TEDDeviceManager.ResetInstance(settingsData);
            }
            catch (Exception e)
            {
                Logger.Error("Error Connecting to RDU" + e.Message, e);
            }

            Logger.Debug("Starting the Load Event Monitor");
            // This call has no try block, so an exception here leaves Initialize before the data
            // server and timers are set up.
            loadEventMonitor = Data.LoadProfile.LoadEventMonitor.GetInstance();

            Logger.Debug("Starting the Data Server");
            try

            {
                // The port is stored in settings as text. A non-numeric value throws
                // FormatException, which is logged, and dataServer stays null.
                dataServer = new DataServer(Int32.Parse(settingsData.DataServerPort.Value));

            }
            catch (Exception e)
            {
                Logger.Error("Error Starting the Web Servers" + e.Message, e);
            }
            Logger.Debug("Starting the Archiving Service");
            try
            {
                m_ComTimer.Elapsed += new ElapsedEventHandler(OnCOMCheck);
                m_ComTimer.AutoReset = true;
                m_ComTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Error("Error Setting up the Timers" + e.Message, e);
            }
            try
            {
                m_RequestTimer.Elapsed += new ElapsedEventHandler(OnRequestData);
                m_RequestTimer.AutoReset = true;
                m_RequestTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Error("Error Setting up the Timers" + e.Message, e);
            }

            Logger.Debug("Initialization Complete");
        }

        /// <summary>
        /// Keeps the calling thread alive forever. All work happens on the timer callbacks and in
        /// UpdateEnergyPacketData.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Synchronized locks the instance for the whole call, so packets arriving on different
        /// threads are handled one at a time and the low-voltage and rate fields are not updated in
        /// an interleaved way.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateEnergyPacketData(EnergyPacket packet)
        {
            DatabaseManager dm = DatabaseManager.GetInstance();

            DateTime dt = DateTime.Now;

            // Channel 0 holds the combined values taken from the packet's display fields, and
            // channels 1 and 2 hold the individual MTUs.
            dm.AddSecondData(dt, packet.KwNowDsp, packet.DlrNowDsp, packet.VrmsNowDsp, 0);

            if (packet.m_SetupData.isDualMTU)
            {
                Logger.Debug("DUAL MTU DETECTED. LOGGING DATA FOR INDIVIDUAL MTUS");
                // Per-MTU values are rounded to 3 decimals for watts, 2 for cost and 1 for volts.
                // For example, WattsNow1 1.23456 at rate 0.12 gives 1.235 and 0.15, since 0.148147
                // rounds to 0.15.
                dm.AddSecondData(dt, Math.Round(packet.WattsNow1, 3), Math.Round(packet.WattsNow1 * packet.CurrentRate, 2), Math.Round(packet.VrmsNow1, 1), 1);
                dm.AddSecondData(dt, Math.Round(packet.WattsNow2, 3), Math.Round(packet.WattsNow2 * packet.CurrentRate, 2), Math.Round(packet.VrmsNow2, 1), 2);

            }
            // The reset needs both meter-read day and a stored low from before today, so it
            // happens once per cycle even though this runs every second all that day.
            if (packet.m_SetupData.MeterReadDay == DateTime.Now.Day)//if today is a new bill cycle, then reset the low MTD Vrms
            {
                TimeSpan ts = DateTime.Now.Date - LowVrmsMTDDate.Date;

                // After the reset the value is 0, so the check below immediately takes this
                // packet's voltage as the new low and saves it to settings.
                if (ts.TotalDays > 0)
                {
                    LowVrmsMTDValue = 0;
                    LowVrmsMTDDate = DateTime.Now;
                }
            }
            // A value of 0 means no low has been recorded yet. For example, with 118.2 stored, a
            // packet at 117.9 replaces it and writes both the value and the tick-encoded date to
            // settings, while 118.5 leaves it unchanged. Settings are saved only when the low
            // changes, not on every packet.
            if (LowVrmsMTDValue == 0 || LowVrmsMTDValue > packet.VrmsNowDsp)
            {
                LowVrmsMTDValue = packet.VrmsNowDsp;
                LowVrmsMTDDate = DateTime.Now;

                SettingsData.GetInstance().LowVrmsMTDDate.updateValue(LowVrmsMTDDate.Ticks.ToString());
                SettingsData.GetInstance().LowVrmsMTDValue.updateValue(LowVrmsMTDValue.ToString());
                SettingsData.GetInstance().SaveSettings();
            }
            float currentRate = (float)packet.CurrentRate;
            // The dashboard snapshot is replaced with a new object rather than edited in place, so
            // a reference held elsewhere keeps the previous packet's values.
            dashboardData = new DashboardData(packet, currentRate);


            // The monitor hears about a rate change before it processes the packet, and the old
            // rate is passed before lastCurrentRate is overwritten.
            if (currentRate != lastCurrentRate)
            {
                loadEventMonitor.SignalRateChange(lastCurrentRate, currentRate);
                lastCurrentRate = currentRate;

            }

            loadEventMonitor.ProcessSample(packet);


        }

        /// <summary>
        /// Reads the six retention periods, in days, from settings. If any of them fails to parse,
        /// the exception is logged and nothing is truncated.
        /// </summary>
        public static void TruncateData()
        {
            try
            {
                Logger.Info("TRUNCATING DATABASE DATA");
                SettingsData settingsData = TEDLoggerInstance.GetInstance().settingsData;
                long secDays = Int64.Parse(settingsData.HistorySecondsKeep.Value);
                long minDays = Int64.Parse(settingsData.HistoryMinutesKeep.Value);
                long hourDays = Int64.Parse(settingsData.HistoryHoursKeep.Value);
                long dayDays = Int64.Parse(settingsData.HistoryDaysKeep.Value);
                long eventDays = Int64.Parse(settingsData.EventHistoryDaysKeep.Value);
                long logDays = Int64.Parse(settingsData.EventLogDaysKeep.Value);

                DatabaseManager dm = DatabaseManager.GetInstance();
                dm.TruncateOldData(secDays, minDays, hourDays, dayDays, logDays, eventDays);
            }
            catch (Exception e)
            {
                Logger.Error("Exception Truncating data", e);
            }

        }

        private static void OnRequestData(object source, ElapsedEventArgs e)
        {
            // averageRunning stays false until the first tick that lands on second 0. Until then
            // every tick checks the clock.
            if (!averageRunning)
            {
                if (DateTime.Now.Second == 0)//as soon as ther eis a new minute, start doing averages so things are properly calibrated
                {


                    // The flag is set before the timer starts so later ticks skip this block. The
                    // direct OnDoAverage call covers the minute that just ended instead of waiting
                    // 60 seconds for the first Elapsed event.
                    averageRunning = true;

                    try
                    {
                        Logger.Info("Starting Average Timer");
                        m_AverageTimer.Elapsed += new ElapsedEventHandler(OnDoAverage);
                        m_AverageTimer.AutoReset = true;
                        m_AverageTimer.Start();
                        OnDoAverage(null, null);
                    }
                    catch (Exception e2)
                    {
                        Logger.Error("Error Setting up the Timers" + e2.Message, e2);
                    }
                }
            }
            Logger.Debug("Requesting Data");
            // Data is requested only when the static firmware value is 9. Otherwise each tick only
            // logs.
            if (EnergyPacket.FIRMWARE == 9)
            {
                TEDLoggerInstance.GetInstance().tedMgr.RequestData();
            }
            else
            {
                Logger.Debug("Not requesting data. Firmware 8.x detected");
            }
        }

        /// <summary>
        /// Every 10 seconds this compares the current time with the device manager's last
        /// heartbeat. Past 30 seconds the connection is replaced through ResetInstance; for
        /// example, a heartbeat at 12:00:00 checked at 12:00:31 triggers a reset. Only
        /// ObjectDisposedException is caught here.
        /// </summary>
        private static void OnCOMCheck(object source, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;

            Logger.Debug("COMCHECK: " + now);
            try
            {
                TimeSpan hbTimeDiff = now.Subtract(TEDDeviceManager.heartBeatTimer);
                Logger.Debug(now + " " + TEDDeviceManager.heartBeatTimer);
                Logger.Debug("COMCHECK " + hbTimeDiff.TotalSeconds + " SECONDS");
                if (hbTimeDiff.TotalSeconds > 30)
                {
                    Logger.Info("hbTimeDiff.TotalSeconds=" + hbTimeDiff.TotalSeconds + " : Resetting COM");

                    Logger.Warning("RESTARTING COMPORT DUE TO INACTIVITY");
                    TEDLoggerInstance.GetInstance().tedMgr = TEDDeviceManager.ResetInstance(TEDLoggerInstance.GetInstance().settingsData);
                }
            }
            catch (ObjectDisposedException ode)
            {
                Logger.Error("Exception caught while restarting COM service", ode);
            }
        }


        /// <summary>
        /// Runs at each whole minute. Channel 0 is always averaged, and channels 1 and 2 only when
        /// the current packet's setup reports dual MTUs. If the device manager or its packet is
        /// missing, the resulting exception is logged and that minute's averages are skipped.
        /// </summary>
        private static void OnDoAverage(object source, ElapsedEventArgs e)
        {
            try
            {
                DateTime now = DateTime.Now;
                DatabaseManager dm = DatabaseManager.GetInstance();

                bool useDualMTU = TEDDeviceManager.GetCurrentInstance().m_EnergyPacket.m_SetupData.isDualMTU;
                if (useDualMTU)
                {
                    Logger.Info("Logging Averages for DUAL MTU's: " + now);
                }
                else
                {
                    Logger.Info("Logging Averages for one MTU: " + now);
                }
                // Subtracting one minute places the average in the minute that just ended: a run
                // at 10:15:00 logs the 10:14 minute.
                dm.LogAverage(now.AddMinutes(-1), DatabaseManager.MINUTE_AVERAGE_TYPE, 0);

                if (useDualMTU)
                {
                    dm.LogAverage(now.AddMinutes(-1), DatabaseManager.MINUTE_AVERAGE_TYPE, 1);
                }

                if (useDualMTU)
                {
                    dm.LogAverage(now.AddMinutes(-1), DatabaseManager.MINUTE_AVERAGE_TYPE, 2);
                }
                // At the top of the hour now minus one minute falls in the previous hour, so that
                // hour is closed with its last minute.
                if (now.Minute == 0)
                {
                    dm.LogAverage(now.AddMinutes(-1), DatabaseManager.HOUR_AVERAGE_TYPE, 0);

                    if (useDualMTU)
                    {
                        dm.LogAverage(now.AddMinutes(-1), DatabaseManager.HOUR_AVERAGE_TYPE, 1);
                    }
                    if (useDualMTU)
                    {
                        dm.LogAverage(now.AddMinutes(-1), DatabaseManager.HOUR_AVERAGE_TYPE, 2);
                    }
                }


                // Every minute the running average for the current hour is logged as well, so the
                // hour, day and month records are updated before those periods end.
                dm.LogAverage(now, DatabaseManager.HOUR_AVERAGE_TYPE, 0);
                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.HOUR_AVERAGE_TYPE, 1);
                }

                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.HOUR_AVERAGE_TYPE, 2);
                }
                Logger.Debug(now.Hour + " HOUR");
                // At 00:00, one hour earlier is 23:00 of the previous day, which closes that day.
                // Memory release and truncation also run only at this time, once per day.
                if (now.Hour == 0)
                {
                    if (now.Minute == 0)
                    {
                        dm.LogAverage(now.AddHours(-1), DatabaseManager.DAY_AVERAGE_TYPE, 0);
                        if (useDualMTU)
                        {
                            dm.LogAverage(now.AddHours(-1), DatabaseManager.DAY_AVERAGE_TYPE, 1);
                        }
                        if (useDualMTU)
                        {
                            dm.LogAverage(now.AddHours(-1), DatabaseManager.DAY_AVERAGE_TYPE, 2);

                        }

                        dm.ReleaseMemory(); //FREE UP MEMORY

                        TruncateData();
                    }
                }
                // This updates the running average for the current day, right after any close of
                // the previous day above.
                dm.LogAverage(now, DatabaseManager.DAY_AVERAGE_TYPE, 0);
                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.DAY_AVERAGE_TYPE, 1);
                }

                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.DAY_AVERAGE_TYPE, 2);
                }


                // On the 1st at 00:00, one day earlier is the last day of the previous month,
                // which closes it. For example, a run at 00:00 on 1 March closes February.
                if (now.Day == 1 && now.Hour == 0 && now.Minute == 0)
                {
                    dm.LogAverage(now.AddDays(-1), DatabaseManager.MONTH_AVERAGE_TYPE, 0);
                    if (useDualMTU)
                    {
                        dm.LogAverage(now.AddDays(-1), DatabaseManager.MONTH_AVERAGE_TYPE, 1);
                    }

                    if (useDualMTU)
                    {
                        dm.LogAverage(now.AddDays(-1), DatabaseManager.MONTH_AVERAGE_TYPE, 2);
                    }
                }
                // This updates the running average for the current month, including on the 1st
                // right after the previous month is closed.
                dm.LogAverage(now, DatabaseManager.MONTH_AVERAGE_TYPE, 0);
                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.MONTH_AVERAGE_TYPE, 1);
                }

                if (useDualMTU)
                {
                    dm.LogAverage(now, DatabaseManager.MONTH_AVERAGE_TYPE, 2);
                }

            }
            catch (Exception exc)
            {
                Logger.Error("Error calculating averages", exc);
            }
        }

    }
}
