using System;
using System.Collections;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	/// <summary>
	/// Remembers which nodes of a tree are expanded and which is selected, by their path, so the
	/// view can be put back after the tree is rebuilt.
	/// </summary>
	public class PersistedTreeState
	{
		private TreeView tree;
		private Hashtable expanded = new Hashtable();
		private string selectedPath = null;

		public PersistedTreeState(TreeView Tree)
		{
			tree = Tree;
			foreach (TreeNode node in TreeViewHelper.GetAllNodes(tree))
				if (node.Nodes.Count > 0)
					expanded[node.FullPath] = node.IsExpanded;
			// Mono can still answer a removed node here, one that is in no tree any more.
			if (tree.SelectedNode != null && tree.SelectedNode.TreeView == tree)
				selectedPath = tree.SelectedNode.FullPath;
		}

		/// <summary>
		/// Expands or collapses each node that was there before as it was, and selects the node
		/// that was selected. Nodes that are new keep their state.
		/// </summary>
		public void Restore()
		{
			foreach (TreeNode node in TreeViewHelper.GetAllNodes(tree))
			{
				string path = node.FullPath;
				if (expanded.ContainsKey(path))
				{
					if ((bool)expanded[path])
						node.Expand();
					else
						node.Collapse();
				}
				if (selectedPath != null && path == selectedPath)
					tree.SelectedNode = node;
			}
		}
	}
}
