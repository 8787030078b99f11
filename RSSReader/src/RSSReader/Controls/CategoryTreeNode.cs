using System;
using RSSReader.OPML;

namespace RSSReader.Controls
{
	/// <summary>
	/// A category of the subscription file in the tree.
	/// </summary>
	public class CategoryTreeNode : OPMLTreeNode
	{
		internal CategoryTreeNode(OPMLCategoryNode Category) : base(Category)
		{
		}

		public OPMLCategoryNode Category
		{
			get{ return (OPMLCategoryNode)Tag; }
		}
	}
}
