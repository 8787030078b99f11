/*
 * Exposes the IDE's command window through one shared wrapper that the first GetInstance call
 * builds and later calls return unchanged. The constructor finds the window by kind, hands it to
 * InitializeWindow, and keeps its typed command-window object, which every other member uses.
 */
using System;
using IxdaNix.DOM;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for CommandWindow.
	/// </summary>
	public class CommandWindow : Window
	{
		private static CommandWindow		instance;

		private EnvDTE.CommandWindow		command;

		private CommandWindow()
		{
			EnvDTE.Window window = Globals.Application.Windows.Item(EnvDTE.Constants.vsWindowKindCommandWindow);

			InitializeWindow(window);
			command = (EnvDTE.CommandWindow)window.Object;
		}

		public static CommandWindow GetInstance()
		{
			if (instance == null)
			{
				instance = new CommandWindow();
			}

			return instance;
		}

		public Window Parent
		{
			get
			{
				// Any exception here is swallowed, so callers get null both when there is no
				// parent and when the lookup fails.
				try
				{
					EnvDTE.Window parent = command.Parent;

					if (parent != null)
					{
						return Window.GetInstance(parent);
					}
				}
				catch {}
				return null;
			}
		}

		public TextDocument TextDocument
		{
			get
			{
				try
				{
					// As with Parent, a failure or a missing document gives null rather than an
					// exception.
					EnvDTE.TextDocument doc = command.TextDocument;

					if (doc != null)
					{
						return TextDocument.GetInstance(doc);
					}
				}
				catch {}
				return null;
			}
		}


		public void Clear()
		{
			command.Clear();
		}

		public void OutputString(string Text)
		{
			command.OutputString(Text);
		}

		public void SendInput(string Command, bool Execute)
		{
			command.SendInput(Command, Execute);
		}
	}
}
