/*
 * Static logger that writes leveled messages to the Trace listeners, to a daily file named after
 * appPath and, when USE_EVENT_LOG is set, to the Windows event log. Each method writes only when
 * loggingLevel is at or below its own level, so a lower number logs more. The static constructor
 * adds a console trace listener once, before first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace TEDDataLogger.Util
{
    public class Logger
    {
        /// <summary>
        /// A message at level L is written when loggingLevel &lt;= L. At WARN (2) Warning and Error
        /// are written but Info and Debug are not; at OFF (4) nothing is written.
        /// </summary>
        public static int DEBUG_LEVEL     = 0;
        public static int INFO_LEVEL      = 1;
        public static int WARN_LEVEL      = 2;
        public static int ERROR_LEVEL     = 3;
        public static int OFF_LEVEL       = 4;

        /// <summary>
        /// Default level, so Debug and Info write nothing until ChangeLoggingLevel is called.
        /// </summary>
        public static int loggingLevel = WARN_LEVEL;

        public static bool USE_EVENT_LOG = false;
        public static String EVENTSOURCE = "TEDDATALOGGER";

        /// <summary>
        /// The file name prefix: with the default, files are named "&lt;assembly
        /// location&gt;.&lt;yyyyMMdd&gt;.log".
        /// </summary>
        private static String appPath = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Affects only later writes; the static constructor has already used the default path.
        /// </summary>
        public static void SetAppPath(String appPath)
        {
            Logger.appPath = appPath;
        }

        static Logger()
        {
            //Setup the listener to log messages
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Trace.AutoFlush = true;

            // At the default WARN level this Debug call writes nothing.
            Debug(appPath);

            Trace.WriteLine("[LOGGER] LOGGING LEVEL IS " + loggingLevel);
        }

        /// <summary>
        /// Matches are exact and case-sensitive. An unrecognised string leaves the level unchanged,
        /// yet the change message below is still written.
        /// </summary>
        public static void ChangeLoggingLevel(String debugLevel)
        {
            if (debugLevel.Equals("OFF"))
            {
                loggingLevel = OFF_LEVEL;
            }
            if (debugLevel.Equals("DEBUG"))
            {
                loggingLevel = DEBUG_LEVEL;
            }
            if (debugLevel.Equals("WARN"))
            {
                loggingLevel = WARN_LEVEL;
            }
            if (debugLevel.Equals("INFO"))
            {
                loggingLevel = INFO_LEVEL;
            }
            if (debugLevel.Equals("ERROR"))
            {
                loggingLevel = ERROR_LEVEL;
            }

            // Written through Trace whatever the level, unlike the level-filtered calls.
            Trace.WriteLine("[LOGGER] CHANGING LOGGING LEVEL TO " + debugLevel);
            Debug("Changing Logging Level to : " + debugLevel);
        }


        /// <summary>
        /// Opens and closes the file on every message. A failed create or append goes to the
        /// console and is not thrown.
        /// </summary>
        private static void WriteFile(String msg)
        {
            DateTime now = System.DateTime.Now;
            // A new file starts each local calendar day.
            string fileName = appPath + "." + now.ToString("yyyyMMdd") + ".log";

            StreamWriter w = null;

            try
            {
                if (!File.Exists(fileName))
                {
                    //We need to create the file
                    FileStream fs = File.Create(fileName);
                    fs.Close();
                    fs.Dispose();
                }

                w = File.AppendText(fileName);
                w.WriteLine(msg);
                w.Flush();
                w.Close();
                w.Dispose();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Debug goes to Trace, to the file and, when enabled, to the event log, each gated by the
        /// DEBUG level.
        /// </summary>
        public static void Debug(String debugString)
        {
            if (loggingLevel <= DEBUG_LEVEL)
            {
                Trace.WriteLine("[DEBUG]" + getMsg(debugString));
            }
            if (loggingLevel <= DEBUG_LEVEL)
            {
                WriteFile("[DEBUG]" + getMsg(debugString));
            }

            if (USE_EVENT_LOG && loggingLevel <= DEBUG_LEVEL)
            {
                // The level number is passed as the event ID of the log entry.
                EventLog.WriteEntry(EVENTSOURCE, debugString, EventLogEntryType.Information, Logger.DEBUG_LEVEL);
            }
        }

        public static void Info(String debugString)
        {
            if (loggingLevel <= INFO_LEVEL)
            {
                // Info goes to Console directly rather than through Trace, so other trace
                // listeners do not see it.
                Console.WriteLine("[INFO]" + getMsg(debugString));
                WriteFile("[INFO]" + getMsg(debugString));
                if (USE_EVENT_LOG)
                {
                    EventLog.WriteEntry(EVENTSOURCE, debugString, EventLogEntryType.Information, Logger.INFO_LEVEL);
                }
            }
        }

        public static void Warning(String debugString)
        {
            if (loggingLevel <= WARN_LEVEL)
            {
                Trace.WriteLine("[WARN]" + getMsg(debugString));
                WriteFile("[WARN]" + getMsg(debugString));
                if (USE_EVENT_LOG)
                {
                    EventLog.WriteEntry(EVENTSOURCE, debugString, EventLogEntryType.Warning, Logger.WARN_LEVEL);
                }
            }

        }

        public static void Error(String debugString)
        {

            if (loggingLevel <= ERROR_LEVEL)
            {
                Trace.WriteLine("[ERROR]" + getMsg(debugString));
                WriteFile("[ERROR]" + getMsg(debugString));
                if (USE_EVENT_LOG)
                {
                    EventLog.WriteEntry(EVENTSOURCE, debugString, EventLogEntryType.Error, Logger.ERROR_LEVEL);
                }
            }
        }

        public static void Error(String debugString, Exception e)
        {

            if (loggingLevel <= ERROR_LEVEL)
            {
                // The stack trace goes only to Trace; the file and the event log get just the
                // message.
                Trace.WriteLine("[ERROR]" + getMsg(debugString));
                WriteFile("[ERROR]" + getMsg(debugString));
                Trace.WriteLine("[ERROR]" + e.StackTrace);
                if (USE_EVENT_LOG)
                {
                    EventLog.WriteEntry(EVENTSOURCE, debugString, EventLogEntryType.Error, Logger.ERROR_LEVEL);
                }
            }
        }

        private static String getMsg(String debugString)
        {
            // The date and time use the current culture's short date and long time forms.
            return "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "] - " + debugString;
        }
    }
}
