/*
 * Drives the viewer's TEDServiceManager and forms against the logger installed beside the viewer.
 * The tests start, query and stop the logger as a service, change its settings over HTTP, save COM
 * and data server ports through their forms, and export a table to CSV. The static constructor
 * points DataServerPort at a loopback port that was free before any test runs. Forms are driven by
 * reflection: Field reads a private control and Click calls a private handler with a null sender
 * and empty event arguments.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TEDDataLogger.Data;
using TEDViewer;
using Xunit;

namespace TEDViewerTests
{
    /// <summary>
    /// Runs under Mono inside the display-unit stand-in, with the logger's files beside
    /// TEDViewer.exe, as an install has them.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// A listener on port 0 is given a free port by the system; it is stopped again so the
        /// logger can bind that port.
        /// </summary>
        static ViewerTests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            SettingsData.GetInstance().UpdateSetting("DataServerPort", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
        }

        private static object Field(Form form, String name)
        {
            // Only private instance fields are searched; a wrong name makes GetField return null,
            // and the GetValue call then throws.
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Click(Form form, String handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Polls the dashboard URL every 200 ms, up to 100 times (about 20 seconds). A WebException
        /// means the server is not answering yet. If it never answers, the method returns without
        /// error and the test's own assertions fail.
        /// </summary>
        private static void StartLogger()
        {
            TEDServiceManager.StartService();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new WebClient().DownloadString(TEDServiceManager.GetDASHUrl());
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void ServiceManagerStartsReadsAndStopsTheLogger()
        {
            StartLogger();
            Assert.True(TEDServiceManager.IsRunning());
            // The settings URL is made from the dashboard URL by replacing "/dash", and the GET
            // writes DlrNowMax=77.
            new WebClient().DownloadString(TEDServiceManager.GetDASHUrl().Replace("/dash", "/SettingsData?DlrNowMax=77"));
            Assert.Equal("77", TEDServiceManager.GetSetting("DlrNowMax"));
            TEDServiceManager.StopService();
            Assert.False(TEDServiceManager.IsRunning());
            // After the stop, the value GetSetting returns must equal this process's SettingsData
            // value.
            Assert.Equal(SettingsData.GetInstance().DlrNowMax.Value, TEDServiceManager.GetSetting("DlrNowMax"));
        }

        [Fact]
        public void PortFormsSaveAndAskForARestartOnlyOnAChange()
        {
            SettingsData settings = SettingsData.GetInstance();
            // Clearing the port makes the choice below a change, so the form must ask for a
            // restart.
            settings.UpdateSetting("COMPort", "");
            COMForm com = new COMForm();
            ((ComboBox)Field(com, "comPortComboBox")).SelectedItem = "/dev/ttyUSB0";
            Click(com, "okButton_Click");
            Assert.True(com.RequiresRestart);
            Assert.Equal("/dev/ttyUSB0", DatabaseManager.GetInstance().GetProperty("COMPort"));
            // A new form opens on the saved port, so pressing OK without a change needs no
            // restart.
            com = new COMForm();
            Click(com, "okButton_Click");
            Assert.False(com.RequiresRestart);

            // The current port is kept so that it can be put back, making the second form see no
            // change.
            String port = settings.DataServerPort.Value;
            DataServerPortForm form = new DataServerPortForm();
            ((NumericUpDown)Field(form, "portUpDown")).Value = 9123;
            Click(form, "okButton_Click");
            Assert.True(form.RequiresRestart);
            Assert.Equal("9123", DatabaseManager.GetInstance().GetProperty("DataServerPort"));
            settings.UpdateSetting("DataServerPort", port);
            form = new DataServerPortForm();
            Click(form, "okButton_Click");
            Assert.False(form.RequiresRestart);
        }

        [Fact]
        public void ExportWizardWritesTheLoggersCsv()
        {
            StartLogger();
            Thread.Sleep(3000);
            String file = Path.GetTempFileName();
            ExportWizard wizard = new ExportWizard();
            ((ComboBox)Field(wizard, "tableComboBox")).SelectedItem = "RDU_SECOND_DATA";
            ((DateTimePicker)Field(wizard, "startPicker")).Value = DateTime.Now.AddHours(-1);
            ((DateTimePicker)Field(wizard, "endPicker")).Value = DateTime.Now.AddHours(1);
            ((TextBox)Field(wizard, "fileTextBox")).Text = file;
            Click(wizard, "exportButton_Click");
            TEDServiceManager.StopService();
            String[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal("\"TIMESTAMP\",\"KW\",\"DLR\",\"VRMS\"", lines[0]);
            Assert.Contains(",\"1.5\",", lines[1]);
        }
    }
}
