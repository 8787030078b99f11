using System;
using System.Drawing;

namespace RSSReader
{
	/// <summary>
	/// Keeps the size of the reader's notification popup and the state of its animation. The
	/// plugin sets the size when it connects and stops the popup when it disconnects.
	/// </summary>
	public class PopupManager
	{
		private static Size formSize = new Size(250, 120);
		private static PopupAnimationState state = PopupAnimationState.Hide;
		private static object syncRoot = new object();

		private PopupManager()
		{
		}

		public static void SetFormSize(Size size)
		{
			lock (syncRoot)
				formSize = size;
		}

		/// <summary>
		/// Ends any animation; the popup stays hidden.
		/// </summary>
		public static void Stop()
		{
			lock (syncRoot)
				state = PopupAnimationState.Hide;
		}
	}
}
