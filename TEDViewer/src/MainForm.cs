/*
 * Shows a dashboard page, whose URL comes from TEDServiceManager, in an embedded browser, and
 * wraps menu actions around the logging service. Actions that change settings or data stop the
 * service, wait, apply the change, restart the service, wait again and reload the page, all on the
 * UI thread. A timer checks the service's last-read setting every 30 seconds from a thread-pool
 * thread and raises a dialog after 180 seconds without a read. Printing copies the browser's
 * screen pixels on a worker thread and scales them to the page width. WndProc keeps the window at
 * a fixed 344:273 aspect ratio while the user drags its edges.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TEDDataLogger;
using TEDDataLogger.Data;
using TEDDataLogger.Util;
using System.IO;

namespace TEDViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Win32 message sent while an edge is being dragged; its LParam points to the proposed
        /// window rectangle, which may be changed in place.
        /// </summary>
        public const int WM_SIZING = 0x214;
        /// <summary>
        /// No SynchronizingObject is set, so Elapsed runs on a thread-pool thread and not on the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer heartBeatTimer = new System.Timers.Timer(30000); // 30 seconds
        TEDBrowser tedBrowser;

        /// <summary>
        /// These hold the sizes WndProc last computed, so it can tell which dimension the current
        /// drag changed.
        /// </summary>
        private int oldHeight = 819;
        private int oldWidth = 1032;

        /// <summary>
        /// DoPrint fills this bitmap before calling Print, and printDoc_PrintPage reads it during
        /// printing.
        /// </summary>
        private Bitmap bmpScreenshot;
        private Graphics gfxScreenshot;
        private static System.Drawing.Printing.PrintDocument printDoc;
        private static bool showingError = false;
        /// <summary>
        /// Written on the UI thread by the print handler and read by the print thread, in screen
        /// coordinates.
        /// </summary>
        private static Point tedLocation = new Point();
        private Thread printThread;
        /// <summary>
        /// Built from the assembly's folder, so the manual path does not depend on the working
        /// directory.
        /// </summary>
        private static String appPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location);
        private static String PDF_PATH = Path.Combine(appPath, "TEDFootprints User Manual.pdf");

        public MainForm()
        {
            // Set before the timer starts, because every heartbeat tick writes to the log.
            Logger.SetAppPath(Assembly.GetExecutingAssembly().Location);
            heartBeatTimer.Elapsed += CheckHeartBeat;
            heartBeatTimer.AutoReset = true;
            heartBeatTimer.Start();
            
            // The browser is created before InitializeComponent but added to Controls after it, so
            // it follows the menu strip in the collection.
            tedBrowser = new TEDBrowser();
            tedBrowser.ScrollBarsEnabled = false;
            tedBrowser.Dock = DockStyle.Fill;
            InitializeComponent();
            
            this.Controls.Add(tedBrowser);

            string tedUrl = TEDServiceManager.GetDASHUrl();

            tedBrowser.Navigate(tedUrl);


            Rectangle r = Screen.PrimaryScreen.Bounds;
            // Example: on a 768-pixel-high screen, Height becomes 743 and Width becomes
            // 1032*743/819 = 936 after integer division, which keeps the 1032:819 ratio.
            if (r.Height - 25 < 819)
            {
                this.Height = Screen.PrimaryScreen.Bounds.Height-25;
                this.Width = (1032 * this.Height) / 819;
                oldWidth = this.Width;
                oldHeight = this.Height;
            }


        }


        /// <summary>
        /// Field order and types match the Win32 RECT layout, so PtrToStructure can read LParam
        /// directly.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SIZING)
            {
                RECT rc = (RECT) System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(RECT));
                int width = rc.Right - rc.Left;
                int height = rc.Bottom - rc.Top;
                // 344:273 reduces 1032:819. If only the right edge moves, the height is unchanged,
                // so desiredWidth equals oldWidth and only Bottom is adjusted; the reverse happens
                // for a drag on the bottom edge.
                int desiredHeight = (width * 273) / 344;
                int desiredWidth = (344 * height) /273;
                if(oldHeight != desiredHeight)
                {
                    rc.Bottom = rc.Top + desiredHeight;
                }
                if(oldWidth != desiredWidth)
                {
                    rc.Right = rc.Left + desiredWidth;
                }
                oldHeight = desiredHeight;
                oldWidth = desiredWidth;
                // Writing the rectangle back to LParam makes the OS use the adjusted size.
                System.Runtime.InteropServices.Marshal.StructureToPtr(rc, m.LParam, true);
            }  
            base.WndProc(ref m);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The last-read value is stored as a tick string and
        /// converted here.
        /// </summary>
        static void CheckHeartBeat(Object source, System.Timers.ElapsedEventArgs e)
        {

            string lastRead = TEDServiceManager.GetSetting(TEDServiceManager.LASTREAD_SETTING);

            DateTime lastReadTime = DatabaseManager.TickStringToDateTime(lastRead);

            // 180 seconds is six timer periods; a stopped service counts as a good heartbeat.
            if (TEDServiceManager.IsRunning() && lastReadTime < DateTime.Now.AddSeconds(-180))
            {
                Logger.Error("BAD HEARTBEAT: " + lastReadTime);
            }
            else
            {
                Logger.Debug("GOOD HEARTBEAT: " + lastReadTime);
            }
            // MessageBox.Show blocks this pool thread until the dialog is dismissed, and later
            // ticks run on other threads; the flag keeps those ticks from opening more dialogs.
            if (!showingError)
            {
                if (TEDServiceManager.IsRunning())
                {
                    if (lastReadTime < DateTime.Now.AddSeconds(-180))
                    {
                        showingError = true;
                        Logger.Debug("SHOWING COM DIALOG");
                        MessageBox.Show("No activity on COM port. Please check the RDU: Last Read: "+lastReadTime);
                        showingError = false;
                        Logger.Debug("HIDING COM DIALOG");
                    }
                }
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        void DoPrint()
        {
            // Pixels are copied from the screen, so anything covering the browser at that moment
            // is captured; this pause comes before the copy.
            Thread.Sleep(1000);
            int width = tedBrowser.Width;
            int height = tedBrowser.Height;
            bmpScreenshot = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Create a graphics object from the bitmap.
            gfxScreenshot = Graphics.FromImage(bmpScreenshot);

            // Take the screenshot from the upper left corner to the bitmap.
            Size size = new Size(width, height);
            
            // Copies from the stored screen point into the bitmap's origin, for the browser's full
            // client size.
            gfxScreenshot.CopyFromScreen(tedLocation.X, tedLocation.Y, 0, 0, size, CopyPixelOperation.SourceCopy);
            gfxScreenshot.Dispose();


            // A new document is created for each print, and its page handler draws bmpScreenshot.
            printDoc = new System.Drawing.Printing.PrintDocument();
            printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDoc_PrintPage);
            // An error here, such as no printer installed, would end the program from this thread.
            try
            {
                printDoc.Print();
            }
            catch (Exception ex)
            {
                Logger.Error("Printing failed: " + ex.Message, ex);
                MessageBox.Show("Printing failed: " + ex.Message);
            }

            
        }
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
            // The browser's top left corner on the screen is read here, on the UI thread, before
            // the worker thread starts.
            tedLocation = tedBrowser.PointToScreen(Point.Empty);
            printThread = new Thread(DoPrint);
            // A background thread does not keep the process alive after the form closes.
            printThread.IsBackground = true;
            printThread.Start();
        }
        /// <summary>
        /// The image fills the page width, and its height is scaled to keep the browser's ratio:
        /// for example, a 1016x759 browser on an 850-wide page gives round(759*850/1016) = 635.
        /// </summary>
        private void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Draw the screenshot into the upper left corner.
            Rectangle r = e.PageBounds;
            
            int width = tedBrowser.Width;
            int height = tedBrowser.Height;

            r.Height = (int)Math.Round((double)(height * r.Width) / width);

            e.Graphics.DrawImage(bmpScreenshot, r);
        }

        private void startServiceToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The sleeps below block the UI thread, so the form does not respond until the page
            // reload.
            Cursor = Cursors.WaitCursor;
            TEDServiceManager.StartService();
            Thread.Sleep(5000);
            string tedUrl = TEDServiceManager.GetDASHUrl();
            tedBrowser.Navigate(tedUrl);
            Cursor = Cursors.Default;
        }

        private void haltServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            TEDServiceManager.StopService();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Unlike the other restart paths, this one does not reload the page afterwards.
        /// </summary>
        private void restartServiceToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            TEDServiceManager.StopService();
            Thread.Sleep(1000);
            TEDServiceManager.StartService();
            Cursor = Cursors.Default;
        }

        private void resetDefaultSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The order matters: the service is stopped before its settings are reset, the
            // singleton is reloaded so readers see the new values, and the URL is read again after
            // restart.
            if (MessageBox.Show("This will reset all of the settings back to the original default settings. Are you sure you want to proceed?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Cursor = Cursors.WaitCursor;
                TEDServiceManager.StopService();
                Thread.Sleep(5000);
                SettingsData.GetInstance().ResetSettings();
                SettingsData.ReloadInstance();
                TEDServiceManager.StartService();
                Thread.Sleep(10000);
                string tedUrl = TEDServiceManager.GetDASHUrl();
                tedBrowser.Navigate(tedUrl);
                Cursor = Cursors.Default;
            }
        }
        private void changeDataServerPortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataServerPortForm f = new DataServerPortForm();
            f.ShowDialog();
            // The service is restarted only when the dialog reports a change that requires it.
            if (f.RequiresRestart)
            {
                Cursor = Cursors.WaitCursor;
                TEDServiceManager.StopService();
                Thread.Sleep(5000);
                SettingsData.ReloadInstance();
                TEDServiceManager.StartService();
                Thread.Sleep(10000);
                string tedUrl = TEDServiceManager.GetDASHUrl();
                tedBrowser.Navigate(tedUrl);
                Cursor = Cursors.Default;
            }
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            AboutBox1 ab = new AboutBox1();
            ab.ShowDialog();
        }

        private void changeCOMPortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COMForm f = new COMForm();
            f.ShowDialog();
            // When Program.DEBUG is set, the service is never restarted here, even after a change.
            if (!Program.DEBUG && f.RequiresRestart)
            {
                Cursor = Cursors.WaitCursor;
                TEDServiceManager.StopService();
                Thread.Sleep(5000);
                SettingsData.ReloadInstance();
                TEDServiceManager.StartService();
                Thread.Sleep(10000);
                string tedUrl = TEDServiceManager.GetDASHUrl();
                tedBrowser.Navigate(tedUrl);
                Cursor = Cursors.Default;
            }
        }

        private void tEDWatcherToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A relative name is resolved against the current working directory, unlike PDF_PATH.
            System.Diagnostics.Process.Start("TEDWatcher.exe");
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        private void dataExportToolStripMenuItem_Click(object sender, EventArgs e)
        {

            ExportWizard f = new ExportWizard();
            f.ShowDialog();

        }

        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The PDF is opened through the shell, which uses the program associated with the file
            // type.
            System.Diagnostics.Process.Start( PDF_PATH );
        }

        public void ShowMenu()
        {
        }

        private void compactDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will force the database to archive data based on your current archive settings. No data will be logged while the archiving takes place. Depending on the size of your database, this process may take several minutes. \n\nAre you sure you wish to proceed?", "Compact Database", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Cursor = Cursors.WaitCursor;
                TEDServiceManager.StopService();
                Thread.Sleep(5000);
                // Data is truncated only while the service is stopped, so nothing is logged during
                // archiving.
                TEDLoggerInstance.TruncateData();
                TEDServiceManager.StartService();
                Thread.Sleep(10000);
                string tedUrl = TEDServiceManager.GetDASHUrl();
                tedBrowser.Navigate(tedUrl);
                Cursor = Cursors.Default;
            }
        }

        private void serviceControlToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

    }

    /// <summary>
    /// Sends mouse-activation and button-down messages to DefWndProc, which bypasses WebBrowser's
    /// own handling of them; all other messages go to the base WndProc.
    /// </summary>
    class TEDBrowser : WebBrowser
    {
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            const int WM_MOUSEACTIVATE = 0x21;
            const int WM_LBUTTONDOWN = 0x201;
            const int WM_RBUTTONDOWN = 0x204;
            const int WM_MBUTTONDOWN = 0x207;

            switch (m.Msg)
            {
                case WM_MOUSEACTIVATE:
                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                    DefWndProc(ref m);
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
