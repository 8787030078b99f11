using System;
using System.Drawing;
using System.Windows.Forms;
using RSSReader.OPML;

namespace RSSReader.Controls
{
	/// <summary>
	/// A tree node for an entry of the subscription file; Tag holds the OPMLNode. The node paints
	/// its own label through JSTree's owner-draw path, so the label can change font and carry
	/// more than the node's Text.
	/// </summary>
	public abstract class OPMLTreeNode : TreeNode, IOwnerDrawNode
	{
		protected OPMLTreeNode(OPMLNode Node) : base(Node.Title)
		{
			Tag = Node;
		}

		/// <summary>
		/// A category node for a category, a subscription node for a feed.
		/// </summary>
		public static OPMLTreeNode Create(OPMLNode Node)
		{
			if (Node is OPMLCategoryNode)
				return new CategoryTreeNode((OPMLCategoryNode)Node);
			return new SubscriptionTreeNode((OPMLItemNode)Node);
		}

		/// <summary>
		/// The text painted for the node.
		/// </summary>
		protected virtual string Label
		{
			get{ return Text; }
		}

		/// <summary>
		/// The font the label is painted with.
		/// </summary>
		protected virtual Font LabelFont
		{
			get{ return SubscriptionExplorer.NodeDefaultFont; }
		}

		#region IOwnerDrawNode Members

		/// <summary>
		/// The node's own bounds, widened to the painted label when that is wider.
		/// </summary>
		public Rectangle NodeBounds
		{
			get
			{
				Rectangle bounds = Bounds;
				Size size = TextRenderer.MeasureText(Label, LabelFont);
				return new Rectangle(bounds.Left, bounds.Top, Math.Max(bounds.Width, size.Width + 2), bounds.Height);
			}
		}

		/// <summary>
		/// Paints the label over what the tree drew for the node: highlighted when selected,
		/// otherwise in the node's colours (which JSTree changes to mark a drop target) or the
		/// tree's.
		/// </summary>
		public void OnPaint(bool IsSelected, PaintEventArgs e)
		{
			TreeView tree = TreeView;
			Color back;
			Color fore;
			if (IsSelected)
			{
				back = SystemColors.Highlight;
				fore = SystemColors.HighlightText;
			}
			else
			{
				back = BackColor != Color.Empty ? BackColor : (tree != null ? tree.BackColor : SystemColors.Window);
				fore = ForeColor != Color.Empty ? ForeColor : (tree != null ? tree.ForeColor : SystemColors.WindowText);
			}

			Rectangle bounds = NodeBounds;
			using (SolidBrush brush = new SolidBrush(back))
				e.Graphics.FillRectangle(brush, bounds);
			TextRenderer.DrawText(e.Graphics, Label, LabelFont, bounds, fore,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
		}

		#endregion
	}
}
