/*
 * Draws label text with a one-pixel drop shadow: the text is painted in ShadowColor offset down
 * and right, then in ForeColor at the top-left, anti-aliased and double-buffered.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RSSReader
{
	public class Label3D : System.Windows.Forms.Label
	{
		private Color shadowColor = Color.FromArgb(0x00, 0x33, 0x99);

		public Label3D() : base()
		{
			// UserPaint with AllPaintingInWmPaint routes all drawing through OnPaint;
			// SupportsTransparentBackColor permits a Transparent BackColor.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, false);

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		public Color ShadowColor
		{
			get { return shadowColor; }
			set { shadowColor = value; }
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			// With a transparent BackColor the clear is skipped, so the parent's background shows
			// through.
			if (BackColor != Color.Transparent)
				e.Graphics.Clear(BackColor);

			// Text is wrapped to the control size and always drawn from the top-left corner.
			SizeF TextBoundingBox = new SizeF(Width, Height);
			SizeF TextMeasured = e.Graphics.MeasureString(Text, Font, TextBoundingBox);

			System.Drawing.RectangleF rect = new RectangleF(0.0F, 0.0F, TextMeasured.Width, TextMeasured.Height);
			// The shadow is the same size, one pixel right and down, and is drawn first so the
			// main text covers most of it.
			System.Drawing.RectangleF rect2 = new RectangleF(rect.Left+1, rect.Top+1, rect.Width, rect.Height);
			
			using (Brush b = new SolidBrush(ShadowColor))
			{
				e.Graphics.DrawString( Text, Font, b, rect2);
			}
			
			using (Brush b = new SolidBrush(ForeColor)) 
			{
				e.Graphics.DrawString( Text, Font, b, rect);
			}
		}    
	}
}
