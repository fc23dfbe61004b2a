/*
 * Builds a small fixed-size dialog in code that shows the product name and version read from the
 * executing assembly, with an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FeedDownloader.Resources;

namespace FeedDownloader {
    public class AboutBox : Form {
        public AboutBox() {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The cast expects the assembly to carry an AssemblyProductAttribute; its Product
            // string heads the first line of the label.
            var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

            var productLabel = new Label();
            productLabel.AutoSize = true;
            productLabel.Location = new Point(12, 12);
            productLabel.Text = string.Format("{0}\r\nVersion {1}", product.Product, assembly.GetName().Version);

            var okButton = new Button();
            // DialogResult.OK makes a click close the dialog when it is shown with ShowDialog,
            // with no Click handler needed.
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(213, 60);
            okButton.Text = "OK";

            // AcceptButton lets Enter close the dialog the same way.
            this.AcceptButton = okButton;
            this.ClientSize = new Size(300, 95);
            this.Controls.Add(productLabel);
            this.Controls.Add(okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = AppStrings.AboutTitle;
        }
    }
}
