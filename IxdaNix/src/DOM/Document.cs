/*
 * Wraps an environment document so that each one has a single wrapper, kept in a static table.
 * GetInstance returns the stored wrapper, or builds one whose constructor subscribes to that
 * document's saved and closing notifications and registers itself. Most members pass straight
 * through to the wrapped document; Close translates the save mode and Language converts the
 * environment's language value. Both notifications are re-raised as this class's events with the
 * wrapper as sender, and closing also drops the table entry. Dispose, which the finalizer also
 * runs, detaches the handlers, removes the entry and clears the reference that marks the wrapper
 * as disposed.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	public partial class Document
	{
		#region Static
		/// <summary>
		/// Maps each environment document to its single wrapper, so repeated lookups return the
		/// same instance until it is removed.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		internal static Document GetInstance(EnvDTE.Document Document)
		{
			 // The Hashtable indexer returns null for an unknown key, and that null is the signal
			 // to build a new wrapper.
			 Document document = (Document)instances[Document];

			if (document == null)
			{
				// The constructor registers the new wrapper itself; the second registration finds
				// the key and does nothing.
				document = new Document(Document);
				TrackInstance(document);
			}

			return document;
		}

		private static void TrackInstance(Document Document)
		{
			// Checking first keeps Add from throwing on a key already present, which the double
			// registration from GetInstance depends on.
			if (!instances.ContainsKey(Document.document))
			{
				instances.Add(Document.document, Document);
			}
		}

		private static void RemoveInstance(Document Document)
		{
			// Both the closing handler and Dispose call this, so by the second call the entry may
			// already be gone.
			if (instances.ContainsKey(Document.document))
			{
				instances.Remove(Document.document);
			}
		}
		#endregion

		/// <summary>
		/// The wrapped environment document, which is also the table key; null means the wrapper is
		/// disposed.
		/// </summary>
		private EnvDTE.Document document;

		#region Constructors
		private Document()
		{
		}

		private Document(EnvDTE.Document document)
		{
			if (document == null)
			{
				// A null document is rejected here, before it could be used as a table key.
				throw new ArgumentNullException();
			}

			this.document = document;
			// Events are attached before registration, so if subscribing throws, no table entry is
			// left behind.
			AttachEvents();

			TrackInstance(this);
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
		internal void Dispose()
		{
			if (!IsDisposed)
			{
				// Events are detached and the entry removed before the document reference is
				// cleared, because removal uses that reference as the key.
				DetachEvents();

				RemoveInstance(this);
				// Clearing the reference makes IsDisposed true, so a second Dispose, including the
				// one from the finalizer, does nothing.
				document = null;
			}
		}

		~Document()
		{
			Dispose();
		}
		#endregion

		#region Object
		/// <summary>
		/// Gives the raw environment document, or null once disposed.
		/// </summary>
		public object Object
		{
			get { return document; }
		}
		#endregion

		#region FullName
		public string FullName
		{
			// This and the other pass-through members read the field directly, so after Dispose
			// they throw NullReferenceException.
			get { return document.FullName; }
		}
		#endregion

		#region IndentSize
		public int IndentSize
		{
			get { return document.IndentSize; }
		}
		#endregion

		#region Kind
		public string Kind
		{
			get { return document.Kind; }
		}
		#endregion

		#region Language
		public CodeLanguage Language
		{
			// The environment's language string is mapped to a CodeLanguage by
			// Solution.ConvertLanguageFromGUID.
			get { return Solution.ConvertLanguageFromGUID(document.Language); }
		}
		#endregion

		#region Name
		public string Name
		{
			get { return document.Name; }
		}
		#endregion

		#region Path
		public string Path
		{
			get { return document.Path; }
		}
		#endregion

		#region ProjectItem
		public ProjectItem ProjectItem
		{
			// The environment's project item is handed to ProjectItem.GetInstance rather than
			// returned raw.
			get { return ProjectItem.GetInstance(document.ProjectItem); }
		}
		#endregion

		#region ReadOnly
		public bool ReadOnly
		{
			get { return document.ReadOnly; }
			set { document.ReadOnly = value; }
		}
		#endregion

		#region Saved
		public bool Saved
		{
			get { return document.Saved; }
			set { document.Saved = value; }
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

		#region Activate
		public void Activate()
		{
			try
			{
				// Any exception from activation is swallowed, so callers never learn whether it
				// failed.
				document.Activate();
			}
			catch
			{
			}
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
			vsSaveChanges option = vsSaveChanges.vsSaveChangesNo;
	
			// Any value not listed keeps the default and closes without saving.
			switch (save)
			{
				// Each listed SaveMode maps onto the vsSaveChanges value of the same meaning; for
				// example, SaveMode.Yes saves before closing.
				case SaveMode.No:
				{
					option = vsSaveChanges.vsSaveChangesNo;
					break;
				}
				case SaveMode.Yes:
				{
					option = vsSaveChanges.vsSaveChangesYes;
					break;
				}
				case SaveMode.Prompt:
				{
					option = vsSaveChanges.vsSaveChangesPrompt;
					break;
				}
			}

			// If the environment raises its closing notification during this call,
			// events_DocumentClosing removes the wrapper from the table.
			document.Close(option);
		}
		#endregion

		#region MarkText
		public bool MarkText(string pattern, int flags)
		{
			return document.MarkText(pattern, flags);
		}
		#endregion

		#region Print
		public void Print()
		{
			document.PrintOut();
		}
		#endregion

		#region Redo
		public void Redo()
		{
			document.Redo();
		}
		#endregion

		#region ReplaceText
		public void ReplaceText(string pattern, string replaceText, int flags)
		{
			document.ReplaceText(pattern, replaceText, flags);
		}
		#endregion

		#region Save
		public void Save(string filename)
		{
			document.Save(filename);
		}
		#endregion

		#region Undo
		public void Undo()
		{
			document.Undo();
		}
		#endregion

		#region Events

		#region Variables
		/// <summary>
		/// The delegates are kept in fields so that DetachEvents removes the exact instances
		/// AttachEvents added.
		/// </summary>
		private DocumentEvents events;
		private _dispDocumentEvents_DocumentSavedEventHandler _DocumentSaved;
		private _dispDocumentEvents_DocumentClosingEventHandler _DocumentClosing;
		#endregion

		#region Attach Events
		private void AttachEvents()
		{
			// The events object is requested for this one document, so the handlers respond only
			// to it.
			events = Globals.Application.Events.get_DocumentEvents(document);
			_DocumentSaved = new _dispDocumentEvents_DocumentSavedEventHandler(events_DocumentSaved);
			_DocumentClosing = new _dispDocumentEvents_DocumentClosingEventHandler(events_DocumentClosing);
			events.DocumentSaved += _DocumentSaved;
			events.DocumentClosing += _DocumentClosing;
		}
		#endregion

		#region Detach Events
		private void DetachEvents()
		{
			// Unsubscribe failures are ignored, and the finally block still clears every field, so
			// a later call skips the unsubscribe and does nothing.
			try
			{
				if (events != null)	
				{
					events.DocumentSaved -= _DocumentSaved;
					events.DocumentClosing -= _DocumentClosing;
				}
			}
			catch
			{
			}
			finally
			{
				events = null;
				_DocumentSaved = null;
				_DocumentClosing = null;
			}
		}
		#endregion

		#region DocumentSaved
		public delegate void DocumentSavedEventHandler(object sender, System.EventArgs e);
		/// <summary>
		/// Backing delegate for the public event; it is null while nobody is subscribed.
		/// </summary>
		private DocumentSavedEventHandler DocumentSavedEvent;

		public event DocumentSavedEventHandler DocumentSaved
		{
			add
			{
				DocumentSavedEvent += value;
			}
			remove
			{
				DocumentSavedEvent -= value;
			}
		}

		private void events_DocumentSaved(EnvDTE.Document Document)
		{
			try
			{
				// The environment's document argument is ignored; subscribers get this wrapper as
				// sender with empty arguments, and their exceptions are swallowed.
				if (DocumentSavedEvent != null) DocumentSavedEvent(this, System.EventArgs.Empty);
			}
			catch
			{
			}
		}
		#endregion

		#region DocumentClosing
		public delegate void DocumentClosingEventHandler(object sender, System.EventArgs e);
		private DocumentClosingEventHandler DocumentClosingEvent;

		public event DocumentClosingEventHandler DocumentClosing
		{
			add
			{
				DocumentClosingEvent += value;
			}
			remove
			{
				DocumentClosingEvent -= value;
			}
		}

		private void events_DocumentClosing(EnvDTE.Document Document)
		{
			try
			{
				// The wrapper leaves the lookup table before subscribers run, so a lookup made
				// during closing creates a fresh wrapper.
				RemoveInstance(this);

				// A subscriber exception is swallowed here, but by then the table entry has
				// already been removed.
				if (DocumentClosingEvent != null) DocumentClosingEvent(this, System.EventArgs.Empty);
			}
			catch
			{
			}
		}
		#endregion

		#endregion

	}
}
