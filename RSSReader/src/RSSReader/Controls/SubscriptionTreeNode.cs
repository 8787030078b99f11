using System;
using System.Drawing;
using System.Windows.Forms;
using RSSReader.OPML;
using RSSReader.RSS;

namespace RSSReader.Controls
{
	/// <summary>
	/// A subscribed feed in the tree. Its label shows the number of unread items in bold when
	/// there are any; the counts come from the cached copy of the feed.
	/// </summary>
	public class SubscriptionTreeNode : OPMLTreeNode
	{
		private int unreadMessageCount = 0;
		private bool hasFollowUpItems = false;

		internal SubscriptionTreeNode(OPMLItemNode Subscription) : base(Subscription)
		{
			RefreshNode(FeedManager.GetCachedFeed(Subscription.XmlUrl));
		}

		public OPMLItemNode Subscription
		{
			get{ return (OPMLItemNode)Tag; }
		}

		public int UnreadMessageCount
		{
			get{ return unreadMessageCount; }
		}

		public bool HasFollowUpItems
		{
			get{ return hasFollowUpItems; }
		}

		/// <summary>
		/// Counts the unread and follow-up items of the feed, deleted items left out, and
		/// repaints the node. A null feed (none cached) counts nothing.
		/// </summary>
		public void RefreshNode(RSSFeed Feed)
		{
			int unread = 0;
			bool followUp = false;
			if (Feed != null)
			{
				foreach (RSSItem item in Feed.Items)
				{
					if (item.Deleted)
						continue;
					if (!item.MarkedAsRead)
						unread++;
					if (item.MarkedForFollowUp)
						followUp = true;
				}
			}
			unreadMessageCount = unread;
			hasFollowUpItems = followUp;

			if (TreeView != null)
				TreeView.Invalidate();
		}

		protected override string Label
		{
			get
			{
				if (unreadMessageCount > 0)
					return Text + " (" + unreadMessageCount + ")";
				return Text;
			}
		}

		protected override Font LabelFont
		{
			get
			{
				if (unreadMessageCount > 0)
					return SubscriptionExplorer.NodeBoldFont;
				return SubscriptionExplorer.NodeDefaultFont;
			}
		}
	}
}
