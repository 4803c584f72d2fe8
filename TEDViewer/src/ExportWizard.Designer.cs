namespace TEDViewer
{
    partial class ExportWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tableLabel = new System.Windows.Forms.Label();
            this.tableComboBox = new System.Windows.Forms.ComboBox();
            this.startLabel = new System.Windows.Forms.Label();
            this.startPicker = new System.Windows.Forms.DateTimePicker();
            this.endLabel = new System.Windows.Forms.Label();
            this.endPicker = new System.Windows.Forms.DateTimePicker();
            this.fileLabel = new System.Windows.Forms.Label();
            this.fileTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.exportButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // tableLabel
            //
            this.tableLabel.AutoSize = true;
            this.tableLabel.Location = new System.Drawing.Point(12, 15);
            this.tableLabel.Name = "tableLabel";
            this.tableLabel.Text = "Table:";
            //
            // tableComboBox
            //
            this.tableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tableComboBox.Location = new System.Drawing.Point(80, 12);
            this.tableComboBox.Name = "tableComboBox";
            this.tableComboBox.Size = new System.Drawing.Size(200, 21);
            //
            // startLabel
            //
            this.startLabel.AutoSize = true;
            this.startLabel.Location = new System.Drawing.Point(12, 45);
            this.startLabel.Name = "startLabel";
            this.startLabel.Text = "Start:";
            //
            // startPicker
            //
            this.startPicker.CustomFormat = "yyyy-MM-dd HH:mm";
            this.startPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.startPicker.Location = new System.Drawing.Point(80, 42);
            this.startPicker.Name = "startPicker";
            this.startPicker.Size = new System.Drawing.Size(200, 20);
            //
            // endLabel
            //
            this.endLabel.AutoSize = true;
            this.endLabel.Location = new System.Drawing.Point(12, 75);
            this.endLabel.Name = "endLabel";
            this.endLabel.Text = "End:";
            //
            // endPicker
            //
            this.endPicker.CustomFormat = "yyyy-MM-dd HH:mm";
            this.endPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endPicker.Location = new System.Drawing.Point(80, 72);
            this.endPicker.Name = "endPicker";
            this.endPicker.Size = new System.Drawing.Size(200, 20);
            //
            // fileLabel
            //
            this.fileLabel.AutoSize = true;
            this.fileLabel.Location = new System.Drawing.Point(12, 105);
            this.fileLabel.Name = "fileLabel";
            this.fileLabel.Text = "File:";
            //
            // fileTextBox
            //
            this.fileTextBox.Location = new System.Drawing.Point(80, 102);
            this.fileTextBox.Name = "fileTextBox";
            this.fileTextBox.Size = new System.Drawing.Size(200, 20);
            //
            // browseButton
            //
            this.browseButton.Location = new System.Drawing.Point(286, 100);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            //
            // exportButton
            //
            this.exportButton.Location = new System.Drawing.Point(205, 140);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(75, 23);
            this.exportButton.Text = "Export";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.Location = new System.Drawing.Point(286, 140);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            //
            // ExportWizard
            //
            this.AcceptButton = this.exportButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(374, 176);
            this.Controls.Add(this.tableLabel);
            this.Controls.Add(this.tableComboBox);
            this.Controls.Add(this.startLabel);
            this.Controls.Add(this.startPicker);
            this.Controls.Add(this.endLabel);
            this.Controls.Add(this.endPicker);
            this.Controls.Add(this.fileLabel);
            this.Controls.Add(this.fileTextBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.exportButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Export";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label tableLabel;
        private System.Windows.Forms.ComboBox tableComboBox;
        private System.Windows.Forms.Label startLabel;
        private System.Windows.Forms.DateTimePicker startPicker;
        private System.Windows.Forms.Label endLabel;
        private System.Windows.Forms.DateTimePicker endPicker;
        private System.Windows.Forms.Label fileLabel;
        private System.Windows.Forms.TextBox fileTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
