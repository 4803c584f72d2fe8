namespace TEDViewer
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serviceControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startServiceToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.haltServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartServiceToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.changeCOMPortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeDataServerPortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetDefaultSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tEDWatcherToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.compactDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.serviceControlToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1016, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(99, 22);
            this.printToolStripMenuItem.Text = "&Print";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(99, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // serviceControlToolStripMenuItem
            // 
            this.serviceControlToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serviceToolStripMenuItem,
            this.changeCOMPortToolStripMenuItem,
            this.changeDataServerPortToolStripMenuItem,
            this.resetDefaultSettingsToolStripMenuItem,
            this.tEDWatcherToolStripMenuItem,
            this.dataExportToolStripMenuItem,
            this.compactDatabaseToolStripMenuItem});
            this.serviceControlToolStripMenuItem.Name = "serviceControlToolStripMenuItem";
            this.serviceControlToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.serviceControlToolStripMenuItem.Text = "&Tools";
            this.serviceControlToolStripMenuItem.Click += new System.EventHandler(this.serviceControlToolStripMenuItem_Click);
            // 
            // serviceToolStripMenuItem
            // 
            this.serviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startServiceToolStripMenuItem1,
            this.haltServiceToolStripMenuItem,
            this.restartServiceToolStripMenuItem1});
            this.serviceToolStripMenuItem.Name = "serviceToolStripMenuItem";
            this.serviceToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.serviceToolStripMenuItem.Text = "&Logging Service";
            // 
            // startServiceToolStripMenuItem1
            // 
            this.startServiceToolStripMenuItem1.Name = "startServiceToolStripMenuItem1";
            this.startServiceToolStripMenuItem1.Size = new System.Drawing.Size(150, 22);
            this.startServiceToolStripMenuItem1.Text = "&Start Service";
            this.startServiceToolStripMenuItem1.Click += new System.EventHandler(this.startServiceToolStripMenuItem1_Click);
            // 
            // haltServiceToolStripMenuItem
            // 
            this.haltServiceToolStripMenuItem.Name = "haltServiceToolStripMenuItem";
            this.haltServiceToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
            this.haltServiceToolStripMenuItem.Text = "&Halt Service";
            this.haltServiceToolStripMenuItem.Click += new System.EventHandler(this.haltServiceToolStripMenuItem_Click);
            // 
            // restartServiceToolStripMenuItem1
            // 
            this.restartServiceToolStripMenuItem1.Name = "restartServiceToolStripMenuItem1";
            this.restartServiceToolStripMenuItem1.Size = new System.Drawing.Size(150, 22);
            this.restartServiceToolStripMenuItem1.Text = "&Restart Service";
            this.restartServiceToolStripMenuItem1.Click += new System.EventHandler(this.restartServiceToolStripMenuItem1_Click);
            // 
            // changeCOMPortToolStripMenuItem
            // 
            this.changeCOMPortToolStripMenuItem.Name = "changeCOMPortToolStripMenuItem";
            this.changeCOMPortToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.changeCOMPortToolStripMenuItem.Text = "Change &COM Port";
            this.changeCOMPortToolStripMenuItem.Click += new System.EventHandler(this.changeCOMPortToolStripMenuItem_Click);
            // 
            // changeDataServerPortToolStripMenuItem
            // 
            this.changeDataServerPortToolStripMenuItem.Name = "changeDataServerPortToolStripMenuItem";
            this.changeDataServerPortToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.changeDataServerPortToolStripMenuItem.Text = "Change &DataServer Port";
            this.changeDataServerPortToolStripMenuItem.Click += new System.EventHandler(this.changeDataServerPortToolStripMenuItem_Click);
            // 
            // resetDefaultSettingsToolStripMenuItem
            // 
            this.resetDefaultSettingsToolStripMenuItem.Name = "resetDefaultSettingsToolStripMenuItem";
            this.resetDefaultSettingsToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.resetDefaultSettingsToolStripMenuItem.Text = "&Reset Default Settings";
            this.resetDefaultSettingsToolStripMenuItem.Click += new System.EventHandler(this.resetDefaultSettingsToolStripMenuItem_Click);
            // 
            // tEDWatcherToolStripMenuItem
            // 
            this.tEDWatcherToolStripMenuItem.Name = "tEDWatcherToolStripMenuItem";
            this.tEDWatcherToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.tEDWatcherToolStripMenuItem.Text = "&TED Watcher";
            this.tEDWatcherToolStripMenuItem.Click += new System.EventHandler(this.tEDWatcherToolStripMenuItem_Click);
            // 
            // dataExportToolStripMenuItem
            // 
            this.dataExportToolStripMenuItem.Name = "dataExportToolStripMenuItem";
            this.dataExportToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.dataExportToolStripMenuItem.Text = "Data &Export";
            this.dataExportToolStripMenuItem.Click += new System.EventHandler(this.dataExportToolStripMenuItem_Click);
            // 
            // compactDatabaseToolStripMenuItem
            // 
            this.compactDatabaseToolStripMenuItem.Name = "compactDatabaseToolStripMenuItem";
            this.compactDatabaseToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.compactDatabaseToolStripMenuItem.Text = "Compact Database";
            this.compactDatabaseToolStripMenuItem.Click += new System.EventHandler(this.compactDatabaseToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.userManualToolStripMenuItem,
            this.aboutToolStripMenuItem1});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.aboutToolStripMenuItem.Text = "&Help";
            // 
            // userManualToolStripMenuItem
            // 
            this.userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
            this.userManualToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.userManualToolStripMenuItem.Text = "&User Manual";
            this.userManualToolStripMenuItem.Click += new System.EventHandler(this.userManualToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(140, 22);
            this.aboutToolStripMenuItem1.Text = "&About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(1016, 783);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "TED Viewer";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serviceControlToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startServiceToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem haltServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restartServiceToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem changeCOMPortToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeDataServerPortToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetDefaultSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem tEDWatcherToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dataExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userManualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem compactDatabaseToolStripMenuItem;
    }
}
