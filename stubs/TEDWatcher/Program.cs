// Stand-in for TEDWatcher.exe, a separate program that the viewer's Tools > Watcher item runs and
// that is not in the first commit: a window that says what it stands in for.
using System;
using System.Drawing;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "TEDWatcher";
        form.ClientSize = new Size(360, 80);
        Label label = new Label();
        label.Dock = DockStyle.Fill;
        label.TextAlign = ContentAlignment.MiddleCenter;
        label.Text = "Stand-in for the TEDWatcher program, which is not part of this build.";
        form.Controls.Add(label);
        Application.Run(form);
    }
}
