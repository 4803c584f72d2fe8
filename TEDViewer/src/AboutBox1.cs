using System;
using System.Reflection;
using System.Windows.Forms;

namespace TEDViewer
{
    partial class AboutBox1 : Form
    {
        public AboutBox1()
        {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            String product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
            AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            this.Text = "About " + product;
            this.productLabel.Text = product;
            // The version comes from the assembly name, not from a file version attribute.
            this.versionLabel.Text = "Version " + assembly.GetName().Version.ToString();
            this.copyrightLabel.Text = copyright == null ? "" : copyright.Copyright;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
