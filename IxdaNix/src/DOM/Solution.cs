/*
 * Wraps the IDE's current solution in a single cached object, forwards calls and property reads to
 * it, and re-raises IDE solution and project-item notifications as its own events. GetInstance
 * builds the wrapper on first use and rebuilds it when its open state no longer matches the
 * application's solution. The constructor subscribes to solution events and to the VB and C#
 * project-item event sources, and the static Dispose unsubscribes them. Item notifications go to
 * the containing Project wrapper first and then to the item. Named properties are matched
 * case-insensitively, and most failures are swallowed or published through Globals.PublishError.
 */
using System;
using System.IO;
using EnvDTE;
using Microsoft.CSharp;

namespace IxdaNix.DOM
{
	public partial class Solution
	{
		#region Static
		/// <summary>
		/// The one cached wrapper shared by GetInstance, Dispose and the finalizer; it is null
		/// before first use and after Dispose.
		/// </summary>
		static Solution activeSolution = null;

		private Solution()
		{
		}

		/// <summary>
		/// Returns the cached wrapper. If the wrapper's IsOpen disagrees with the application's
		/// solution, the wrapper is unsubscribed and rebuilt against Globals.Application.Solution.
		/// </summary>
		public static Solution GetInstance()
		{
			if (activeSolution != null && activeSolution.IsOpen != Globals.Application.Solution.IsOpen)
			{
				Dispose();
				activeSolution = null;
			}

			if (activeSolution == null)
			{
				activeSolution = new Solution(Globals.Application.Solution);
			}

			return activeSolution;
		}
		#endregion

		/// <summary>
		/// Dispose sets this to null, so a dropped wrapper should not be used further; GetInstance
		/// returns the current one.
		/// </summary>
		private EnvDTE.Solution solution;

		internal Solution(EnvDTE.Solution solution)
		{
			this.solution = solution;
			// Hooks the solution and project item event sources to the handlers below.
			AttachSolutionEvents();
		}

		/// <summary>
		/// Works on the cached instance, not on a chosen wrapper. It unsubscribes that instance's
		/// handlers, releases its solution reference and empties the cache, and does nothing when
		/// nothing is cached.
		/// </summary>
		internal static void Dispose()
		{
			if (activeSolution != null)
			{
				activeSolution.DetachSolutionEvents();
				activeSolution.solution = null;
				activeSolution = null;
			}
		}

		~Solution()
		{
			// The static Dispose clears whichever instance is cached, so it runs only when that is
			// this one; a wrapper already replaced was disposed when it was dropped.
			if (activeSolution == this)
				Dispose();
		}

		public void Close(bool saveFirst)
		{
			solution.Close(saveFirst);
		}

		public void Create(string destination, string name)
		{
			solution.Create(destination, name);
		}

		public ProjectItem FindProjectItem(string filename)
		{
			EnvDTE.ProjectItem item = solution.FindProjectItem(filename);

			if (item == null)
				return null;

			return ProjectItem.GetInstance(item);
		}

		public void Open(string filename)
		{
			solution.Open(filename);
		}

		public void SaveAs(string filename)
		{
			solution.SaveAs(filename);
		}

		public Projects Projects
		{
			get { return new Projects(solution.Projects); }
		}

		/// <summary>
		/// Lowers both sides before comparing, so "activeconfig" finds "ActiveConfig", and returns
		/// the first match whose value is non-null. No match, a null name or any error from the
		/// property collection gives null.
		/// </summary>
		public object GetProperty(string name)
		{
			try
			{
				name = name.ToLower();

				if (solution.Properties != null)
					foreach (Property prop in solution.Properties)
						if (prop.Name.ToLower() == name && prop.Value != null)
							return prop.Value;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Assigns only the first case-insensitive name match and then stops. With no match it does
		/// nothing, and any error, including a rejected value, is ignored without notice.
		/// </summary>
		public void SetProperty(string name, object value)
		{
			try
			{
				name = name.ToLower();

				if (solution.Properties != null)
					foreach (Property prop in solution.Properties)
						if (prop.Name.ToLower() == name)
						{
							prop.Value = value;
							break;
						}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Backs the string properties below and returns the first non-null matching value as text.
		/// It returns an empty string when the solution is closed, nothing matches or an error
		/// occurs, and errors are also published.
		/// </summary>
		private string GetPropertyString(string name)
		{
			try
			{
				if (!solution.IsOpen)
					return "";

				name = name.ToLower();

				if (solution.Properties != null)
					foreach (Property prop in solution.Properties)
						if (prop.Name.ToLower() == name && prop.Value != null)
							return prop.Value.ToString();

				return "";
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
				return "";
			}
		}

		public string ActiveConfig
		{
			get { return GetPropertyString("ActiveConfig"); }
		}

		/// <summary>
		/// Returns the active document's code file only when its project item is a code file. It
		/// gives null when there is no active document, when the item is not a code file, or when
		/// any step throws.
		/// </summary>
		public CodeFile ActiveFile
		{
			get
			{
				try
				{
					EnvDTE.Document document = Globals.Application.ActiveDocument;

					if (document != null)
					{
						ProjectItem item = ProjectItem.GetInstance(document.ProjectItem);

						if (item.IsCodeFile)
							return item.CodeFile;
					}
				}
				catch
				{
				}

				return null;
			}
		}

		public string Description
		{
			get { return GetPropertyString("Description"); }
		}

		public string FileName
		{
			get { return solution.FileName; }
		}

		public string FullName
		{
			get { return solution.FullName; }
		}

		public bool IsDirty
		{
			get { return solution.IsDirty; }
			set { solution.IsDirty = value; }
		}

		public bool IsOpen
		{
			get { return solution.IsOpen; }
		}

		public string Name
		{
			get { return GetPropertyString("Name"); }
		}

		public string Path
		{
			get { return GetPropertyString("Path"); }
		}

		/// <summary>
		/// Uses the kind of the solution's first project; EnvDTE collections index from 1, so
		/// Item(1) is the first entry.
		/// </summary>
		public string ProjectItemsTemplatePath
		{
			get
			{
				string kind = solution.Item(1).Kind;
				return solution.ProjectItemsTemplatePath(kind);
			}
		}

		public bool Saved
		{
			get { return solution.Saved; }
			set { solution.Saved = value; }
		}

		public string StartupProject
		{
			get { return GetPropertyString("StartupProject"); }
			set { SetProperty("StartupProject", value); }
		}

		public string TemplatePath
		{
			get
			{
				// The kind comes from the first project of Globals.Application.Solution, while the
				// template path is asked of the wrapped solution.
				string kind = Globals.Application.Solution.Item(1).Kind;
				return solution.get_TemplatePath(kind);
			}
		}

		/// <summary>
		/// Public events that the private handlers below re-raise with this wrapper as sender.
		/// </summary>
		public event System.EventHandler Opened;
		public event System.EventHandler BeforeClosing;
		public event ProjectAddedEventHandler ProjectAdded;
		public event ProjectRemovedEventHandler ProjectRemoved;
		public event ProjectRenamedEventHandler ProjectRenamed;
		public event QueryCloseSolutionEventHandler QueryCloseSolution;
		public event SolutionRenamedEventHandler SolutionRenamed;

		public event ProjectItemSelectedEventHandler ItemSelected;

		/// <summary>
		/// The event sources and delegates are kept in fields so that DetachSolutionEvents can
		/// remove the same delegate instances that were added.
		/// </summary>
		private EnvDTE.SolutionEvents events;
		private _dispSolutionEvents_BeforeClosingEventHandler _BeforeClosing;
		private _dispSolutionEvents_OpenedEventHandler _Opened;
		private _dispSolutionEvents_ProjectAddedEventHandler _ProjectAdded;
		private _dispSolutionEvents_ProjectRemovedEventHandler _ProjectRemoved;
		private _dispSolutionEvents_ProjectRenamedEventHandler _ProjectRenamed;
		private _dispSolutionEvents_QueryCloseSolutionEventHandler _QueryCloseSolution;
		private _dispSolutionEvents_RenamedEventHandler _SolutionRenamed;

		/// <summary>
		/// Item event sources for VB and C# projects; either stays null when the IDE returns no
		/// object for that name, and both share the three item delegates.
		/// </summary>
		private ProjectItemsEvents vbProjectEvents;
		private ProjectItemsEvents csProjectEvents;
		private _dispProjectItemsEvents_ItemAddedEventHandler _ItemAdded;
		private _dispProjectItemsEvents_ItemRemovedEventHandler _ItemRemoved;
		private _dispProjectItemsEvents_ItemRenamedEventHandler _ItemRenamed;

		/// <summary>
		/// The three item delegates are created before the VB and C# attach calls because those
		/// methods subscribe whatever the fields hold at that moment.
		/// </summary>
		private void AttachSolutionEvents()
		{
			events = Globals.Application.Events.SolutionEvents;
			_BeforeClosing = new _dispSolutionEvents_BeforeClosingEventHandler(Solution_BeforeClosing);
			_Opened = new _dispSolutionEvents_OpenedEventHandler(Solution_Opened);
			_ProjectAdded = new _dispSolutionEvents_ProjectAddedEventHandler(Solution_ProjectAdded);
			_ProjectRemoved = new _dispSolutionEvents_ProjectRemovedEventHandler(Solution_ProjectRemoved);
			_ProjectRenamed = new _dispSolutionEvents_ProjectRenamedEventHandler(Solution_ProjectRenamed);
			_QueryCloseSolution = new _dispSolutionEvents_QueryCloseSolutionEventHandler(Solution_QueryCloseSolution);
			_SolutionRenamed = new _dispSolutionEvents_RenamedEventHandler(Solution_Renamed);
			events.BeforeClosing += _BeforeClosing;
			events.Opened += _Opened;
			events.ProjectAdded += _ProjectAdded;
			events.ProjectRemoved += _ProjectRemoved;
			events.ProjectRenamed += _ProjectRenamed;
			events.QueryCloseSolution += _QueryCloseSolution;
			events.Renamed += _SolutionRenamed;

			_ItemAdded = new _dispProjectItemsEvents_ItemAddedEventHandler(events_ItemAdded);
			_ItemRemoved = new _dispProjectItemsEvents_ItemRemovedEventHandler(events_ItemRemoved);
			_ItemRenamed = new _dispProjectItemsEvents_ItemRenamedEventHandler(events_ItemRenamed);
			AttachVBProjectEvents();
			AttachCSProjectEvents();
		}

		private void AttachVBProjectEvents()
		{
			// If the named event object is absent, subscription is skipped, so item events for
			// that language are not relayed.
			vbProjectEvents = (ProjectItemsEvents)Globals.Application.Events.GetObject("VBProjectItemsEvents");

			if (vbProjectEvents != null)
			{
				vbProjectEvents.ItemAdded += _ItemAdded;
				vbProjectEvents.ItemRemoved += _ItemRemoved;
				vbProjectEvents.ItemRenamed += _ItemRenamed;
			}
		}

		private void AttachCSProjectEvents()
		{
			csProjectEvents = (ProjectItemsEvents)Globals.Application.Events.GetObject("CSharpProjectItemsEvents");

			if (csProjectEvents != null)
			{
				csProjectEvents.ItemAdded += _ItemAdded;
				csProjectEvents.ItemRemoved += _ItemRemoved;
				csProjectEvents.ItemRenamed += _ItemRenamed;
			}
		}

		private void DetachVBProjectEvents()
		{
			if (vbProjectEvents != null)
			{
				vbProjectEvents.ItemAdded -= _ItemAdded;
				vbProjectEvents.ItemRemoved -= _ItemRemoved;
				vbProjectEvents.ItemRenamed -= _ItemRenamed;
			}
		}

		private void DetachCSProjectEvents()
		{
			if (csProjectEvents != null)
			{
				csProjectEvents.ItemAdded -= _ItemAdded;
				csProjectEvents.ItemRemoved -= _ItemRemoved;
				csProjectEvents.ItemRenamed -= _ItemRenamed;
			}
		}

		/// <summary>
		/// Removes the stored delegates and ignores any error. The finally block clears the stored
		/// delegates and sources even if unsubscribing failed part-way.
		/// </summary>
		private void DetachSolutionEvents()
		{
			try
			{
				if (events != null)	
				{
					events.BeforeClosing -= _BeforeClosing;
					events.Opened -= _Opened;
					events.ProjectAdded -= _ProjectAdded;
					events.ProjectRemoved -= _ProjectRemoved;
					events.ProjectRenamed -= _ProjectRenamed;
					events.QueryCloseSolution -= _QueryCloseSolution;
					events.Renamed -= _SolutionRenamed;
				}
	
				DetachVBProjectEvents();
				DetachCSProjectEvents();
			}
			catch
			{
			}
			finally
			{
				_BeforeClosing = null;
				_Opened = null;
				_ProjectAdded = null;
				_ProjectRemoved = null;
				_ProjectRenamed = null;
				_QueryCloseSolution = null;
				_SolutionRenamed = null;

				vbProjectEvents = null;
				_ItemAdded = null;
				_ItemRemoved = null;
				_ItemRenamed = null;

				events = null;
			}	
		}

		/// <summary>
		/// Passes the added item to its containing Project wrapper; any error is dropped without
		/// notice.
		/// </summary>
		private void events_ItemAdded(EnvDTE.ProjectItem item)
		{
			try
			{
				ProjectItem projectItem = ProjectItem.GetInstance(item);
				projectItem.ContainingProject.OnItemAdded(projectItem);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The containing project is told first, then the item's own OnRemoved runs. An exception
		/// from the project call skips the item call, and neither is reported.
		/// </summary>
		private void events_ItemRemoved(EnvDTE.ProjectItem item)
		{
			try
			{
				ProjectItem projectItem = ProjectItem.GetInstance(item);
				projectItem.ContainingProject.OnItemRemoved(projectItem);
				projectItem.OnRemoved();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Follows the same order as removal: the project's OnItemRenamed and then the item's
		/// OnRenamed, both given the old name, with errors dropped.
		/// </summary>
		private void events_ItemRenamed(EnvDTE.ProjectItem item, string OldName)
		{
			try
			{
				ProjectItem projectItem = ProjectItem.GetInstance(item);
				projectItem.ContainingProject.OnItemRenamed(projectItem, OldName);
				projectItem.OnRenamed(OldName);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Raises BeforeClosing only while the wrapped solution still reports itself open;
		/// subscriber errors are published rather than thrown back to the IDE.
		/// </summary>
		private void Solution_BeforeClosing()
		{
			try
			{
				if (!solution.IsOpen) return;
				if (BeforeClosing != null) BeforeClosing(this, System.EventArgs.Empty);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}

		private void Solution_Opened()
		{
			try
			{
				if (Opened != null) Opened(this, System.EventArgs.Empty);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}

		private void Solution_ProjectAdded(EnvDTE.Project project)
		{
			try
			{
				Project p = Project.GetInstance(project);

				if (ProjectAdded != null)
					ProjectAdded(this, p);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// Subscribers see the project before its wrapper's OnRemoved runs. That inner call has its
		/// own empty catch, so its failures are not published and do not affect the event already
		/// raised.
		/// </summary>
		private void Solution_ProjectRemoved(EnvDTE.Project project)
		{
			try
			{
				Project p = Project.GetInstance(project);

				if (ProjectRemoved != null)
					ProjectRemoved(this, p);

				try
				{
					p.OnRemoved();
				}
				catch
				{
				}
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// ProjectRenamed subscribers run first, then the wrapper's OnProjectRenamed gets the old
		/// name; errors from that second call are ignored.
		/// </summary>
		private void Solution_ProjectRenamed(EnvDTE.Project project, string oldName)
		{
			try
			{
				Project p = Project.GetInstance(project);

				if (ProjectRenamed != null)
					ProjectRenamed(this, p, oldName);

				try
				{
					p.OnProjectRenamed(oldName);
				}
				catch
				{
				}
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// cancel is passed by reference to subscribers, so any of them can set it to true to stop
		/// the close. If one throws, the value as left so far goes back to the IDE.
		/// </summary>
		private void Solution_QueryCloseSolution(ref bool cancel)
		{
			try
			{
				if (QueryCloseSolution != null) QueryCloseSolution(this, ref cancel);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// Name is read after the rename, so the output line pairs the old name with the new one. A
		/// failure writing that line is ignored, so SolutionRenamed is still raised.
		/// </summary>
		private void Solution_Renamed(string oldName)

		{
			try
			{
				try
				{
					Globals.OutputWindow.WriteLine("The solution [" + oldName + "] has been renamed to [" + Name + "]");
				}
				catch
				{
				}

				if (SolutionRenamed != null)
					SolutionRenamed(this, oldName);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// Returns early when there are no subscribers or no active document; otherwise it passes
		/// the active document's project item.
		/// </summary>
		private void Selection_Changed()
		{
			try
			{
				if (ItemSelected == null)
					return;

				if (Globals.ActiveDocument == null)
					return;

				Document doc = Globals.ActiveDocument;
				ItemSelected(this, doc.ProjectItem);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// Compares the exact string, braces and letter case included, against five fixed GUID
		/// strings. Any other value, null included, gives CodeLanguage.Unknown.
		/// </summary>
		internal static CodeLanguage ConvertLanguageFromGUID(string value)
		{
			CodeLanguage language = CodeLanguage.Unknown;
	
			// Determine the language from a GUID
			switch (value)
			{
				case "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}":	language = CodeLanguage.VCNet; break;                          
				case "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}":	language = CodeLanguage.VBNet; break;          
				case "{B5E9BD36-6D3E-4B5D-925E-8A43B79820B4}":	language = CodeLanguage.ManagedCPP; break;     
				case "{B5E9BD35-6D3E-4B5D-925E-8A43B79820B4}":	language = CodeLanguage.MicrosoftIDL; break;   
				case "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}":	language = CodeLanguage.CSharp; break;         
			}

			return language;
		}
	}
}
