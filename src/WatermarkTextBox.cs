/*
 * Shows gray hint text as a child label over an empty text box, and hides it while the box has
 * focus or holds text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FeedDownloader {
    public class WatermarkTextBox : TextBox {
        private Label watermark = new Label();

        public WatermarkTextBox() {
            this.watermark.AutoSize = true;
            // Placed one pixel in from the corner, with the window background color so that it
            // blends into the box.
            this.watermark.Location = new Point(1, 1);
            this.watermark.ForeColor = Color.Gray;
            this.watermark.BackColor = SystemColors.Window;
            this.watermark.Cursor = Cursors.IBeam;
            this.watermark.Click += this.WatermarkClick;
            this.Controls.Add(this.watermark);
        }

        public string WatermarkText {
            get { return this.watermark.Text; }
            set { this.watermark.Text = value; }
        }

        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            // Covers text set in code as well as typed text; a cleared box shows the hint again
            // only when it is unfocused.
            this.watermark.Visible = this.TextLength == 0 && !this.Focused;
        }

        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            this.watermark.Visible = false;
        }

        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            this.watermark.Visible = this.TextLength == 0;
        }

        /// <summary>
        /// Clicks land on the label, which covers part of the box, so the label passes focus on to
        /// the box.
        /// </summary>
        private void WatermarkClick(object sender, EventArgs e) {
            this.Focus();
        }
    }
}
