using System;
using EnvDTE;
using IxdaNix;
using IxdaNix.UserInput;
using IxdaNix.PluginInterface;

namespace IxdaNix.CodeLibrary
{
	/// <summary>
	/// Plugin that binds Ctrl+Enter and Ctrl+Insert to insert the Code Library template whose
	/// keyword is the word just before the cursor.
	/// </summary>
	public class UserTemplates : IIxdaNixPlugin
	{
		private const string SHARPINSERT_DESCRIPTION = "Extends the 'IxdaNix Source Code Library' plugin and enhances " +
			"developer productivity by allowing easy insertion of items from the Code Library into the current " +
			"source code document using the 'Keyword' assigned to Code Library items.  When the user enters the " +
			"assigned keyword followed by the CTRL-Enter key combination, the source code for that item will be inserted " +
			"into the current cursor location.";

		private IxdaNix.UserInput.KeyDefinition shortcutKey;
		private IxdaNix.UserInput.KeyDefinition shortcutKeyAlternate;

		#region IIxdaNixPlugin Members
		/// <summary>
		/// Returns a string that uniquely identifies the plugin.
		/// </summary>
		public string ID
		{
			get {return "AEF12934-22AD-404b-A1ED-BD98FA33257C";}
		}
		/// <summary>
		/// This should contain a unique (or comparable) name of the library that all users 
		/// will recognize.
		/// </summary>
		public string Name
		{
			get {return "SharpInsert Code Library Extension";}
		}
		/// <summary>
		/// This should contain a short description of the plugin that describes the functions performed by the plugin.
		/// </summary>
		public string Description
		{
			get {return SHARPINSERT_DESCRIPTION;}
		}
		/// <summary>
		/// Called when the Add-in is connected to Visual Studio.NET, handles registering
		///  the shortcut keys used to insert templates.
		/// </summary>
		public void OnConnect()
		{
			shortcutKey = new KeyDefinition(System.Windows.Forms.Keys.Enter, false, true, false);
			ShortcutKeyHandler.GetInstance().Add(shortcutKey, new ShortcutKeyEventHandler(this.KeyEventHandler));
			shortcutKeyAlternate = new KeyDefinition(System.Windows.Forms.Keys.Insert, false, true, false);
			ShortcutKeyHandler.GetInstance().Add(shortcutKeyAlternate, new ShortcutKeyEventHandler(this.KeyEventHandler));
		}
		/// <summary>
		/// Called when the Add-in is disconnected from Visual Studio.NET, handles 
		///  removing the shortcut keys that were registered.
		/// </summary>
		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			// Removes the same KeyDefinition instances that OnConnect added.
			ShortcutKeyHandler.GetInstance().Remove(this.shortcutKey);
			ShortcutKeyHandler.GetInstance().Remove(this.shortcutKeyAlternate);
		}
		#endregion


		/// <summary>
		/// Any lookup failure counts as no template, so the key press only writes to the output
		/// window instead of raising an error.
		/// </summary>
		private string RetrieveTemplate(string keyword)
		{
			string raw = null;
			try 
			{ 
				raw = CodeLibrary.GetKeywordCode(keyword);
			}
			catch {}
			// GetKeywordCode gives "" for a keyword without code, which is no template either.
			if (raw == null || raw == "") return null;
			return raw;
		}

		private void KeyEventHandler(KeyDefinition key)
		{
			TextSelection sel = null;
			try 
			{
				Document document = Globals.Application.ActiveDocument;
				if (document == null) return;
				sel = (TextSelection)document.Selection;
				if (sel == null) return;
				// Only a bare caret triggers insertion. When text is selected, this handler does
				// nothing.
				if (!sel.IsEmpty) return;
			}
			catch {return;}
			// ep1 steps back one word from the caret and ep2 forward one word from there, so the
			// pair spans the word just typed. Trim drops the whitespace around it.
			EditPoint ep1 = sel.TopPoint.CreateEditPoint();
			ep1.WordLeft(1);
			EditPoint ep2 = ep1.CreateEditPoint();
			ep2.WordRight(1);
			string keyword = ep1.GetText(ep2).Trim();
			Globals.OutputWindow.WriteLine("Retrieving CodeLibrary template for keyword '" + keyword + "'");
			string text = this.RetrieveTemplate(keyword);
			if (text == null) 
			{
				Globals.OutputWindow.WriteLine("\tNo CodeLibrary template defined for keyword '" + keyword + "'");
				return;
			}
			Globals.OutputWindow.WriteLine("\tInserting CodeLibrary template for keyword '" + keyword + "'");

			// Selecting the keyword span before inserting makes the template replace the keyword
			// instead of following it.
			sel.MoveToPoint(ep1, false);
			sel.MoveToPoint(ep2, true);
			CodeLibrary.InsertTemplate(new DOM.TextSelection(sel), text);
		}
	}
}
