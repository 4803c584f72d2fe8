/*
 * Builds a data export request from the chosen table, date range and file, sends it to the
 * logger's HTTP data server on localhost, and writes the returned text to the file. The dialog
 * closes only after the file is written; any failure is logged and shown, and the dialog stays
 * open for another try.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using TEDDataLogger.Data;
using TEDDataLogger.Util;

namespace TEDViewer
{
    /// <summary>
    /// Exports one table of the logging service's database, for a date range, to a CSV file.
    /// </summary>
    public partial class ExportWizard : Form
    {
        public ExportWizard()
        {
            InitializeComponent();
            // Three suffixes times five periods give 15 names, e.g. RDU_HOUR_DATA_2, and
            // LP_EVENT_HISTORY is added as the 16th item.
            foreach (String mtu in new String[] { "", "_1", "_2" })
            {
                foreach (String period in new String[] { "SECOND", "MINUTE", "HOUR", "DAY", "MONTH" })
                {
                    tableComboBox.Items.Add("RDU_" + period + "_DATA" + mtu);
                }
            }
            tableComboBox.Items.Add("LP_EVENT_HISTORY");
            tableComboBox.SelectedIndex = 0;
            startPicker.Value = DateTime.Today;
            // The default range runs from midnight today to midnight tomorrow.
            endPicker.Value = DateTime.Today.AddDays(1);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";
            dialog.FileName = tableComboBox.SelectedItem + ".csv";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                fileTextBox.Text = dialog.FileName;
            }
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            if (fileTextBox.Text == "")
            {
                MessageBox.Show("Please choose a file to export to.");
                return;
            }
            // Dates are sent as yyyy-MM-ddTHH:mm with the T copied literally, e.g.
            // 2021-05-10T00:00, the form the export requests in the tests use.
            String url = "http://localhost:" + SettingsData.GetInstance().DataServerPort.Value +
                "/DataExportRequest?TABLE_NAME=" + tableComboBox.SelectedItem +
                "&START_DATE=" + startPicker.Value.ToString("yyyy-MM-ddTHH:mm") +
                "&END_DATE=" + endPicker.Value.ToString("yyyy-MM-ddTHH:mm");
            try
            {
                // The download runs on the UI thread, so the dialog does not respond until the
                // server answers.
                String csv = new WebClient().DownloadString(url);
                File.WriteAllText(fileTextBox.Text, csv);
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Data export failed: " + ex.Message, ex);
                MessageBox.Show("The export failed: " + ex.Message);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
