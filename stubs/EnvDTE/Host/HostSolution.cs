// Stand-in for Visual Studio's solution and project model (EnvDTE.Solution, Project, ProjectItems,
// ProjectItem, Properties): the solution and its projects are read from a .sln or .csproj/.vbproj file,
// the items from the project file's Compile/None/Content/EmbeddedResource entries (an SDK-style
// project's default *.cs globbing included), backed by the files on disk. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace EnvDTE.Host
{
	public class HostSolution : Solution
	{
		internal const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		internal const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		internal const string SolutionFolderKind = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";

		HostDTE dte;
		HostProjects projects;
		HostProperties properties;
		string fullName = "";
		bool isOpen;
		bool isDirty;
		string startupProject;

		internal HostSolution(HostDTE dte)
		{
			this.dte = dte;
			projects = new HostProjects(this);
			properties = new HostProperties();
			properties.Add("Name", delegate { return Path.GetFileNameWithoutExtension(fullName); });
			properties.Add("Path", delegate { return fullName; });
			properties.Add("Description", "");
			properties.Add("ActiveConfig", "Debug");
			// the project name set, else the first project's (until the solution closes)
			properties.Add("StartupProject", delegate { return startupProject ?? (ProjectList.Count > 0 ? ProjectList[0].Name : ""); }, delegate(object value) { startupProject = (string)value; });
		}

		internal HostDTE DTE { get { return dte; } }
		public List<HostProject> ProjectList { get { return projects.List; } }

		/// <summary>The project the debugger starts: the one set as StartupProject (name, unique name or GUID), else the first.</summary>
		public HostProject StartupProjectItem
		{
			get
			{
				foreach(HostProject project in projects.List)
					if(startupProject != null && (project.Name == startupProject || project.UniqueName == startupProject || HostWindows.NormalizeGuid(project.ProjectGuid.ToString()) == HostWindows.NormalizeGuid(startupProject)))
						return project;
				return projects.List.Count > 0 ? projects.List[0] : null;
			}
		}

		public string FileName { get { return fullName; } }
		public string FullName { get { return fullName; } }
		public bool IsDirty { get { return isDirty; } set { isDirty = value; } }
		public bool IsOpen { get { return isOpen; } }
		public Projects Projects { get { return projects; } }
		public Properties Properties { get { return properties; } }
		public bool Saved { get { return !isDirty; } set { isDirty = !value; } }

		/// <summary>
		/// Opens a .sln (its projects) or a project file (a solution of that one project, named after it).
		/// </summary>
		public void Open(string FileName)
		{
			string path = System.IO.Path.GetFullPath(FileName);
			if(!File.Exists(path))
				throw new FileNotFoundException("No such solution or project file", path);
			if(isOpen)
				Close(false);
			List<HostProject> loaded = new List<HostProject>();
			if(path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
			{
				// Project("{kind}") = "Name", "relative\path.csproj", "{guid}"
				Regex line = new Regex("^Project\\(\"(?<kind>[^\"]*)\"\\)\\s*=\\s*\"(?<name>[^\"]*)\"\\s*,\\s*\"(?<path>[^\"]*)\"\\s*,\\s*\"(?<guid>[^\"]*)\"");
				foreach(string text in File.ReadAllLines(path))
				{
					Match match = line.Match(text);
					// Solution folder entries are skipped here, so ProjectList holds only project
					// files. Visual Studio also lists each solution folder as a project of its own
					// kind.
					if(!match.Success || match.Groups["kind"].Value.ToUpperInvariant() == SolutionFolderKind)
						continue;
					string projectPath = HostPaths.Combine(System.IO.Path.GetDirectoryName(path), match.Groups["path"].Value);
					if(File.Exists(projectPath))
						loaded.Add(new HostProject(this, projectPath, match.Groups["name"].Value, match.Groups["guid"].Value));
				}
				fullName = path;
			}
			else
			{
				loaded.Add(new HostProject(this, path, null, null));
				fullName = System.IO.Path.ChangeExtension(path, ".sln");
			}
			projects.List.AddRange(loaded);
			isOpen = true;
			isDirty = false;
			dte.MainWindow.SolutionChanged();
			dte.HostEvents.HostSolutionEvents.RaiseOpened();
		}

		/// <summary>Closes the solution unless a QueryCloseSolution handler cancels; debugging stops first, its documents close too.</summary>
		public void Close(bool SaveFirst = false)
		{
			if(!isOpen)
				return;
			if(dte.HostEvents.HostSolutionEvents.RaiseQueryCloseSolution())
				return;
			dte.HostDebugger.Stop(false);
			dte.HostEvents.HostSolutionEvents.RaiseBeforeClosing();
			foreach(HostWindow window in ((HostWindows)dte.Windows).List.ToArray())
			{
				if(window.HostDocument != null && window.HostDocument.ProjectItem != null)
					window.Close(SaveFirst ? vsSaveChanges.vsSaveChangesYes : vsSaveChanges.vsSaveChangesNo);
			}
			if(SaveFirst)
				foreach(HostProject project in projects.List)
					if(project.IsDirty)
						project.Save();
			projects.List.Clear();
			startupProject = null;
			isOpen = false;
			fullName = "";
			dte.MainWindow.SolutionChanged();
		}

		/// <summary>Creates a new empty solution file Name.sln in Destination and opens it.</summary>
		public void Create(string Destination, string Name)
		{
			Directory.CreateDirectory(Destination);
			string path = System.IO.Path.Combine(Destination, Name + ".sln");
			File.WriteAllText(path, "\r\nMicrosoft Visual Studio Solution File, Format Version 8.00\r\nGlobal\r\nEndGlobal\r\n");
			Open(path);
		}

		/// <summary>The item of a file, by full path or else by file name, in any project.</summary>
		public ProjectItem FindProjectItem(string FileName)
		{
			string full = null;
			try
			{
				if(System.IO.Path.IsPathRooted(FileName))
					full = System.IO.Path.GetFullPath(FileName);
			}
			catch(ArgumentException)
			{
			}
			HostProjectItem byName = null;
			foreach(HostProject project in projects.List)
			{
				foreach(HostProjectItem item in project.AllItems())
				{
					if(full != null && string.Equals(item.FullPath, full, StringComparison.OrdinalIgnoreCase))
						return item;
					if(byName == null && string.Equals(item.Name, System.IO.Path.GetFileName(FileName), StringComparison.OrdinalIgnoreCase))
						byName = item;
				}
			}
			return full == null ? byName : null;
		}

		/// <summary>A project by 1-based index or by name.</summary>
		public Project Item(object index)
		{
			return projects.Item(index);
		}

		/// <summary>The folder of item templates for a kind of project (under the host's Templates folder).</summary>
		public string ProjectItemsTemplatePath(string ProjectKind)
		{
			return System.IO.Path.Combine(TemplateRoot, LanguageFolder(ProjectKind), "ProjectItems") + System.IO.Path.DirectorySeparatorChar;
		}

		public string get_TemplatePath(string ProjectType)
		{
			return System.IO.Path.Combine(TemplateRoot, LanguageFolder(ProjectType)) + System.IO.Path.DirectorySeparatorChar;
		}

		static string TemplateRoot
		{
			get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(HostSolution).Assembly.Location), "Templates"); }
		}

		static string LanguageFolder(string kind)
		{
			return string.Equals(kind, VBProjectKind, StringComparison.OrdinalIgnoreCase) ? "VB" : "CSharp";
		}

		/// <summary>Writes the solution file with the open projects; raises Renamed when its name changes.</summary>
		public void SaveAs(string FileName)
		{
			string path = System.IO.Path.GetFullPath(FileName);
			string oldName = fullName;
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			// Only the header, one Project entry per project and an empty Global section are
			// written. The configuration sections Visual Studio writes into the Global section are
			// not kept.
			text.Append("\r\nMicrosoft Visual Studio Solution File, Format Version 8.00\r\n");
			foreach(HostProject project in projects.List)
			{
				text.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{{{3}}}\"\r\nEndProject\r\n", project.Kind, project.Name,
					HostPaths.Relative(System.IO.Path.GetDirectoryName(path), project.FullName).Replace('/', '\\'), project.ProjectGuid.ToString().ToUpperInvariant());
			}
			text.Append("Global\r\nEndGlobal\r\n");
			File.WriteAllText(path, text.ToString());
			fullName = path;
			isDirty = false;
			if(!string.Equals(oldName, path, StringComparison.OrdinalIgnoreCase))
				dte.HostEvents.HostSolutionEvents.RaiseRenamed(oldName);
		}
	}

	public class HostProjects : Projects
	{
		HostSolution solution;
		List<HostProject> list = new List<HostProject>();

		internal HostProjects(HostSolution solution)
		{
			this.solution = solution;
		}

		public List<HostProject> List { get { return list; } }
		public int Count { get { return list.Count; } }

		public Project Item(object index)
		{
			if(index is int)
				return list[(int)index - 1];
			foreach(HostProject project in list)
				if(project.Name == (string)index || project.UniqueName == (string)index)
					return project;
			throw new ArgumentException("No project " + index, "index");
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}
	}

	public class HostProject : Project
	{
		HostSolution solution;
		string fullName;
		string name;
		XmlDocument xml;
		bool isDirty;
		bool defaultCompileItems;
		HostProjectItems items;
		HostProperties properties;

		internal HostProject(HostSolution solution, string fullName, string name, string solutionGuid)
		{
			this.solution = solution;
			this.fullName = System.IO.Path.GetFullPath(fullName);
			this.name = name ?? System.IO.Path.GetFileNameWithoutExtension(fullName);
			xml = new XmlDocument();
			xml.Load(this.fullName);
			Guid guid;
			ProjectGuid = Guid.TryParse(Value("ProjectGuid"), out guid) || Guid.TryParse(solutionGuid, out guid) ? guid : Guid.NewGuid();
			items = new HostProjectItems(this, null);
			properties = new HostProperties();
			properties.Add("FullPath", delegate { return Folder; });
			properties.Add("LocalPath", delegate { return Folder; });
			properties.Add("FileName", delegate { return System.IO.Path.GetFileName(this.fullName); });
			properties.Add("AssemblyName", delegate { return ValueOr("AssemblyName", this.name); });
			properties.Add("RootNamespace", delegate { return ValueOr("RootNamespace", this.name); });
			properties.Add("DefaultNamespace", delegate { return ValueOr("RootNamespace", this.name); });
			properties.Add("OutputType", delegate { return ValueOr("OutputType", "Library"); });
			properties.Add("OutputFileName", delegate { return ValueOr("AssemblyName", this.name) + (ValueOr("OutputType", "Library").ToLowerInvariant() == "library" ? ".dll" : ".exe"); });
			properties.Add("StartupObject", delegate { return Value("StartupObject"); });
			properties.Add("ReferencePath", delegate { return Value("ReferencePath"); });
			properties.Add("FileSharePath", "");
			LoadItems();
		}

		internal HostSolution Solution { get { return solution; } }
		internal HostDTE DTE { get { return solution.DTE; } }
		public Guid ProjectGuid { get; private set; }

		/// <summary>The project folder with a trailing separator.</summary>
		public string Folder
		{
			get { return System.IO.Path.GetDirectoryName(fullName) + System.IO.Path.DirectorySeparatorChar; }
		}

		public string FileName { get { return fullName; } }
		public string FullName { get { return fullName; } }
		public bool IsDirty { get { return isDirty; } set { isDirty = value; } }
		public string Kind { get { return fullName.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? HostSolution.VBProjectKind : HostSolution.CSharpProjectKind; } }
		/// <summary>
		/// This is always null here, since solution folders are not loaded. In Visual Studio, a
		/// project nested in a solution folder gives that folder's item.
		/// </summary>
		public ProjectItem ParentProjectItem { get { return null; } }
		public ProjectItems ProjectItems { get { return items; } }
		public Properties Properties { get { return properties; } }
		public bool Saved { get { return !isDirty; } set { isDirty = !value; } }

		public string UniqueName
		{
			get
			{
				if(solution.FullName == "")
					return System.IO.Path.GetFileName(fullName);
				return HostPaths.Relative(System.IO.Path.GetDirectoryName(solution.FullName), fullName);
			}
		}

		public string Name
		{
			get { return name; }
			set
			{
				string oldName = name;
				name = value;
				solution.DTE.HostEvents.HostSolutionEvents.RaiseProjectRenamed(this, oldName);
			}
		}

		/// <summary>Removes the project from the solution (its files stay on disk).</summary>
		public void Delete()
		{
			solution.ProjectList.Remove(this);
			solution.IsDirty = true;
			solution.DTE.MainWindow.SolutionChanged();
			solution.DTE.HostEvents.HostSolutionEvents.RaiseProjectRemoved(this);
		}

		/// <summary>Writes the project file (with the items added or removed since it was read).</summary>
		public void Save(string FileName = "")
		{
			string path = string.IsNullOrEmpty(FileName) ? fullName : System.IO.Path.GetFullPath(FileName);
			xml.Save(path);
			if(path == fullName)
				isDirty = false;
		}

		public void SaveAs(string NewFileName)
		{
			Save(NewFileName);
			fullName = System.IO.Path.GetFullPath(NewFileName);
			isDirty = false;
		}

		string Value(string element)
		{
			foreach(XmlNode node in xml.GetElementsByTagName(element))
				if(node.InnerText.Trim() != "")
					return node.InnerText.Trim();
			return "";
		}

		string ValueOr(string element, string fallback)
		{
			string value = Value(element);
			return value == "" ? fallback : value;
		}

		/// <summary>The project's assembly references: name, and the HintPath's full path where one is given.</summary>
		public IEnumerable<KeyValuePair<string, string>> References()
		{
			foreach(XmlNode node in xml.DocumentElement.SelectNodes("//*[local-name()='Reference'][@Include]"))
			{
				string name = ((XmlElement)node).GetAttribute("Include").Split(',')[0].Trim();
				string hint = Metadata((XmlElement)node, "HintPath");
				yield return new KeyValuePair<string, string>(name, hint != null ? HostPaths.Combine(System.IO.Path.GetDirectoryName(fullName), hint) : null);
			}
		}

		/// <summary>Every item of the project, folders and nested items included.</summary>
		public IEnumerable<HostProjectItem> AllItems()
		{
			return items.All();
		}

		static readonly string[] itemTypes = { "Compile", "None", "Content", "EmbeddedResource" };

		void LoadItems()
		{
			XmlElement root = xml.DocumentElement;
			defaultCompileItems = root.HasAttribute("Sdk") && !string.Equals(Value("EnableDefaultCompileItems"), "false", StringComparison.OrdinalIgnoreCase);
			List<string> removed = new List<string>();
			List<KeyValuePair<string, XmlElement>> entries = new List<KeyValuePair<string, XmlElement>>();
			foreach(XmlNode node in root.SelectNodes("//*"))
			{
				XmlElement element = node as XmlElement;
				if(element == null || Array.IndexOf(itemTypes, element.LocalName) < 0)
					continue;
				if(element.HasAttribute("Remove"))
					removed.AddRange(element.GetAttribute("Remove").Split(';'));
				if(element.HasAttribute("Include"))
					foreach(string include in element.GetAttribute("Include").Split(';'))
						if(include.Trim() != "")
							entries.Add(new KeyValuePair<string, XmlElement>(include.Trim(), element));
			}
			if(defaultCompileItems)
				entries.Insert(0, new KeyValuePair<string, XmlElement>("**" + System.IO.Path.DirectorySeparatorChar + "*.cs", null));
			List<HostProjectItem> dependents = new List<HostProjectItem>();
			foreach(KeyValuePair<string, XmlElement> entry in entries)
			{
				foreach(string path in HostPaths.Expand(Folder, entry.Key, removed))
				{
					string relative = HostPaths.Relative(Folder, path);
					if(relative.StartsWith(".."))
						relative = Metadata(entry.Value, "Link") ?? System.IO.Path.GetFileName(path);
					if(items.FindPath(relative) != null)
						continue;
					HostProjectItem item = items.AddPath(relative, path);
					item.ItemType = entry.Value == null ? "Compile" : entry.Value.LocalName;
					item.SubType = Metadata(entry.Value, "SubType");
					item.DependentUpon = Metadata(entry.Value, "DependentUpon");
					if(item.DependentUpon != null)
						dependents.Add(item);
				}
			}
			// An item that DependentUpon names moves under the item it depends on (Form1.Designer.cs under Form1.cs).
			foreach(HostProjectItem item in dependents)
			{
				HostProjectItem parent = item.Collection.Find(System.IO.Path.GetFileName(item.DependentUpon));
				if(parent != null && parent != item)
				{
					item.Collection.List.Remove(item);
					((HostProjectItems)parent.ProjectItems).List.Add(item);
					item.Collection = (HostProjectItems)parent.ProjectItems;
				}
			}
		}

		static string Metadata(XmlElement element, string name)
		{
			if(element == null)
				return null;
			if(element.HasAttribute(name))
				return element.GetAttribute(name);
			foreach(XmlNode child in element.ChildNodes)
				if(child.LocalName == name)
					return child.InnerText.Trim();
			return null;
		}

		/// <summary>Records an added file in the project file (not needed where the SDK's *.cs globbing finds it).</summary>
		internal void AddToProjectFile(HostProjectItem item)
		{
			isDirty = true;
			string relative = HostPaths.Relative(Folder, item.FullPath).Replace('/', '\\');
			if(defaultCompileItems && item.ItemType == "Compile" && !relative.StartsWith(".."))
				return;
			XmlElement root = xml.DocumentElement;
			XmlElement group = xml.CreateElement("ItemGroup", root.NamespaceURI);
			XmlElement entry = xml.CreateElement(item.ItemType, root.NamespaceURI);
			entry.SetAttribute("Include", relative);
			group.AppendChild(entry);
			root.AppendChild(group);
		}

		/// <summary>Drops a removed file's entries from the project file.</summary>
		internal void RemoveFromProjectFile(HostProjectItem item)
		{
			isDirty = true;
			string relative = HostPaths.Relative(Folder, item.FullPath).Replace('/', '\\');
			foreach(XmlNode node in xml.DocumentElement.SelectNodes("//*[@Include]").Cast<XmlNode>().ToArray())
			{
				if(string.Equals(((XmlElement)node).GetAttribute("Include").Replace('/', '\\'), relative, StringComparison.OrdinalIgnoreCase))
					node.ParentNode.RemoveChild(node);
			}
			if(defaultCompileItems && item.ItemType == "Compile")
			{
				XmlElement root = xml.DocumentElement;
				XmlElement group = xml.CreateElement("ItemGroup", root.NamespaceURI);
				XmlElement entry = xml.CreateElement("Compile", root.NamespaceURI);
				entry.SetAttribute("Remove", relative);
				group.AppendChild(entry);
				root.AppendChild(group);
			}
		}
	}

	public class HostProjectItems : ProjectItems
	{
		HostProject project;
		HostProjectItem parent;
		List<HostProjectItem> list = new List<HostProjectItem>();

		internal HostProjectItems(HostProject project, HostProjectItem parent)
		{
			this.project = project;
			this.parent = parent;
		}

		public List<HostProjectItem> List { get { return list; } }
		public HostProject ContainingProject { get { return project; } }
		public int Count { get { return list.Count; } }

		/// <summary>The folder the collection stands for, with a trailing separator.</summary>
		public string Folder
		{
			get { return parent == null ? project.Folder : (parent.IsFolder ? parent.FullPath : System.IO.Path.GetDirectoryName(parent.FullPath) + System.IO.Path.DirectorySeparatorChar); }
		}

		public ProjectItem Item(object index)
		{
			if(index is int)
				return list[(int)index - 1];
			HostProjectItem item = Find((string)index);
			if(item == null)
				throw new ArgumentException("No item " + index, "index");
			return item;
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		internal HostProjectItem Find(string name)
		{
			foreach(HostProjectItem item in list)
				if(string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
					return item;
			return null;
		}

		internal IEnumerable<HostProjectItem> All()
		{
			foreach(HostProjectItem item in list.ToArray())
			{
				yield return item;
				foreach(HostProjectItem child in ((HostProjectItems)item.ProjectItems).All())
					yield return child;
			}
		}

		/// <summary>The item at a project-relative path, through its folders.</summary>
		internal HostProjectItem FindPath(string relative)
		{
			string[] parts = relative.Split('/', '\\');
			HostProjectItems collection = this;
			HostProjectItem item = null;
			foreach(string part in parts)
			{
				item = collection.Find(part);
				if(item == null)
					return null;
				collection = (HostProjectItems)item.ProjectItems;
			}
			return item;
		}

		/// <summary>Adds a file item at a project-relative path, making its folder items on the way.</summary>
		internal HostProjectItem AddPath(string relative, string fullPath)
		{
			string[] parts = relative.Split('/', '\\');
			HostProjectItems collection = this;
			for(int index = 0; index < parts.Length - 1; index++)
			{
				HostProjectItem folder = collection.Find(parts[index]);
				if(folder == null)
				{
					folder = new HostProjectItem(project, collection, collection.Folder + parts[index] + System.IO.Path.DirectorySeparatorChar, true);
					collection.list.Add(folder);
				}
				collection = (HostProjectItems)folder.ProjectItems;
			}
			HostProjectItem item = new HostProjectItem(project, collection, fullPath, false);
			collection.list.Add(item);
			return item;
		}

		/// <summary>Makes a folder on disk and its folder item.</summary>
		public ProjectItem AddFolder(string Name, string Kind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}")
		{
			// The Kind argument is ignored, and the folder is always made on disk. Visual Studio
			// can also add a virtual folder when Kind names one.
			if(Find(Name) != null)
				throw new ArgumentException("The folder " + Name + " already exists", "Name");
			string path = Folder + Name + System.IO.Path.DirectorySeparatorChar;
			Directory.CreateDirectory(path);
			HostProjectItem folder = new HostProjectItem(project, this, path, true);
			list.Add(folder);
			project.IsDirty = true;
			Added(folder);
			return folder;
		}

		/// <summary>Adds a directory and the files in it (copied into the project when outside it).</summary>
		public ProjectItem AddFromDirectory(string Directory)
		{
			string source = System.IO.Path.GetFullPath(Directory).TrimEnd(System.IO.Path.DirectorySeparatorChar);
			string name = System.IO.Path.GetFileName(source);
			HostProjectItem folder = Find(name) ?? (HostProjectItem)AddFolder(name);
			HostProjectItems children = (HostProjectItems)folder.ProjectItems;
			foreach(string file in System.IO.Directory.GetFiles(source))
				children.AddFromFileCopy(file);
			foreach(string directory in System.IO.Directory.GetDirectories(source))
				children.AddFromDirectory(directory);
			return folder;
		}

		/// <summary>Adds a file where it is, without copying it.</summary>
		public ProjectItem AddFromFile(string FileName)
		{
			string path = System.IO.Path.GetFullPath(FileName);
			HostProjectItem existing = Find(System.IO.Path.GetFileName(path));
			if(existing != null)
				return existing;
			return AddFile(path);
		}

		/// <summary>Adds a file, copying it into the collection's folder unless it is there already.</summary>
		public ProjectItem AddFromFileCopy(string FilePath)
		{
			string source = System.IO.Path.GetFullPath(FilePath);
			string target = Folder + System.IO.Path.GetFileName(source);
			HostProjectItem existing = Find(System.IO.Path.GetFileName(source));
			if(existing != null)
				return existing;
			if(!string.Equals(source, target, StringComparison.Ordinal))
				File.Copy(source, target, false);
			return AddFile(target);
		}

		/// <summary>Adds a copy of a template file under a new name.</summary>
		public ProjectItem AddFromTemplate(string FileName, string Name)
		{
			string target = Folder + Name;
			File.Copy(System.IO.Path.GetFullPath(FileName), target, false);
			return AddFile(target);
		}

		HostProjectItem AddFile(string path)
		{
			HostProjectItem item = new HostProjectItem(project, this, path, false);
			string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
			item.ItemType = extension == ".cs" || extension == ".vb" ? "Compile" : (extension == ".resx" ? "EmbeddedResource" : "Content");
			list.Add(item);
			project.AddToProjectFile(item);
			Added(item);
			return item;
		}

		void Added(HostProjectItem item)
		{
			project.DTE.MainWindow.SolutionChanged();
			project.DTE.HostEvents.ItemsEventsFor(project).RaiseItemAdded(item);
		}
	}

	public class HostProjectItem : ProjectItem
	{
		internal const string FileKind = "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";
		internal const string FolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";

		HostProject project;
		string fullPath;
		bool isFolder;
		HostProjectItems children;
		HostProperties properties;
		HostDocument document;
		HostFileCodeModel codeModel;

		internal HostProjectItem(HostProject project, HostProjectItems collection, string fullPath, bool isFolder)
		{
			this.project = project;
			this.Collection = collection;
			this.fullPath = fullPath;
			this.isFolder = isFolder;
			children = new HostProjectItems(project, this);
			properties = new HostProperties();
			properties.Add("FullPath", delegate { return this.fullPath; });
			properties.Add("LocalPath", delegate { return this.fullPath; });
			properties.Add("FileName", delegate { return Name; });
			properties.Add("Extension", delegate { return System.IO.Path.GetExtension(this.fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar)); });
			properties.Add("URL", delegate { return new Uri(this.fullPath).AbsoluteUri; });
			properties.Add("SubType", delegate { return SubType ?? (ItemType == "Compile" ? "Code" : ""); }, delegate(object value) { SubType = (string)value; });
			properties.Add("BuildAction", delegate
			{
				switch(ItemType)
				{
					case "Compile": return 1;
					case "Content": return 2;
					case "EmbeddedResource": return 3;
				}
				return 0;
			});
		}

		/// <summary>The project file's item type: Compile, None, Content or EmbeddedResource.</summary>
		public string ItemType { get; set; }
		public string SubType { get; set; }
		public string DependentUpon { get; set; }
		public string FullPath { get { return fullPath; } }
		public bool IsFolder { get { return isFolder; } }
		public HostProjectItems Collection { get; internal set; }
		ProjectItems ProjectItem.Collection { get { return Collection; } }

		public Project ContainingProject { get { return project; } }

		public Document Document
		{
			get { return document != null && !document.IsClosed ? document : null; }
		}

		/// <summary>The item's document when it has been loaded, else null.</summary>
		internal HostDocument LoadedDocument { get { return document; } }

		/// <summary>The file's text buffer, loaded once (not shown); opening the item shows it.</summary>
		public HostDocument LoadDocument()
		{
			if(document == null)
				document = HostDocument.Load(project.DTE, fullPath, this);
			else
				document.CheckDisk();
			return document;
		}

		/// <summary>The code model of a C# or VB file (from its buffer); other files have none.</summary>
		public FileCodeModel FileCodeModel
		{
			get
			{
				if(isFolder || !(fullPath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) || fullPath.EndsWith(".vb", StringComparison.OrdinalIgnoreCase)))
					return null;
				if(codeModel == null)
					codeModel = new HostFileCodeModel(this);
				return codeModel;
			}
		}

		public short FileCount { get { return 1; } }
		public bool IsDirty { get { return Document != null && !Document.Saved; } set { if(Document != null) Document.Saved = !value; } }
		public string Kind { get { return isFolder ? FolderKind : FileKind; } }
		public ProjectItems ProjectItems { get { return children; } }
		public Properties Properties { get { return properties; } }
		public bool Saved { get { return !IsDirty; } set { IsDirty = !value; } }
		/// <summary>
		/// This is always null here. In Visual Studio, an item that holds a nested project, as a
		/// solution folder's item does, returns that project.
		/// </summary>
		public Project SubProject { get { return null; } }

		public string Name
		{
			get { return System.IO.Path.GetFileName(fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar)); }
			set
			{
				string oldName = Name;
				string directory = System.IO.Path.GetDirectoryName(fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar));
				string newPath = System.IO.Path.Combine(directory, value) + (isFolder ? System.IO.Path.DirectorySeparatorChar.ToString() : "");
				HostProjectItem[] files = isFolder ? children.All().Where(i => !i.isFolder).ToArray() : new HostProjectItem[] { this };
				foreach(HostProjectItem file in files)
					project.RemoveFromProjectFile(file);
				if(isFolder)
					System.IO.Directory.Move(fullPath, newPath);
				else
					File.Move(fullPath, newPath);
				foreach(HostProjectItem item in children.All())
					item.fullPath = newPath + item.fullPath.Substring(fullPath.Length);
				fullPath = newPath;
				foreach(HostProjectItem file in files)
					project.AddToProjectFile(file);
				if(document != null)
					document.Renamed(newPath);
				project.DTE.MainWindow.SolutionChanged();
				project.DTE.HostEvents.ItemsEventsFor(project).RaiseItemRenamed(this, oldName);
			}
		}

		/// <summary>Removes the item from the project and deletes its file.</summary>
		public void Delete()
		{
			Remove();
			if(isFolder)
				System.IO.Directory.Delete(fullPath, true);
			else if(File.Exists(fullPath))
				File.Delete(fullPath);
		}

		/// <summary>Removes the item from the project; the file stays on disk.</summary>
		public void Remove()
		{
			if(Document != null)
				document.Window.Close(vsSaveChanges.vsSaveChangesNo);
			Collection.List.Remove(this);
			foreach(HostProjectItem file in isFolder ? children.All().Where(i => !i.isFolder).ToArray() : new HostProjectItem[] { this })
				project.RemoveFromProjectFile(file);
			project.DTE.MainWindow.SolutionChanged();
			project.DTE.HostEvents.ItemsEventsFor(project).RaiseItemRemoved(this);
		}

		/// <summary>Shows the item's node expanded in the host's solution view.</summary>
		public void ExpandView()
		{
			project.DTE.MainWindow.ExpandItem(this);
		}

		/// <summary>Opens the file in a document window (the same window while it is open) and returns it.</summary>
		public Window Open(string ViewKind = "{00000000-0000-0000-0000-000000000000}")
		{
			// ViewKind is ignored, and a file always opens in its one document window. Visual
			// Studio opens the view the GUID names, such as code or designer.
			if(isFolder)
				throw new InvalidOperationException("A folder can't be opened");
			return LoadDocument().Show();
		}

		public bool get_IsOpen(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}")
		{
			// ViewKind is ignored here: the item counts as open while its document is, whatever
			// view is asked for. Visual Studio checks the view that is named.
			return document != null && !document.IsClosed;
		}

		/// <summary>Saves the open document of the item to its file or to another.</summary>
		public void Save(string FileName = "")
		{
			if(document != null)
				document.SaveTo(string.IsNullOrEmpty(FileName) ? fullPath : System.IO.Path.GetFullPath(FileName));
		}

		public void SaveAs(string NewFileName)
		{
			Save(NewFileName);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A Properties collection whose values are read (and written) live.</summary>
	public class HostProperties : Properties
	{
		List<HostProperty> list = new List<HostProperty>();

		public void Add(string name, object value)
		{
			object stored = value;
			list.Add(new HostProperty(name, delegate { return stored; }, delegate(object newValue) { stored = newValue; }));
		}

		public void Add(string name, Func<object> getter, Action<object> setter = null)
		{
			list.Add(new HostProperty(name, getter, setter));
		}

		public int Count { get { return list.Count; } }

		public Property Item(object index)
		{
			if(index is int)
				return list[(int)index - 1];
			foreach(HostProperty property in list)
				if(string.Equals(property.Name, (string)index, StringComparison.OrdinalIgnoreCase))
					return property;
			throw new ArgumentException("No property " + index, "index");
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class HostProperty : Property
	{
		Func<object> getter;
		Action<object> setter;

		internal HostProperty(string name, Func<object> getter, Action<object> setter)
		{
			Name = name;
			this.getter = getter;
			this.setter = setter;
		}

		public string Name { get; private set; }

		public object Value
		{
			get { return getter(); }
			set
			{
				if(setter == null)
					throw new InvalidOperationException("The property " + Name + " is read-only");
				setter(value);
			}
		}
	}

	/// <summary>Paths of project files: backslashes from Windows project files, MSBuild wildcards.</summary>
	internal static class HostPaths
	{
		public static string Combine(string folder, string relative)
		{
			return Path.GetFullPath(Path.Combine(folder, relative.Replace('\\', Path.DirectorySeparatorChar)));
		}

		public static string Relative(string folder, string path)
		{
			Uri from = new Uri(folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar);
			return Uri.UnescapeDataString(from.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>The files an Include names: itself, or the matches of its * / ** / ? wildcards less the Remove patterns.</summary>
		public static IEnumerable<string> Expand(string folder, string include, List<string> removed)
		{
			if(include.IndexOfAny(new char[] { '*', '?' }) < 0)
			{
				string path = Combine(folder, include);
				if(File.Exists(path))
					yield return path;
				yield break;
			}
			Regex pattern = ToRegex(include);
			List<Regex> excluded = removed.Where(r => r.Trim() != "").Select(r => ToRegex(r.Trim())).ToList();
			foreach(string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string relative = file.Substring(folder.Length).Replace(Path.DirectorySeparatorChar, '/');
				if(relative.StartsWith("bin/") || relative.StartsWith("obj/"))
					continue;
				if(pattern.IsMatch(relative) && !excluded.Any(r => r.IsMatch(relative)))
					yield return file;
			}
		}

		static Regex ToRegex(string pattern)
		{
			string text = Regex.Escape(pattern.Replace('\\', '/'));
			text = text.Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*").Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]");
			return new Regex("^" + text + "$", RegexOptions.IgnoreCase);
		}
	}
}
