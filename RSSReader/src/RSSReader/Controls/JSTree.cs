/*
 * Extends the WinForms tree view with owner-drawn nodes, a node drag-and-drop protocol and
 * buffered painting. Nodes implementing IOwnerDrawNode supply their own bounds and drawing, and
 * GetNodeAt and OnPaint use those bounds instead of the native ones. A drag starts in OnItemDrag,
 * where NodeStartDrag may cancel it. OnDragOver then asks NodeDragOver for the effect on each
 * hovered node, and OnGiveFeedback moves a semi-transparent floating form that shows the node
 * image. OnDragDrop raises NodeDragDrop with the node pressed in OnMouseDown and the last
 * highlighted target. WndProc paints through an off-screen bitmap that OnResize keeps at client
 * size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RSSReader.Controls
{
	[DesignerAttribute("System.Windows.Forms.Design.TreeViewDesigner, System.Design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), DefaultProperty("Nodes"), DefaultEvent("AfterSelect")]
	public class JSTree : System.Windows.Forms.TreeView
	{
		public delegate void NodeStartDragEventHandler(object sender, NodeStartDragEventArgs e);
		public delegate void NodeDragOverEventHandler(object sender, NodeDragOverEventArgs e);
		public delegate void NodeDragDropEventHandler(object sender, NodeDragDropEventArgs e);

		/// <summary>
		/// Backing fields for the custom event accessors; each is null when no handler is attached,
		/// and every raise site checks for that.
		/// </summary>
		NodeStartDragEventHandler nodeStartDrag;
		NodeDragOverEventHandler nodeDragOverHandler;
		NodeDragDropEventHandler nodeDragDropHandler;

		public event NodeStartDragEventHandler NodeStartDrag
		{
			add { this.nodeStartDrag += value; }
			remove { this.nodeStartDrag -= value; }
		}
		public event NodeDragOverEventHandler NodeDragOver
		{
			add { this.nodeDragOverHandler += value; }
			remove { this.nodeDragOverHandler -= value; }
		}
		public event NodeDragDropEventHandler NodeDragDrop
		{
			add { this.nodeDragDropHandler += value; }
			remove { this.nodeDragDropHandler -= value; }
		}

		/// <summary>
		/// Off-screen paint buffer and its Graphics, recreated in OnResize and filled by WndProc on
		/// WM_PAINT.
		/// </summary>
		Bitmap bitmapInternal;
		Graphics graphicsInternal;
		/// <summary>
		/// Borderless, semi-transparent window that follows the cursor during a drag and shows
		/// dragImage through dragPicture.
		/// </summary>
		Form dragForm;
		PictureBox dragPicture;
		/// <summary>
		/// Node under the last mouse press; the drag events report it as the dragged node.
		/// </summary>
		TreeNode contextNode;
		System.Drawing.Image dragImage;
		bool inDrag;
		/// <summary>
		/// Node currently recoloured as the drop target; its colours from before recolouring are
		/// held in dragLastBackground and dragLastForeground.
		/// </summary>
		TreeNode dragHilite;
		
		Color dragLastBackground;
		Color dragLastForeground;

		// Imports from User32.dll
		[DllImport("User32.dll")]
		public static extern int GetUpdateRect(System.IntPtr hwnd, ref RECT rect, bool erase);
		[DllImport("User32.dll", SetLastError=true)]
		public static extern bool GetWindowRect(System.IntPtr handle, ref RECT rect);

		[DllImport("User32.dll")]
		public static extern System.IntPtr BeginPaint(System.IntPtr hWnd,
			ref PAINTSTRUCT paintStruct);

		[DllImport("User32.dll")]
		public static extern bool EndPaint(System.IntPtr hWnd,
			ref PAINTSTRUCT paintStruct);

		/// <summary>
		/// Field order matches the native RECT because it is passed by reference to GetUpdateRect
		/// and GetWindowRect.
		/// </summary>
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Mirrors the native PAINTSTRUCT so BeginPaint can fill it; the eight reserved ints pad it
		/// to the native size.
		/// </summary>
		public struct PAINTSTRUCT
		{
			public System.IntPtr hdc;
			public int fErase;
			public RECT rcPaint;
			public int fRestore;
			public int fIncUpdate;

			public int Reserved1;
			public int Reserved2;
			public int Reserved3;
			public int Reserved4;
			public int Reserved5;
			public int Reserved6;
			public int Reserved7;
			public int Reserved8;
		}

		public JSTree() : base()
		{
			contextNode = null;
			dragImage = null;
			inDrag = false;
			dragHilite = null;

			this.SetStyle(ControlStyles.DoubleBuffer, true);

			// The drag form is built once and reused for every drag, and only OnGiveFeedback shows
			// it.
			dragForm = new Form();
			dragForm.BackColor = Color.White;
			dragForm.AllowDrop = false;
			dragForm.ShowInTaskbar = false;
			dragForm.Opacity = 0.45;
			dragForm.ControlBox = false;
			// A zero size and a location at the right edge of the primary work area keep the form
			// out of view until the first drag feedback sizes and moves it.
			dragForm.Size = new Size(0, 0);
			dragForm.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width, 0);
			dragForm.FormBorderStyle = FormBorderStyle.None;
			// Takes the tree's background colour as it is at construction; a later BackColor
			// change does not update the key.
			dragForm.TransparencyKey = BackColor;

			dragPicture = new PictureBox();
			// AutoSize gives the picture box the image's size, which OnGiveFeedback then copies to
			// the form.
			dragPicture.SizeMode = PictureBoxSizeMode.AutoSize;
			dragPicture.Dock = System.Windows.Forms.DockStyle.Fill;

			dragForm.Controls.Add(dragPicture);
		}

		private void DisposeInternal()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			  DisposeInternal();
			
			base.Dispose(disposing);
		}

		[Browsable(false)]
		public System.Windows.Forms.TreeNode ContextNode
		{
			get { return contextNode; }
		}

		public TreeNode GetNodeAt(int x, int y)
		{
			return GetNodeAt(new Point(x, y));
		}

		/// <summary>
		/// Walks visible nodes from TopNode downward, testing NodeBounds for owner-drawn nodes and
		/// Bounds for the rest, and returns the first hit or null.
		/// </summary>
		public TreeNode GetNodeAt(Point pt)
		{
			TreeNode test = TopNode;
			while (test != null && test.IsVisible) {
				if (test.IsVisible) {
					if (test is IOwnerDrawNode) {
						if (((IOwnerDrawNode)test).NodeBounds.Contains(pt))
							return test;
					} else if (test.Bounds.Contains(pt))
							return test;
				}
				test = test.NextVisibleNode;
			}
			return null;
		}

		void EndDrag()
		{
			if (!inDrag)
				return;

			inDrag = false;
			SetDragHighlight(null);
			dragForm.Visible = false;
		}

		/// <summary>
		/// Handlers can set Cancel on the event args to veto the drag before any image is built.
		/// </summary>
		protected override void OnItemDrag(System.Windows.Forms.ItemDragEventArgs e)
		{
			if (!(e.Item is TreeNode))
				return;

			NodeStartDragEventArgs ev = new NodeStartDragEventArgs((TreeNode)e.Item);
			if (nodeStartDrag != null)
				nodeStartDrag(this, ev);

			if (ev.Cancel)
				return;

			dragImage = GetDragImage((TreeNode)e.Item);

			// inDrag is set before DoDragDrop because that call blocks for the whole drag, while
			// OnDragOver, OnGiveFeedback and OnDragDrop run.
			inDrag = true;
			DoDragDrop(e.Item, DragDropEffects.Move);
			dragHilite = null;
		}

		/// <summary>
		/// Restores the saved colours but leaves dragHilite set, so SetDragHighlight still knows
		/// which node was last marked.
		/// </summary>
		void RestoreDragHighlight()
		{
			if (dragHilite == null)
				return;

			dragHilite.BackColor = dragLastBackground;
			dragHilite.ForeColor = dragLastForeground;
		}

		/// <summary>
		/// Marking the same node again returns early, so its changed colours are not saved as the
		/// originals.
		/// </summary>
		void SetDragHighlight(TreeNode target)
		{
			if (dragHilite != null && dragHilite != target)
				RestoreDragHighlight();

			if (dragHilite == target)
				return;

			dragHilite = target;
			if (target != null)
			{
				// An empty node colour means the node inherits the tree's, so the tree's colour is
				// saved instead, and restoring it gives the same look.
				dragLastBackground = target.BackColor != Color.Empty ? target.BackColor : BackColor;
				dragLastForeground = target.ForeColor != Color.Empty ? target.ForeColor : ForeColor;
				target.BackColor = System.Drawing.SystemColors.InactiveCaption;
				target.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			}
		}

		/// <summary>
		/// Climbs from PossibleChild through Parent links. It returns true when both are the same
		/// node, and also when PossibleParent is null, because the climb then ends at null.
		/// </summary>
		bool IsNodeChildOf(TreeNode PossibleParent, TreeNode PossibleChild)
		{
			while (PossibleChild != null && PossibleChild != PossibleParent)
				PossibleChild = PossibleChild.Parent;

			return PossibleChild == PossibleParent;
		}

		protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
		{
			if (!inDrag)
				return;

			Point pt = PointToClient(new Point(e.X, e.Y));
			TreeNode test = GetNodeAt(pt);
			// A drop onto the dragged node or any of its descendants is refused with None.
			// Otherwise the effect is whatever the NodeDragOver args hold after any handler has
			// run.
			if (test != null && !IsNodeChildOf(contextNode, test)) {
				NodeDragOverEventArgs ev = new NodeDragOverEventArgs(contextNode, test);
				if (nodeDragOverHandler != null)
					nodeDragOverHandler(this, ev);
				e.Effect = ev.Effect;
				
			} else
				e.Effect = DragDropEffects.None;

			// The highlight follows the hovered node even where the drop is refused.
			SetDragHighlight(test);
		}

		/// <summary>
		/// Leaving the control hides the image and restores the colours, but inDrag stays true, so
		/// the feedback resumes on re-entry.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			RestoreDragHighlight();
			dragForm.Visible = false;
		}

		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs e)
		{
			// The target is read before EndDrag clears dragHilite, and NodeDragDrop is raised only
			// when some node was highlighted.
			TreeNode target = dragHilite;
			base.OnDragDrop(e);
			RestoreDragHighlight();
			EndDrag();
			
			if (target != null && nodeDragDropHandler != null)
				nodeDragDropHandler(this, new NodeDragDropEventArgs(contextNode, target));
		}

		/// <summary>
		/// Runs repeatedly during DoDragDrop. The image is shown the first time the cursor is
		/// inside the client area and then kept offset from the cursor.
		/// </summary>
		protected override void OnGiveFeedback(System.Windows.Forms.GiveFeedbackEventArgs e)
		{
			if (!inDrag)
				return;

			if (!dragForm.Visible && dragImage != null)
			{
				if (ClientRectangle.Contains(PointToClient(Cursor.Position)))
				{
					dragPicture.Image = dragImage;
					dragForm.TopMost = true;
					dragForm.Visible = true;
					dragForm.Width = dragPicture.Width;
					dragForm.Height = dragPicture.Height;
					Focus();
				}
			}

			// fancy footwork to move the drag picture along with the cursor
			Point floater = Cursor.Position; 
			// Cursor at (300,200) puts the form at (310,195), beside the hot spot rather than
			// under it.
			floater.Offset(+10, -5);

			if (ClientRectangle.Contains(PointToClient(Cursor.Position)))
				dragForm.Location = floater;
			else {
				dragForm.Visible = false;
				// Outside the client area the image is hidden and only the base drag-leave runs,
				// without the override's colour restore.
				base.OnDragLeave(EventArgs.Empty);
				return;
			}

			// scroll the treeview
			Point pt = PointToClient(Cursor.Position);
			// Auto-scrolls near the edges. With ItemHeight 16 and a client height of 200, a y of
			// 184 or more reveals the node after the one under the cursor, and a y of 16 or less
			// reveals the node above TopNode.
			if (pt.Y >= ClientRectangle.Height-ItemHeight)
			{
				TreeNode test = base.GetNodeAt(pt);
				if (test != null && test.NextVisibleNode != null)
					test.NextVisibleNode.EnsureVisible();
			} else if (pt.Y <= ItemHeight) {
				if (TopNode.PrevVisibleNode != null)
					TopNode.PrevVisibleNode.EnsureVisible();
			}
		}

		/// <summary>
		/// Owner-drawn nodes get a rendered snapshot and other nodes their ImageList icon; with
		/// neither the result is null and no floating image appears. Images wider than 255 pixels
		/// keep only their left 255 columns.
		/// </summary>
		private Image GetDragImage(TreeNode node)
		{
			Image ret = null;

			if (node is IOwnerDrawNode)
				ret = GetCustomDragImage((IOwnerDrawNode)node);
			else if (ImageList != null && node.ImageIndex >= 0)
				ret = ImageList.Images[node.ImageIndex];
			
			if (ret != null && ret.Width > 255)
				ret = ClipImage(ret, new Rectangle(0, 0, 255, ret.Height));

			return ret;
		}

		/// <summary>
		/// Renders the node at its on-screen position on a client-sized bitmap, adds its icon 5
		/// pixels to the left, and cuts out both. NodeBounds (40,32,100,16) with a 16-pixel icon
		/// gives (19,32,121,16).
		/// </summary>
		private Image GetCustomDragImage(IOwnerDrawNode node)
		{
			Rectangle rect = ClientRectangle;

			Bitmap bmp = new Bitmap(rect.Width, rect.Height);
			// Drawn into directly: Clear below paints every pixel, so no native bitmap handle,
			// which nothing would release, is made for a white start.
			Image retimg = bmp;

			Graphics gr = Graphics.FromImage(retimg);
			gr.Clear(BackColor);
			node.OnPaint(false, new PaintEventArgs(gr, node.NodeBounds));
			Rectangle ret = node.NodeBounds;

			if (ImageList != null && ((TreeNode)node).ImageIndex >= 0)
			{
				Image img = ImageList.Images[((TreeNode)node).ImageIndex];
				gr.DrawImage(img, node.NodeBounds.Left-img.Width-5, node.NodeBounds.Top, img.Width, img.Height);
				ret = new Rectangle(node.NodeBounds.Left-img.Width-5, node.NodeBounds.Top,
					node.NodeBounds.Width+img.Width+5, node.NodeBounds.Height);
			}

			Image clip = ClipImage(retimg, ret);
			gr.Dispose();
			retimg.Dispose();
			return clip;
		}

		/// <summary>
		/// Returns a new image of the part of ClipRect that lies inside the client area; the input
		/// image is not disposed.
		/// </summary>
		private Image ClipImage(Image img, Rectangle ClipRect)
		{
			ClipRect.Intersect(ClientRectangle);

			Bitmap imgClip = new Bitmap(img);
			Image retimg = imgClip.Clone(ClipRect, img.PixelFormat);
			imgClip.Dispose();

			return retimg;
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// During DoDragDrop the control does not get ordinary mouse moves, so a mouse move
			// here means the drag has already finished and its state can be cleared. Mono sends
			// one between the button release and the drop, so there the drop ends the drag.
			if (inDrag && Type.GetType("Mono.Runtime") == null)
				EndDrag();
			base.OnMouseMove(e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			TreeNode test;
			test = GetNodeAt(new Point(e.X, e.Y));
			contextNode = test;

			if (test != null)
				SelectedNode = test;

			base.OnMouseDown(e);
		}

		protected override void OnResize(System.EventArgs e)
		{
			// The off-screen buffer must match the client size, because WM_PAINT copies it to the
			// screen at 0,0. The previous buffer is released first.
			if (graphicsInternal != null)
				graphicsInternal.Dispose();
			if (bitmapInternal != null)
				bitmapInternal.Dispose();
			bitmapInternal = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
			graphicsInternal = System.Drawing.Graphics.FromImage(bitmapInternal);

			base.OnResize(e);
		}

		/// <summary>
		/// Swallows background erase, invalidates the whole client area on scrolling so owner-drawn
		/// nodes repaint, and performs WM_PAINT through the off-screen buffer.
		/// </summary>
		protected override void WndProc(ref Message message)
		{
			switch (message.Msg)
			{
				case 0x14 :	// WM_ERASEBKGND
							// Ignore
							return;

				case 0x0114 : // WM_HSCROLL
				case 0x0115 : // WM_VSCROLL
							Invalidate(ClientRectangle, true);
							break;

				case 0x000f :	// WM_PAINT

							// Mono has no user32 paint calls; its own paint path draws the tree
							// and then calls OnPaint, which draws the owner-drawn nodes on top.
							if (Type.GetType("Mono.Runtime") != null)
								break;

							// Get the update rect
							RECT rcUpdate = new RECT();
							// Zero means an empty update region, so the message goes to the base
							// handler.
							if (GetUpdateRect(message.HWnd, ref rcUpdate, false) == 0)
							{
								break;
							}

							// Start painting
							PAINTSTRUCT ps = new PAINTSTRUCT();

							System.IntPtr hdc = BeginPaint(message.HWnd, ref ps);
							System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(hdc);

							try
							{
								// Get graphics to internal bitmap
								System.IntPtr internalHDC = graphicsInternal.GetHdc();
								// WM_PRINT makes the native tree draw itself into the buffer, then
								// OnPaint draws owner-drawn nodes over it before the buffer is
								// copied to the window.
								Message m = Message.Create(this.Handle, 0x0318, internalHDC, System.IntPtr.Zero); // WM_PRINT
								this.DefWndProc(ref m);
								graphicsInternal.ReleaseHdc(internalHDC);

								Rectangle update = Rectangle.FromLTRB(rcUpdate.left, rcUpdate.top, rcUpdate.right, rcUpdate.bottom);
								OnPaint(new PaintEventArgs(graphicsInternal, update));

								// Blit to the screen
								g.DrawImage(bitmapInternal, 0, 0);
							} 
							finally
							{
								g.Dispose();
							}

							// Ends the paint started by BeginPaint; returning skips the base
							// handler, which would paint again.
							EndPaint(message.HWnd, ref ps);
							return;
			}

			base.WndProc(ref message);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Only the vertical span of the clip is used, and the rectangle spans the full width
			// so any node in those rows matches.
			Rectangle outrect = new Rectangle(0, e.ClipRectangle.Top, ClientRectangle.Width, e.ClipRectangle.Height);
			// Counts one row more than fit in the height, to cover a partly shown last row; Height
			// 200 and ItemHeight 16 give 13.
			int lines = (Height / ItemHeight) + 1;

			TreeNode test = TopNode;
			for (int i = 0; i < lines && test != null; test = test.NextVisibleNode, i++)
			{
				// paint test
				if (test is IOwnerDrawNode &&
					outrect.IntersectsWith(((IOwnerDrawNode)test).NodeBounds))
				{
					((IOwnerDrawNode)test).OnPaint(test == SelectedNode, e);
				}
			}
		}
	}
}
