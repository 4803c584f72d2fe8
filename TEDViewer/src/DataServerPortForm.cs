/*
 * Shows the stored data server port in a 1 to 65535 spin box and saves a changed value through
 * SettingsData on OK.
 */
using System;
using System.Windows.Forms;
using TEDDataLogger.Data;

namespace TEDViewer
{
    /// <summary>
    /// Sets the port the logging service's data server listens on.
    /// </summary>
    public partial class DataServerPortForm : Form
    {
        public bool RequiresRestart = false;

        public DataServerPortForm()
        {
            InitializeComponent();
            // Throws if the stored value is not a whole number or falls outside the spin box
            // range.
            portUpDown.Value = Int32.Parse(SettingsData.GetInstance().DataServerPort.Value);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            SettingsData settings = SettingsData.GetInstance();
            String port = ((int)portUpDown.Value).ToString();
            // Compared as text, e.g. 8080 becomes "8080"; an unchanged port saves nothing and
            // leaves RequiresRestart false.
            if (port != settings.DataServerPort.Value)
            {
                settings.UpdateSetting(settings.DataServerPort.Name, port);
                RequiresRestart = true;
            }
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
