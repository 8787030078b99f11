/*
 * Three animation states; Show is pinned to zero, and Hide and Wait follow as 1 and 2.
 */
using System.Xml.Schema;
using System.Windows.Forms;
using RSSReader.RSS;
using RSSReader.OPML;
using RSSReader.Controls;
namespace RSSReader
{
	internal enum PopupAnimationState
	{
		Show = 0,
		Hide,
		Wait
	}
}
