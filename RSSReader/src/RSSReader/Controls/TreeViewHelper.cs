using System;
using System.Collections;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	public class TreeViewHelper
	{
		private TreeViewHelper()
		{
		}

		/// <summary>
		/// Every node of the tree, each parent before its children, in tree order.
		/// </summary>
		public static ArrayList GetAllNodes(TreeView Tree)
		{
			ArrayList nodes = new ArrayList();
			AddNodes(nodes, Tree.Nodes);
			return nodes;
		}

		private static void AddNodes(ArrayList Result, TreeNodeCollection Nodes)
		{
			foreach (TreeNode node in Nodes)
			{
				Result.Add(node);
				AddNodes(Result, node.Nodes);
			}
		}
	}
}
