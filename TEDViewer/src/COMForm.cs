/*
 * Lists the machine's serial ports, preselects the stored COM port setting, and on OK writes a
 * changed choice back through SettingsData.
 */
using System;
using System.Windows.Forms;
using TEDDataLogger;
using TEDDataLogger.Data;

namespace TEDViewer
{
    /// <summary>
    /// Picks the serial port the logging service reads the RDU from.
    /// </summary>
    public partial class COMForm : Form
    {
        /// <summary>
        /// Set only when OK saved a different port; the caller reads it after the dialog closes.
        /// </summary>
        public bool RequiresRestart = false;

        public COMForm()
        {
            InitializeComponent();
            comPortComboBox.Items.AddRange(TEDVCPDeviceManager.SerialPorts());
            comPortComboBox.SelectedItem = SettingsData.GetInstance().COMPort.Value;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            SettingsData settings = SettingsData.GetInstance();
            String port = (String)comPortComboBox.SelectedItem;
            // SelectedItem is null when the stored port was not among the listed ports and nothing
            // was picked, so nothing is saved then.
            if (port != null && port != settings.COMPort.Value)
            {
                settings.UpdateSetting(settings.COMPort.Name, port);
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
