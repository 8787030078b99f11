// Stand-in for Visual Studio's automation model (EnvDTE): the solution, its projects and project
// items, their properties and the solution / project item event sources. Written from the IxdaNix
// callers; members are only those the project uses. Collections count from 1.
using System;
using System.Collections;

namespace EnvDTE
{
	public interface Solution
	{
		string FileName { get; }
		string FullName { get; }
		bool IsDirty { get; set; }
		bool IsOpen { get; }
		Projects Projects { get; }
		Properties Properties { get; }
		bool Saved { get; set; }
		void Close(bool SaveFirst = false);
		void Create(string Destination, string Name);
		ProjectItem FindProjectItem(string FileName);
		Project Item(object index);
		void Open(string FileName);
		string ProjectItemsTemplatePath(string ProjectKind);
		void SaveAs(string FileName);
		string get_TemplatePath(string ProjectType);
	}

	/// <summary>
	/// This stub declares only enumeration, while the automation model's Projects also has Count
	/// and Item.
	/// </summary>
	public interface Projects : IEnumerable
	{
	}

	public interface Project
	{
		string FileName { get; }
		string FullName { get; }
		bool IsDirty { get; set; }
		string Kind { get; }
		string Name { get; set; }
		ProjectItem ParentProjectItem { get; }
		ProjectItems ProjectItems { get; }
		Properties Properties { get; }
		bool Saved { get; set; }
		string UniqueName { get; }
		void Delete();
		void Save(string FileName = "");
		void SaveAs(string NewFileName);
	}

	public interface ProjectItems : IEnumerable
	{
		ProjectItem AddFolder(string Name, string Kind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}");
		ProjectItem AddFromDirectory(string Directory);
		ProjectItem AddFromFile(string FileName);
		ProjectItem AddFromFileCopy(string FilePath);
		ProjectItem AddFromTemplate(string FileName, string Name);
	}

	public interface ProjectItem
	{
		ProjectItems Collection { get; }
		Project ContainingProject { get; }
		Document Document { get; }
		FileCodeModel FileCodeModel { get; }
		short FileCount { get; }
		bool IsDirty { get; set; }
		string Kind { get; }
		string Name { get; set; }
		ProjectItems ProjectItems { get; }
		Properties Properties { get; }
		bool Saved { get; set; }
		Project SubProject { get; }
		void Delete();
		void ExpandView();
		Window Open(string ViewKind = "{00000000-0000-0000-0000-000000000000}");
		void Remove();
		void Save(string FileName = "");
		void SaveAs(string NewFileName);
		bool get_IsOpen(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}");
	}



	/// <summary>
	/// Like Projects, this stub has only enumeration, while the automation model's Properties also
	/// offers Count and Item to look up a property.
	/// </summary>
	public interface Properties : IEnumerable
	{
	}

	public interface Property
	{
		string Name { get; }
		object Value { get; set; }
	}

	public interface SolutionEvents
	{
		event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
		event _dispSolutionEvents_OpenedEventHandler Opened;
		event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
		event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;
		event _dispSolutionEvents_ProjectRenamedEventHandler ProjectRenamed;
		event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
		event _dispSolutionEvents_RenamedEventHandler Renamed;
	}

	public delegate void _dispSolutionEvents_BeforeClosingEventHandler();
	public delegate void _dispSolutionEvents_OpenedEventHandler();
	public delegate void _dispSolutionEvents_ProjectAddedEventHandler(Project Project);
	public delegate void _dispSolutionEvents_ProjectRemovedEventHandler(Project Project);
	public delegate void _dispSolutionEvents_ProjectRenamedEventHandler(Project Project, string OldName);
	public delegate void _dispSolutionEvents_QueryCloseSolutionEventHandler(ref bool fCancel);
	public delegate void _dispSolutionEvents_RenamedEventHandler(string OldName);

	public interface ProjectItemsEvents
	{
		event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
		event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
		event _dispProjectItemsEvents_ItemRenamedEventHandler ItemRenamed;
	}

	public delegate void _dispProjectItemsEvents_ItemAddedEventHandler(ProjectItem ProjectItem);
	public delegate void _dispProjectItemsEvents_ItemRemovedEventHandler(ProjectItem ProjectItem);
	public delegate void _dispProjectItemsEvents_ItemRenamedEventHandler(ProjectItem ProjectItem, string OldName);
}
