/*
 * Every image passed to AddCapture goes into an ArrayList kept in the same order as the list box
 * rows, so a row's index picks its image. AddCapture appends to both and then selects the new row.
 * The SelectedIndexChanged handler then puts that image in the auto-sized picture box, which
 * scrolls inside its panel.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenCapture {
	/// <summary>
	/// The content of the "Screen Captures" tool window: the list of the captures taken, newest
	/// last, and the chosen one shown at full size.
	/// </summary>
	public class Captures : System.Windows.Forms.UserControl {
		private System.Windows.Forms.ListBox lstCaptures;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel pnlCapture;
		private System.Windows.Forms.PictureBox picCapture;

		// the images, in the order of the list
		private ArrayList images = new ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Captures() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.lstCaptures = new System.Windows.Forms.ListBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pnlCapture = new System.Windows.Forms.Panel();
			this.picCapture = new System.Windows.Forms.PictureBox();
			this.pnlCapture.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstCaptures
			// 
			this.lstCaptures.Dock = System.Windows.Forms.DockStyle.Left;
			this.lstCaptures.IntegralHeight = false;
			this.lstCaptures.Name = "lstCaptures";
			this.lstCaptures.Size = new System.Drawing.Size(160, 300);
			this.lstCaptures.TabIndex = 0;
			this.lstCaptures.SelectedIndexChanged += new System.EventHandler(this.lstCaptures_SelectedIndexChanged);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(160, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 300);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// pnlCapture
			// 
			this.pnlCapture.AutoScroll = true;
			this.pnlCapture.Controls.Add(this.picCapture);
			this.pnlCapture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlCapture.Name = "pnlCapture";
			this.pnlCapture.TabIndex = 2;
			// 
			// picCapture
			// 
			this.picCapture.Location = new System.Drawing.Point(0, 0);
			this.picCapture.Name = "picCapture";
			this.picCapture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picCapture.TabIndex = 0;
			this.picCapture.TabStop = false;
			// 
			// Captures
			// 
			this.Controls.Add(this.pnlCapture);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.lstCaptures);
			this.Name = "Captures";
			this.Size = new System.Drawing.Size(480, 300);
			this.pnlCapture.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Adds the capture to the list and shows it.
		/// </summary>
		public void AddCapture(Image img) {
			this.images.Add(img);
			// The number is images.Count after the add, so the first capture reads "Capture 1".
			// Selecting the new row below raises SelectedIndexChanged, which shows the image.
			this.lstCaptures.Items.Add(String.Format("Capture {0} ({1} x {2}) {3:T}", this.images.Count, img.Width, img.Height, DateTime.Now));
			this.lstCaptures.SelectedIndex = this.images.Count - 1;
		}

		private void lstCaptures_SelectedIndexChanged(object sender, System.EventArgs e) {
			// SelectedIndex is -1 while no row is chosen. The image shown last then stays.
			if (this.lstCaptures.SelectedIndex >= 0) {
				this.picCapture.Image = (Image)this.images[this.lstCaptures.SelectedIndex];
			}
		}
	}
}
