/*
 * Label that paints its own background as a vertical gradient from StartColor at the top to
 * EndColor at the bottom. It then draws its text twice: offset one pixel down and right in
 * BackColor as a shadow, then in ForeColor on top.
 */
namespace RSSReader
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	// A label control with a gradient background
	public class GradientLabel : System.Windows.Forms.Label
	{
		private Color startColor = Color.FromArgb(102, 153, 204);
		private Color endColor = Color.FromArgb(0, 51, 153);

		public GradientLabel()
		{
			// User painting, double buffering and painting everything in WM_PAINT let OnPaint draw
			// the whole control off-screen with no separate background erase; Selectable false
			// keeps the label from taking focus.
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
			SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
		}

		#region Properties
		public System.Drawing.Color StartColor
		{
			get {return startColor;}
			set {startColor = value;}
		}

		public System.Drawing.Color EndColor
		{
			get {return endColor;}
			set {endColor = value;}
		}
		#endregion

		#region General Methods
		private LinearGradientBrush CreateBackgroundBrush()
		{
			// The gradient runs from y 0 to y Height, so the blend is vertical; the brush is
			// rebuilt on each paint, so a resize is picked up.
			return new LinearGradientBrush(
				new Point(0, 0),
				new Point(0, Height),
				startColor,
				endColor);
		}
		#endregion

		#region Event Handlers
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			using (LinearGradientBrush brush = CreateBackgroundBrush())
			{
				e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
			}

			// determine the size of the text
			SizeF size = new SizeF(Width - 10, Height);
			// The text is measured within the width less 10 and drawn from x 5, leaving 5 pixels
			// each side; for Width 200 the layout width is 190.
			SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font, size);
			RectangleF textBounds = new RectangleF(5, 2, textSize.Width, textSize.Height);
			
			// draw the shadow
			RectangleF shadow = new RectangleF(textBounds.Left+1, textBounds.Top+1, textBounds.Width, textBounds.Height);
			using (Brush brush = new SolidBrush(this.BackColor))
			{
				e.Graphics.DrawString(this.Text, this.Font, brush, shadow);
			}
			
			// draw the text
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				e.Graphics.DrawString(this.Text, this.Font, brush, textBounds);
			}
		}
		#endregion
	}
}
