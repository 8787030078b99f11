/*
 * Event argument classes for dragging tree nodes. One carries the node about to be dragged with a
 * Cancel flag a handler can set, one carries the dragged and target nodes with a settable drop
 * effect during drag-over, and one carries the dragged and target nodes for the drop.
 */
namespace RSSReader.Controls
{
	using System.Windows.Forms;

	public class NodeStartDragEventArgs
	{
		private TreeNode node;
		private bool cancel;

		/// <summary>
		/// Cancel starts false, so the drag goes ahead unless a handler sets it.
		/// </summary>
		internal NodeStartDragEventArgs(TreeNode Node)
		{
			node = Node;
			cancel = false;
		}

		public TreeNode Node
		{
			get {return node;}
		}
		public bool Cancel
		{
			get {return cancel;}
			set {cancel = value;}
		}
	}
	
	public class NodeDragOverEventArgs
	{
		private TreeNode dragNode;
		private TreeNode targetNode;
		private DragDropEffects effect;

        public NodeDragOverEventArgs(TreeNode DragNode, TreeNode TargetNode)
        {
            dragNode = DragNode;
            targetNode = TargetNode;
            // Move, Copy and Scroll all start allowed; a handler narrows them by assigning Effect.
            effect = DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll;
        }

		public TreeNode DragNode
		{
			get {return dragNode;}
		}
		public TreeNode TargetNode
		{
			get {return targetNode;}
		}
		public DragDropEffects Effect
		{
			get {return effect;}
			set {effect = value;}
		}
	}

	public class NodeDragDropEventArgs
	{
		private TreeNode dragNode;
		private TreeNode targetNode;

		public NodeDragDropEventArgs(TreeNode DragNode, TreeNode TargetNode)
		{
			dragNode = DragNode;
			targetNode = TargetNode;
		}

		public TreeNode DragNode
		{
			get {return dragNode;}
		}
		public TreeNode TargetNode
		{
			get {return targetNode;}
		}
	}
}
