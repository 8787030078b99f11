using System;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	/// <summary>
	/// The root of the subscriptions tree. It stands for the subscription file itself, so its Tag
	/// stays null.
	/// </summary>
	public class MyFeedsNode : TreeNode
	{
		public MyFeedsNode()
		{
		}
	}
}
