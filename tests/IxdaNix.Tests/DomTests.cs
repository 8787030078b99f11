/*
 * Drives the DOM and IDE wrappers through a host DTE that the Ide helper runs. Each test first
 * calls Open, which writes a project holding the given files, opens it as the solution, and looks
 * up its first file through the Solution singleton. Tests that open an editor close the active
 * document with SaveMode.No at the end, so the next test starts with no document open. The
 * debugger tests point HostDebugger.LocalsFile at a file, then unhook their handlers, stop the
 * debugger and clear the file in finally, because the Debugger wrapper is a singleton. The "IDE"
 * collection keeps xUnit from running these tests in parallel with other classes in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE.Host;
using IxdaNix.DOM;
using IxdaNix.IDE;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// The DOM and IDE wrappers (J7 to J11) as a plugin writer uses them, on the Visual Studio stand-in
	/// with a project of its own; then the faults found on their roads.
	/// </summary>
	[Collection("IDE")]
	public class DomTests
	{
		private const string Shapes =
			"using System;\n" +
			"namespace Demo\n" +
			"{\n" +
			"\t[Serializable]\n" +
			"\tpublic class Circle : Shape, IComparable\n" +
			"\t{\n" +
			"\t\tprivate double radius;\n" +
			"\t\tpublic double Radius { get { return radius; } }\n" +
			"\t\tpublic int CompareTo(object other) { return 0; }\n" +
			"\t}\n" +
			"\tpublic abstract class Shape\n" +
			"\t{\n" +
			"\t}\n" +
			"\tinternal interface IDrawable { void Draw(int x, int y); }\n" +
			"\tpublic enum Color { Red, Green }\n" +
			"}\n";

		/// <summary>
		/// Reuses the program source from DebugViewerTests, so both classes debug the same code.
		/// </summary>
		private const string Utility = DebugViewerTests.Utility;

		/// <summary>A project of the files given opened as the solution; the DOM's item of the first file.</summary>
		private static ProjectItem Open(out string folder, params string[] files)
		{
			// Callers pass the files as a name followed by its text, so files[0] is the name of
			// the first file.
			string project = Ide.Project(files);
			folder = Path.GetDirectoryName(project);
			Ide.Dte().Solution.Open(project);
			// Callers rely on the project being called Demo.
			return Solution.GetInstance().Projects["Demo"].Find(files[0]);
		}

		private static string Text(TextDocument document)
		{
			// Reads the whole document by taking an edit point at its start and reading up to its
			// end point.
			return document.StartPoint.CreateEditPoint().GetText(document.EndPoint);
		}

		[Fact]
		public void J7_Projects_items_find_add_from_text_open_and_the_item_added_event()
		{
			string folder;
			ProjectItem shapes = Open(out folder, "Shapes.cs", Shapes);
			Solution solution = Solution.GetInstance();
			Project demo = solution.Projects["Demo"];
			List<string> added = new List<string>();
			// Records the name of each item added, so the test can check that the event fires
			// exactly once.
			demo.ItemAdded += delegate(Project sender, ProjectItem item) { added.Add(item.Name); };

			Assert.Equal(1, solution.Projects.Count);
			Assert.Equal("Shapes.cs", shapes.Name);
			Assert.Equal(Path.Combine(folder, "Shapes.cs"), shapes.FullPath);
			Assert.Equal(BuildAction.Compile, shapes.BuildAction);
			Assert.Equal("Demo", demo.DefaultNamespace);

			// The file is written into the project folder on disk as well as added to the project.
			ProjectItem order = demo.ProjectItems.AddFromFileText("Order.cs", "namespace Demo { class Order { } }", false);
			Assert.True(File.Exists(Path.Combine(folder, "Order.cs")));
			// The lookup ignores case and returns the same wrapper instance that AddFromFileText
			// returned.
			Assert.Same(order, demo.Find("order.cs"));
			Assert.Equal(new[] { "Order.cs" }, added.ToArray());

			order.Open(ViewMode.Code);
			Assert.True(order.IsOpen(ViewMode.Code));
			Assert.Equal("Order.cs", Globals.ActiveDocument.Name);
			Assert.Same(order, Globals.ActiveDocument.ProjectItem);
			// Closes without saving, so later tests start with no document open.
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void J8_Classes_members_names_spans_and_the_element_at_the_caret()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			CodeFile file = item.CodeFile;

			// Only classes are listed; the interface and the enum are not.
			Assert.Equal(new[] { "Circle", "Shape" }, Names(file.Classes));
			CodeClass circle = (CodeClass) file.Classes["Circle"];
			Assert.Equal("Demo.Circle", circle.FullName);
			Assert.Equal(ElementKind.Class, circle.Kind);
			Assert.Equal(ElementAccess.Public, circle.Access);
			Assert.Equal(4, circle.StartPoint.Line);
			Assert.Equal(10, circle.EndPoint.Line);
			// Members come back in source order: the field, the property, then the method.
			Assert.Equal(new[] { "radius", "Radius", "CompareTo" }, Names(circle.Members));
			Assert.Equal("Demo.Shape", circle.Bases[0].FullName);
			Assert.Equal("System.IComparable", circle.ImplementedInterfaces[0].FullName);
			Assert.Equal("Serializable", circle.Attributes[0].Name);
			Assert.True(((CodeClass) file.Classes["Shape"]).IsAbstract);
			Assert.Equal(new[] { "IDrawable" }, Names(file.GetChildrenOfType(typeof(CodeInterface))));
			Assert.Equal(ElementAccess.Private, ((CodeVariable) circle.Members["radius"]).Access);

			item.Open(ViewMode.Code);
			TextSelection selection = Globals.ActiveSelection;
			selection.MoveToLineAndOffset(false, 9, 30);
			Assert.Equal("CompareTo", file.CodeElementFromPoint(ElementKind.Function, selection.ActivePoint).Name);
			Assert.Equal("Circle", file.CodeElementFromPoint(ElementKind.Class, selection.ActivePoint).Name);
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void J9_Insert_at_the_selection_find_and_replace_by_edit_point_line_changed_and_save()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			item.Open(ViewMode.Code);
			CodeFile file = item.CodeFile;
			List<int> changed = new List<int>();
			// Records the first line of each change.
			file.LineChanged += delegate(object sender, LineChangedEventArgs e) { changed.Add(e.Span.Start.Line); };

			TextSelection selection = Globals.ActiveSelection;
			selection.MoveToLineAndOffset(false, 2, 1);
			selection.Insert("// shapes\n");
			Assert.Equal("// shapes\n", selection.Text.Replace("\r\n", "\n"));
			Assert.Equal(new[] { 2 }, changed.ToArray());

			EditPoint point = selection.Parent.StartPoint.CreateEditPoint();
			Assert.True(point.FindPattern("class Shape", FindOptions.MatchCase));
			Assert.Equal(12, point.Line);
			EditPoint end = point.CreateEditPoint();
			end.EndOfLine();
			// Replaces everything from "class Shape" to the end of that line, so the "\tpublic
			// abstract " before it stays.
			point.ReplaceText(end, "class Polygon", 0);
			Assert.Equal("\tpublic abstract class Polygon", point.GetLine());
			// No other "class Shape" remains after the replace, so the search fails.
			Assert.False(point.FindPattern("class Shape", FindOptions.MatchCase));

			Globals.ActiveDocument.Save("");
			string saved = File.ReadAllText(Path.Combine(folder, "Shapes.cs"));
			// The saved file keeps the "\n" line endings of the text that was written.
			Assert.Contains("using System;\n// shapes\nnamespace Demo", saved);
			Assert.Contains("public abstract class Polygon\n", saved);
			Assert.True(Globals.ActiveDocument.Saved);
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void J10_Output_pane_command_window_task_list_and_a_linked_frame()
		{
			HostDTE dte = Ide.Dte();
			Globals.OutputWindow.WriteLine("Hello from a plugin");
			// The line lands in the host pane named IxdaNix and also in the wrapper's text
			// document.
			Assert.Contains("Hello from a plugin", dte.OutputWindow.Panes.List.Find(p => p.Name == "IxdaNix").Text);
			Assert.Contains("Hello from a plugin", Text(Globals.OutputWindow.TextDocument));

			CommandWindow command = CommandWindow.GetInstance();
			command.Clear();
			command.OutputString("first line\r\n");
			command.SendInput("View.TaskList", true);
			// The window echoes sent input after a ">" prompt, following the text already written.
			Assert.Equal("first line\n>View.TaskList\n", Text(command.TextDocument).Replace("\r\n", "\n"));

			TaskWindow.GetInstance().AddTaskItem("IxdaNix", "", "Check the shapes", TaskPriority.High, null, false, "Shapes.cs", 3, true, true);
			HostTaskItem task = dte.TaskList.HostTaskItems.List.Find(t => t.Description == "Check the shapes");
			Assert.Equal(3, task.Line);

			// A command window has no linked frame until one is made.
			Assert.Null(command.LinkedWindowFrame);
			LinkedWindowFrame frame = new LinkedWindowFrame(command, TaskWindow.GetInstance(), LinkedWindowStyle.Tabbed);
			// The frame holds both windows given to it.
			Assert.Equal(2, ((HostLinkedWindowFrame) frame.Object).Members.List.Count);
			frame.Close(SaveMode.No);
		}

		[Fact]
		public void J11_Start_break_and_stop_from_the_debug_menu_with_the_locals_read_in_break_mode()
		{
			string folder;
			Open(out folder, "DebugViewerUtility.cs", Utility);
			HostDTE dte = Ide.Dte();
			// The host debugger reads its locals from this file when it breaks.
			dte.HostDebugger.LocalsFile = Ide.LocalsFile(folder);
			IxdaNix.IDE.Debugger debugger = IxdaNix.IDE.Debugger.GetInstance();
			List<string> events = new List<string>();
			IxdaNix.IDE.Debugger.EnterRunModeEventHandler run = delegate(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e) { events.Add("run " + e.Reason); };
			IxdaNix.IDE.Debugger.EnterBreakModeEventHandler stop = delegate(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e) { events.Add("break " + e.Reason); };
			IxdaNix.IDE.Debugger.EnterDesignModeEventHandler design = delegate(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e) { events.Add("design " + e.Reason); };
			debugger.EnterRunMode += run;
			debugger.EnterBreakMode += stop;
			debugger.EnterDesignMode += design;
			try
			{
				dte.MainWindow.DebugStart.PerformClick();
				Assert.Equal(DebuggerMode.Run, debugger.CurrentMode);
				// Locals are available only in break mode, so they are null while the program
				// runs.
				Assert.Null(debugger.Locals);
				dte.MainWindow.DebugBreak.PerformClick();
				Assert.Equal(DebuggerMode.Break, debugger.CurrentMode);

				Expressions locals = debugger.Locals;
				Assert.Equal("System.Data.DataSet", locals["ds"].Type);
				Assert.Equal("{Orders}", locals["orders"].Value);
				Assert.Equal("2", locals["count"].Value);
				Assert.Equal("2", debugger.GetExpression("orders.Rows.Count", false, -1).Value);
				string xml = debugger.GetExpression("IxdaNixUtil.DebugViewerUtility.ConvertToXml(ds)", false, -1).Value;
				Assert.StartsWith("\"<Shop>\\n  <Orders>\\n    <Id>1</Id>", xml.Replace("\\r\\n", "\\n"));

				dte.MainWindow.DebugStop.PerformClick();
				Assert.Equal(DebuggerMode.Design, debugger.CurrentMode);
				// Each mode change raises its event once, with the reason the host gives.
				Assert.Equal(new[] { "run LaunchProgram", "break UserBreak", "design StopDebugging" }, events.ToArray());
			}
			finally
			{
				debugger.EnterRunMode -= run;
				debugger.EnterBreakMode -= stop;
				debugger.EnterDesignMode -= design;
				// Stops the host debugger even if an assert failed, so the next debugger test
				// starts in design mode.
				dte.HostDebugger.Stop(false);
				dte.HostDebugger.LocalsFile = null;
			}
		}

		/// <summary>
		/// Returns the element names in enumeration order, which lets the tests compare them as
		/// arrays.
		/// </summary>
		private static string[] Names(CodeElements elements)
		{
			List<string> names = new List<string>();
			foreach (CodeElement element in elements)
				names.Add(element.Name);
			return names.ToArray();
		}

		[Fact]
		public void The_code_file_of_an_item_is_made_once()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			item.Open(ViewMode.Code);
			// Repeated reads return the one cached wrapper rather than building a new one.
			Assert.Same(item.CodeFile, item.CodeFile);
			Assert.Same(Solution.GetInstance().ActiveFile, Solution.GetInstance().ActiveFile);
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void An_item_whose_window_was_closed_is_not_open()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			item.Open(ViewMode.Code);
			Assert.True(item.IsOpen(ViewMode.Code));
			item.Document.Close(SaveMode.No);
			Assert.False(item.IsOpen(ViewMode.Code));
			// Once its window is closed, the item has no document.
			Assert.Null(item.Document);
		}

		[Fact]
		public void Line_changed_tells_the_lines_and_the_kind_of_change()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			item.Open(ViewMode.Code);
			List<LineChangedEventArgs> changes = new List<LineChangedEventArgs>();
			item.CodeFile.LineChanged += delegate(object sender, LineChangedEventArgs e) { changes.Add(e); };

			EditPoint point = Globals.ActiveSelection.Parent.StartPoint.CreateEditPoint();
			point.MoveToLineAndOffset(7, 3);
			point.Insert("int a;\n\t\tint b;\n\t\t");
			Assert.Equal(7, changes[0].Span.Start.Line);
			Assert.Equal(9, changes[0].Span.Stop.Line);
			Assert.True(changes[0].Hint.NewLine && changes[0].Hint.MultiLine);

			point.Insert("x");
			Assert.False(changes[1].Hint.NewLine || changes[1].Hint.MultiLine);
			Assert.Equal(9, changes[1].Span.Start.Line);
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void Regions_are_found_with_the_ides_regular_expressions()
		{
			string folder;
			ProjectItem item = Open(out folder, "Regions.cs", "class A\n{\n\t#region Fields\n\tint a;\n\t#region Inner\n\tint b;\n\t#endregion\n\t#end region\n}\n");
			Regions regions = item.CodeFile.Regions;
			Assert.Equal(1, regions.Count);
			Assert.Equal("Fields", regions[0].Name);
			Assert.Equal(3, regions[0].Start.Line);
			Assert.Equal(8, regions[0].Stop.Line);
			Assert.Equal("Inner", regions[0].Children[0].Name);
		}

		[Fact]
		public void An_exception_in_the_locals_file_is_thrown_and_a_handler_may_let_the_program_run_on()
		{
			string folder;
			Open(out folder, "DebugViewerUtility.cs", Utility);
			HostDTE dte = Ide.Dte();
			IxdaNix.IDE.Debugger debugger = IxdaNix.IDE.Debugger.GetInstance();
			string locals = Path.Combine(folder, "thrown.xml");
			// A locals file that reports an unhandled exception makes the break raise
			// ExceptionNotHandled.
			File.WriteAllText(locals, "<Locals exception=\"System.InvalidOperationException\" message=\"No shop\" unhandled=\"true\"/>");
			List<string> thrown = new List<string>();
			ExceptionAction answer = ExceptionAction.Continue;
			// Whatever the handler puts in e.Action decides what the debugger does next.
			IxdaNix.IDE.Debugger.DebugExceptionEventHandler handler = delegate(IxdaNix.IDE.Debugger.DebugExceptionEventArgs e) { thrown.Add(e.Name + ": " + e.Description); e.Action = answer; };
			debugger.ExceptionNotHandled += handler;
			try
			{
				dte.HostDebugger.BreakAtBreakpoint(locals);
				Assert.Equal(new[] { "System.InvalidOperationException: No shop" }, thrown.ToArray());
				// Continue lets the program run on instead of breaking.
				Assert.Equal(DebuggerMode.Run, debugger.CurrentMode);

				answer = ExceptionAction.Break;
				dte.HostDebugger.BreakAtBreakpoint(locals);
				Assert.Equal(DebuggerMode.Break, debugger.CurrentMode);
				Assert.Equal(DebugEventReason.ExceptionNotHandled, debugger.LastBreakReason);
				// In break mode the exception shows up as the $exception local.
				Assert.Equal("{System.InvalidOperationException: No shop}", debugger.Locals["$exception"].Value);
			}
			finally
			{
				debugger.ExceptionNotHandled -= handler;
				dte.HostDebugger.Stop(false);
				dte.HostDebugger.LocalsFile = null;
			}
		}

		[Fact]
		public void Removing_one_of_two_overloads_removes_that_one()
		{
			string folder;
			// Two methods share the name Draw, so removal has to pick the one passed in by
			// instance.
			ProjectItem item = Open(out folder, "Pen.cs", "class Pen\n{\n\tvoid Draw(int x) { }\n\tvoid Draw(string s) { }\n}\n");
			CodeElements members = ((CodeClass) item.CodeFile.Classes["Pen"]).Members;
			CodeElement second = members[1];
			members.Remove(second);
			// Only the string overload was removed; the int overload remains.
			Assert.Equal(1, members.Count);
			Assert.False(members.Contains(second));
		}

		[Fact]
		public void One_live_wrapper_per_element_and_none_after_it_is_disposed()
		{
			string folder;
			ProjectItem item = Open(out folder, "Shapes.cs", Shapes);
			CodeFile file = item.CodeFile;
			CodeClass circle = (CodeClass) file.Classes["Circle"];
			((CodeProperty) circle.Members["Radius"]).Dispose();
			// After the property's wrapper is disposed, a new lookup still finds the member
			// through a fresh wrapper.
			Assert.Equal("Radius", circle.Members["Radius"].Name);
			CodeFunction draw = (CodeFunction) ((CodeInterface) file.GetChildrenOfType(typeof(CodeInterface))[0]).Members["Draw"];
			((CodeParameter) draw.Parameters["x"]).Dispose();
			Assert.Equal("x", draw.Parameters["x"].Name);

			item.Open(ViewMode.Code);
			List<int> changed = new List<int>();
			file.LineChanged += delegate(object sender, LineChangedEventArgs e) { changed.Add(e.Span.Start.Line); };
			// Disposing the file unhooks it, so the insert below raises no LineChanged.
			file.Dispose();
			Globals.ActiveSelection.Insert("// shapes\n");
			Assert.Empty(changed);

			EditPoint point = Globals.ActiveSelection.Parent.StartPoint.CreateEditPoint();
			// Asking for the wrapper of the same raw edit point returns the live wrapper already
			// made.
			Assert.Same(point, EditPoint.GetInstance((EnvDTE.EditPoint) point.Object));
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void Attributes_of_a_struct_and_a_property_and_the_accessors_are_among_their_children()
		{
			string folder;
			ProjectItem item = Open(out folder, "Point.cs", "using System;\nnamespace Demo\n{\n\t[Serializable]\n\tpublic struct Point\n\t{\n\t\tprivate int x;\n\t\t[Obsolete]\n\t\tpublic int X { get { return x; } set { x = value; } }\n\t}\n}\n");
			CodeFile file = item.CodeFile;
			// The search descends into the struct and its property, so it finds both attributes.
			Assert.Equal(new[] { "Serializable", "Obsolete" }, Names(file.GetChildrenOfType(typeof(CodeAttribute))));
			CodeProperty x = (CodeProperty) ((CodeStruct) file.GetChildrenOfType(typeof(CodeStruct))[0]).Members["X"];
			// The get and set accessors count as the property's function children.
			Assert.Equal(2, x.GetChildrenOfType(typeof(CodeFunction)).Count);
		}

		/// <summary>Removes the project Demo as the IDE does; its raw project comes back, its old wrapper is dropped.</summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static EnvDTE.Project RemoveDemo()
		{
			Project old = Solution.GetInstance().Projects["Demo"];
			old.Delete();
			return (EnvDTE.Project) old.Object;
		}

		private static void Collect()
		{
			// Finalizers can release objects that only a later collection frees, so several rounds
			// are run.
			for (int i = 0; i < 3; i++)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		[Fact]
		public void A_wrapper_made_after_the_old_one_was_dropped_stays_when_the_old_one_is_collected()
		{
			string folder;
			Open(out folder, "Shapes.cs", Shapes);
			EnvDTE.Project raw = RemoveDemo();
			// A new wrapper is made for the raw project after the old one was dropped.
			Project fresh = Project.GetInstance(raw);
			Collect();
			// Collecting the old wrapper must not evict the entry for the new one.
			Assert.Same(fresh, Project.GetInstance(raw));

			Ide.Start();
			Solution solution = Solution.GetInstance();
			Collect();
			// The Solution singleton survives a collection after the restart.
			Assert.Same(solution, Solution.GetInstance());
			List<string> opened = new List<string>();
			solution.Opened += delegate { opened.Add(solution.FileName); };
			Open(out folder, "Shapes.cs", Shapes);
			// Opening a project raises Opened once on the surviving solution.
			Assert.Equal(1, opened.Count);
		}
	}
}
