using System;
using System.Windows.Forms;

namespace IxdaNix
{
	/// <summary>
	/// The base of every page shown by the Preferences dialog (PropertyPageUI).  A page is
	/// registered with the PropertyPageManager and shown under "Section / Heading".
	/// </summary>
	public abstract class PropertyPageBase : UserControl
	{
		public abstract string ID { get; }

		public abstract string Section { get; }

		public abstract string Heading { get; }

		public abstract void LoadSettings(IProperties settings);

		public abstract void SaveSettings(IProperties settings);
	}

	/// <summary>
	/// The images of the Preferences dialog tree, in the order of its image list.
	/// </summary>
	internal enum icons
	{
		FolderClosed,
		FolderOpen,
		PageIcon,
		SelectedPageIcon
	}
}
