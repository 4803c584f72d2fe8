using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using TEDDataLogger.Data;
using TEDDataLogger.Util;

namespace TEDViewer
{
    /// <summary>
    /// Starts, stops and asks the logging service. The logger is a program of its own beside the
    /// viewer, run with dotnet, so its process stands in for the Windows service.
    /// </summary>
    public class TEDServiceManager
    {
        public const String LASTREAD_SETTING = "LastRead";
        private const String LOGGER = "TEDDataLogger.dll";
        private static String appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private static String GetServerUrl()
        {
            return "http://localhost:" + SettingsData.GetInstance().DataServerPort.Value;
        }

        public static String GetDASHUrl()
        {
            return GetServerUrl() + "/dash";
        }

        /// <summary>
        /// Asks the running logger, since some settings (LastRead) live only in its memory. When it
        /// does not answer, the viewer's own value is returned.
        /// </summary>
        public static String GetSetting(String name)
        {
            try
            {
                WebClient client = new WebClient();
                String xml = client.DownloadString(GetServerUrl() + "/SettingsData");
                return SettingsData.DeserializeObject(xml).GetSetting(name).Value;
            }
            catch (Exception e)
            {
                Logger.Debug("Logging service did not answer: " + e.Message);
                return SettingsData.GetInstance().GetSetting(name).Value;
            }
        }

        public static bool IsRunning()
        {
            return FindService() != null;
        }

        public static void StartService()
        {
            if (IsRunning()) return;
            Logger.Info("Starting the logging service");
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(appPath, LOGGER) + "\"");
            info.WorkingDirectory = appPath;
            info.UseShellExecute = false;
            Process.Start(info);
        }

        public static void StopService()
        {
            Process service = FindService();
            if (service == null) return;
            Logger.Info("Stopping the logging service");
            service.Kill();
            service.WaitForExit();
        }

        /// <summary>
        /// The logger's process is the one whose command line names its assembly.
        /// </summary>
        private static Process FindService()
        {
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    String cmdline;
                    using (StreamReader reader = new StreamReader("/proc/" + p.Id + "/cmdline"))
                    {
                        cmdline = reader.ReadToEnd();
                    }
                    foreach (String arg in cmdline.Split('\0'))
                    {
                        if (Path.GetFileName(arg) == LOGGER) return p;
                    }
                }
                catch (Exception)
                {
                    // The process ended while it was looked at.
                }
            }
            return null;
        }
    }
}
