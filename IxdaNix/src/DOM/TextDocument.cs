/*
 * Wraps IDE text documents so that each underlying EnvDTE.TextDocument maps to one wrapper, held
 * in a static table keyed by that object. Creating a wrapper subscribes it to the IDE's
 * line-change notifications for its document, and each notification is re-raised as LineChanged
 * with LineChangedEventArgs. Dispose removes the table entry, and most members forward to the
 * wrapped document or its parent Document wrapper.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	public partial class TextDocument
	{
		#region Static
		/// <summary>
		/// Maps each wrapped EnvDTE.TextDocument to its wrapper and is shared by every caller of
		/// GetInstance.
		/// </summary>
		private static Hashtable instances = new Hashtable();
		
		/// <summary>
		/// On a lookup miss it creates the wrapper, which subscribes to events in its constructor,
		/// and then records it, so later calls with the same object return that wrapper.
		/// </summary>
		internal static TextDocument GetInstance(EnvDTE.TextDocument TextDocument)
		{
			TextDocument textDocument = (TextDocument)instances[TextDocument];

			if (textDocument == null)
			{
				textDocument = new TextDocument(TextDocument);
				TrackInstance(textDocument);
			}

			return textDocument;
		}

		/// <summary>
		/// Skips an object already present, because Hashtable.Add throws on a duplicate key.
		/// </summary>
		private static void TrackInstance(TextDocument TextDocument)
		{
			if (!instances.ContainsKey(TextDocument.document))
			{
				instances.Add(TextDocument.document, TextDocument);
			}
		}

		private static void RemoveInstance(TextDocument TextDocument)
		{
			if (instances.ContainsKey(TextDocument.document))
			{
				instances.Remove(TextDocument.document);
			}
		}
		#endregion

		private EnvDTE.TextDocument document;

		#region Constructors
		private TextDocument()
		{
		}

		private TextDocument(EnvDTE.TextDocument document)
		{
			this.document = document;
			// The events object is fetched for this document only and kept in a field; the handler
			// reaches subscribers through LineChangedEvent.
			events = Globals.Application.Events.get_TextEditorEvents(document);
			events.LineChanged += new _dispTextEditorEvents_LineChangedEventHandler(Document_LineChanged);
		}
		#endregion

		#region Properties
		internal bool IsDisposed
		{
			get
			{
				return (document == null);
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// RemoveInstance runs before document is cleared because it uses document as the table
		/// key; in the reverse order the lookup would use a null key, which Hashtable rejects. A
		/// second call does nothing because IsDisposed is then true.
		/// </summary>
		internal void Dispose()
		{
			if (!IsDisposed)
			{
				RemoveInstance(this);

				events = null;
				document = null;
			}
		}

		~TextDocument()
		{
			Dispose();
		}
		#endregion

		#region Object
		public object Object
		{
			get { return document; }
		}
		#endregion

		#region Document
		public Document Document
		{
			get { return DOM.Document.GetInstance(document.Parent); }
		}
		#endregion

		#region EndPoint
		public TextPoint EndPoint
		{
			get { return TextPoint.GetInstance(document.EndPoint); }
		}
		#endregion

		#region IndentSize
		public int IndentSize
		{
			get { return document.IndentSize; }
		}
		#endregion

		#region Language
		public CodeLanguage Language
		{
			get { return Solution.ConvertLanguageFromGUID(document.Language); }
		}
		#endregion

		#region ProjectItem
		public ProjectItem ProjectItem
		{
			get { return this.Document.ProjectItem; }
		}
		#endregion

		#region Selection
		/// <summary>
		/// Builds a new TextSelection wrapper on each read and returns null when the document has
		/// no selection or the read throws.
		/// </summary>
		public TextSelection Selection
		{
			get 
			{ 
				try
				{
					if (document.Selection != null)
						return new TextSelection(document.Selection);
				}
				catch
				{
				}

				return null;
			}
		}
		#endregion

		#region StartPoint
		public TextPoint StartPoint
		{
			get { return TextPoint.GetInstance(document.StartPoint); }
		}
		#endregion

		#region TabSize
		public int TabSize
		{
			get { return document.TabSize; }
		}
		#endregion

		#region Type
		public string Type
		{
			get { return document.Type; }
		}
		#endregion

		#region ClearBookmarks
		public void ClearBookmarks()
		{
			document.ClearBookmarks();
		}
		#endregion

		#region Close
		public void Close(SaveMode save)
		{
			this.Document.Close(save);
		}
		#endregion

		#region Open
		/// <summary>
		/// Opens through the project item, in code view for code files and in text view otherwise.
		/// </summary>
		public void Open()
		{
			if (this.ProjectItem.IsCodeFile)
				this.ProjectItem.Open(ViewMode.Code);
			else
				this.ProjectItem.Open(ViewMode.Text);
		}
		#endregion

		#region Print
		public void Print()
		{
			document.PrintOut();
		}
		#endregion

		#region Events

		#region Variables
		private EnvDTE.TextEditorEvents events;
		#endregion

		#region LineChanged
		/// <summary>
		/// Backing delegate for the LineChanged event; the explicit accessors add handlers to it
		/// and remove them from it.
		/// </summary>
		private LineChangedEventHandler LineChangedEvent;

		public event LineChangedEventHandler LineChanged
		{
			add
			{
				LineChangedEvent += value;
			}
			remove
			{
				LineChangedEvent -= value;
			}
		}

		/// <summary>
		/// Builds the event data only when someone is subscribed. An exception from a subscriber
		/// stops the remaining ones and is published instead of reaching the IDE.
		/// </summary>
		private void Document_LineChanged(EnvDTE.TextPoint startPoint, EnvDTE.TextPoint endPoint, int hint)
		{
			try
			{
				if (LineChangedEvent != null) LineChangedEvent(this, new LineChangedEventArgs(startPoint, endPoint, hint));
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion

		#endregion
	}
}
