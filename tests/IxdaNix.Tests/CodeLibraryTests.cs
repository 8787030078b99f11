/*
 * Runs the code library against a real database: its folders, items and code rows, the viewer and
 * editor controls, the connection page, the keyword templates and the version check. The
 * constructor points IXDANIX_SQL_ROOT at a new temporary folder, marks compression licensed,
 * restores the backup as CodeLibrary and stores its connection string in the global properties.
 * Dispose undoes each of these and deletes the folder. xUnit builds a new instance for every test,
 * so each test starts from a freshly restored library. Tests that need a second library restore
 * one named Other and switch the global connection to it. Reflection helpers reach private fields
 * and handlers, and Answer closes modal boxes so that the calls showing them return.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using IxdaNix.CodeLibrary;
using Xunit;
using Library = IxdaNix.CodeLibrary.CodeLibrary;

namespace IxdaNix.Tests
{
	/// <summary>
	/// CodeLibrary (008, J17-J22) on a library restored from the installer's CodeLibrary.db through the SQL Server
	/// stand-in, under a data root of its own (IXDANIX_SQL_ROOT).
	/// </summary>
	[Collection("IDE")]
	public class CodeLibraryTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test gets a folder of its
		/// own, which Dispose deletes with everything in it.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "codelibrary-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Kept so Dispose can put it back. When the variable was unset this is null, and setting
		/// null later removes the variable again.
		/// </summary>
		private readonly string oldRoot = Environment.GetEnvironmentVariable("IXDANIX_SQL_ROOT");
		/// <summary>
		/// The connection in force before the test, or "" when none is stored. Dispose writes it
		/// back.
		/// </summary>
		private readonly string oldConnection = Globals.Properties.GetProperty(Library.CONNECTIONKEY, "");
		private readonly string connection;

		public CodeLibraryTests()
		{
			// Set before Restore runs, so the restored databases belong to this test's folder.
			Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", root);
			// notes and code are compressed: the tests' own call marks the Xceed stand-in licensed
			Xceed.Compression.Licenser.Licensed = true;
			connection = Restore("CodeLibrary");
			// new Library() takes its connection from this property. That is why tests switch
			// libraries by setting it before constructing one.
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, connection);
		}

		/// <summary>
		/// Runs after every test, whether it passed or failed, in the reverse order of the
		/// constructor.
		/// </summary>
		public void Dispose()
		{
			Xceed.Compression.Licenser.Licensed = false;
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, oldConnection);
			Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", oldRoot);
			Directory.Delete(root, true);
		}

		#region Helpers
		/// <summary>Restores the installer's backup as a database of the local server; its connection string.</summary>
		private static string Restore(string database)
		{
			// Connects with an empty login and password. Tests call this again with "Other" to get
			// a second, separate library on the same server.
			DMOHelper dmo = new DMOHelper();
			dmo.Connect("(local)", "", "");
			dmo.RestoreDatabase(database, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CodeLibrary.db"));
			dmo.Disconnect();
			// in the order the connection page writes it
			return "Data Source=(local);Integrated Security=SSPI;Initial Catalog=" + database;
		}

		/// <summary>
		/// Always queries the database restored by the constructor, even after a test has switched
		/// the global connection to another library.
		/// </summary>
		private object Scalar(string sql, params SqlParameter[] parameters)
		{
			return SqlObjects.SqlHelper.ExecuteScalar(connection, CommandType.Text, sql, parameters);
		}

		/// <summary>
		/// The method is found by name among public and private instance methods. An overloaded
		/// name makes GetMethod throw, and a missing one gives null and so a
		/// NullReferenceException. An exception inside the method arrives wrapped in
		/// TargetInvocationException.
		/// </summary>
		private static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		/// <summary>
		/// Finds only non-public instance fields visible on the object's own type. A private field
		/// declared in a base class is not found, and a wrong name gives a NullReferenceException.
		/// </summary>
		private static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>Answers the modal box titled Title with Result once it shows; Answered tells whether it did.</summary>
		private sealed class Answer : IDisposable
		{
			/// <summary>
			/// A Windows Forms timer ticks on this thread's message loop. A modal dialog keeps
			/// pumping that loop, so the tick runs while ShowDialog is still waiting.
			/// </summary>
			private readonly Timer timer = new Timer();
			public bool Answered;

			public Answer(string title, DialogResult result)
			{
				timer.Interval = 100;
				// Each tick, every 100 ms, scans the open forms for the first visible one whose
				// caption equals the title. Hidden forms with the same caption are skipped.
				timer.Tick += delegate
				{
					foreach(Form form in Application.OpenForms)
					{
						if(form.Text != title || !form.Visible) continue;
						// The timer is stopped first so the box is answered only once. Setting
						// DialogResult on a modal form closes it, and its ShowDialog returns that
						// result.
						timer.Stop();
						Answered = true;
						form.DialogResult = result;
						return;
					}
				};
				// Starts at once, so it can answer a box shown by the very next call. If no such
				// box ever appears, Answered stays false and the test's assertion reports it.
				timer.Start();
			}

			public void Dispose()
			{
				// Disposing also stops a timer that never found its box.
				timer.Dispose();
			}
		}

		/// <summary>A folder with a subfolder, and an item with C# code, a keyword and notes in the folder.</summary>
		private static Category MakeFolder(Library library, string name, string keyword)
		{
			// The folder, its Sub folder and the item are written as they are added. The notes go
			// in with item.Save and the code with code.Save.
			Category folder = library.Categories.AddNew(name);
			folder.Categories.AddNew("Sub");
			Item item = folder.Items.AddNew("Loop");
			item.Notes = "{\\rtf1 notes}";
			item.Save(false);
			// Index 0 is treated as C#: the tests read the keyword back through CSharp, and they
			// expect the item at index 1 to have no keyword.
			ItemCode code = item.CodeItems[0];
			code.Keyword = keyword;
			code.Code = "for(int i = 0; i < n; i++)\r\n{\r\n\t{CURSOR}\r\n}";
			code.Save();
			return folder;
		}

		private static ItemCode CSharp(Item item)
		{
			// Picks the code row by language name. It gives null when no language is called "C#",
			// and the caller then fails with a NullReferenceException.
			foreach(ItemCode code in item.CodeItems)
				if(code.Language.Name == "C#") return code;
			return null;
		}
		#endregion

		#region Jobs
		[Fact]
		public void J17_FoldersAndItemsAreSavedAndReadBack()
		{
			Library library = new Library();
			Category folder = MakeFolder(library, "Loops", "fori17");
			Category other = library.Categories.AddNew("Other");
			// Renames the folder, moves the item into Other, and moves Sub to the top level with a
			// null parent. The reload below then checks all three changes.
			folder.Name = "Loops 2";
			folder.Notes = "{\\rtf1 folder}";
			folder.Save(false);
			folder.Items["Loop"].SetParent(other);
			folder.Categories["Sub"].SetParent(null);

			Library again = new Library();
			// Names sorts the names, so the comparison does not depend on the order the library
			// loads them in. Sub is listed because it now has no parent.
			Assert.Equal(new[] { "Loops 2", "Other", "Sub" }, Names(again.Categories));
			Assert.Equal("{\\rtf1 folder}", again.Categories["Loops 2"].Notes);
			Assert.Empty(again.Categories["Loops 2"].Items);
			Item item = again.Categories["Other"].Items["Loop"];
			Assert.Equal("{\\rtf1 notes}", item.Notes);
			// An item has one code row for each language, even though only the C# row was given
			// code.
			Assert.Equal(again.Languages.Count, item.CodeItems.Count);
			Assert.Equal("fori17", CSharp(item).Keyword);
			Assert.StartsWith("for(int i", CSharp(item).Code);

			// Deleting Other also deletes its item and that item's code. The whole ItemCode table
			// counts 0 only if the restored backup holds no code rows of its own.
			again.Categories["Other"].Delete();
			Library third = new Library();
			Assert.False(third.Categories.Contains("Other"));
			Assert.Equal(0, (int)Scalar("SELECT COUNT(*) FROM ItemCode"));
		}

		[Fact]
		public void J17_ViewerShowsTheLibraryAndSavesAnItemsCode()
		{
			Library library = new Library();
			MakeFolder(library, "Loops", "fori17v");
			CodeLibraryViewerControl viewer = new CodeLibraryViewerControl();
			using(Form window = new Form())
			{
				window.Controls.Add(viewer);
				window.Show();
				// A second Library reads back what MakeFolder saved, not the objects held in
				// memory.
				viewer.LoadLibrary(new Library());
				TreeView tree = Field<TreeView>(viewer, "tvwLib");
				TabControl tabs = Field<TabControl>(viewer, "tabControl1");
				// One tab besides those for the languages. Tab 1 holds the editor of the first
				// language, C#, as the check below relies on.
				Assert.Equal(1 + library.Languages.Count, tabs.TabCount);

				// The tree has a single top node. Its first child is Loops, the only folder in the
				// restored library.
				TreeNode folder = tree.Nodes[0].Nodes[0];
				tree.SelectedNode = folder;
				TreeNode itemNode = null;
				// Sub is also a child of the folder, so only nodes tagged with an Item are kept.
				foreach(TreeNode n in folder.Nodes)
					if(n.Tag is Item) itemNode = n;
				Assert.Equal("Loop", itemNode.Text);
				tree.SelectedNode = itemNode;
				CodeEditor editor = (CodeEditor)tabs.TabPages[1].Controls[0];
				Assert.StartsWith("for(int i", editor.SourceCode);

				Field<TextBox>(viewer, "ItemName").Text = "Loop renamed";
				Field<Syncfusion.Windows.Forms.Edit.EditControl>(editor, "Code").Text = "while(true) {}";
				// PerformSave is private and is reached by reflection. It saves the new name and
				// code and renames the selected node.
				Call(viewer, "PerformSave");
				Assert.Equal("Loop renamed", tree.SelectedNode.Text);

				string other = Restore("Other");
				// The tree is rebuilt from the empty Other library, and the new connection string
				// is written to the global property.
				viewer.RefreshConnection(other);
				Assert.Empty(tree.Nodes[0].Nodes);
				Assert.Equal(other, Globals.Properties.GetProperty(Library.CONNECTIONKEY, ""));
			}
			// Points the property back at this test's library, since the viewer moved it to Other,
			// before reading the saved code back.
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, connection);
			Item item = new Library().Categories["Loops"].Items["Loop renamed"];
			Assert.Equal("while(true) {}", CSharp(item).Code);
		}

		[Fact]
		public void J18_ExportedFolderIsImportedIntoAnotherFolderAndIntoAnotherLibrarysRoot()
		{
			Library library = new Library();
			Category folder = MakeFolder(library, "Loops", "fori18");
			XmlDocument export = new XmlDocument();
			// WriteToXml builds the element in the given document but leaves appending it to the
			// caller. The file lies under root, so Dispose removes it.
			export.AppendChild(folder.WriteToXml(export));
			string file = Path.Combine(root, "Loops.clx");
			export.Save(file);

			Category target = library.Categories.AddNew("Target");
			target.Import(FileServices.ReadXmlFile(file).DocumentElement);
			Library again = new Library();
			Category copy = again.Categories["Target"].Categories["Loops"];
			// The import creates new rows with new IDs inside Target. The original Loops stays at
			// the top level, as the last check shows.
			Assert.NotEqual(folder.ID, copy.ID);
			Assert.True(copy.Categories.Contains("Sub"));
			Assert.StartsWith("for(int i", CSharp(copy.Items["Loop"]).Code);
			Assert.True(again.Categories["Loops"].Items.Contains("Loop"));

			// From here on new Library() opens Other. Dispose resets the property whatever
			// happens.
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, Restore("Other"));
			Library other = new Library();
			// Library.Import takes a whole document, here with a folder element as its root, and
			// returns true when it succeeds.
			Assert.True(other.Import(FileServices.ReadXmlFile(file)));
			Assert.Equal("fori18", CSharp(other.Categories["Loops"].Items["Loop"]).Keyword);
		}

		[Fact]
		public void J18_ImportUpdateAddsAWholeLibrarysExport()
		{
			string otherConnection = Restore("Other");
			// The export is made from Other, and the connection is then switched back so the
			// import lands in this test's library.
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, otherConnection);
			Library source = new Library();
			MakeFolder(source, "Shared", "forshared");
			XmlDocument export = new XmlDocument();
			export.AppendChild(source.WriteToXml(export));
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, connection);

			Assert.True(new Library().Import(export));
			Item item = new Library().Categories["Shared"].Items["Loop"];
			Assert.Equal("forshared", CSharp(item).Keyword);
			Assert.True(new Library().Categories["Shared"].Categories.Contains("Sub"));
		}

		[Fact]
		public void J19_TestConnectionAcceptsOnlyALibrary()
		{
			// Only the restored library passes. master is reachable but is not a library, the
			// server "nowhere" cannot be reached, and "" is no connection string at all.
			Assert.True(Library.TestConnectionString(connection, false));
			Assert.False(Library.TestConnectionString("Data Source=(local);Initial Catalog=master", false));
			Assert.False(Library.TestConnectionString("Data Source=nowhere;Initial Catalog=CodeLibrary", false));
			Assert.False(Library.TestConnectionString("", false));

			IxdaNix.DefaultPlugins.CodeLibrary.CodeLibraryConnection page = new IxdaNix.DefaultPlugins.CodeLibrary.CodeLibraryConnection();
			using(Form preferences = new Form())
			{
				// shown, as in Preferences: it loads its settings then
				preferences.Controls.Add(page);
				// Shown, so the page loads the stored connection. That connection is a valid
				// library, so Import starts enabled.
				preferences.Show();
				Button import = Field<Button>(page, "cmdImport");
				Assert.True(import.Enabled);

				IxdaNix.Connections.EditConnectionUI ui = Field<IxdaNix.Connections.EditConnectionUI>(page, "editConnectionUI1");
				ui.ConnectionString = "Data Source=(local);Integrated Security=SSPI;Initial Catalog=master";
				// A failed test shows a modal box with this caption. Answer closes it so
				// cmdTest_Click returns, and the failure disables Import.
				using(Answer ok = new Answer("Error connecting to Code Library Database", DialogResult.OK))
				{
					Call(page, "cmdTest_Click", null, EventArgs.Empty);
					Assert.True(ok.Answered);
				}
				Assert.False(import.Enabled);
				ui.ConnectionString = connection;
				using(Answer ok = new Answer("Test Connection", DialogResult.OK))
				{
					Call(page, "cmdTest_Click", null, EventArgs.Empty);
					Assert.True(ok.Answered);
				}
				Assert.True(import.Enabled);
			}
		}

		[Fact]
		public void J19_ParsedConnectionKeepsItsLoginAndDatabase()
		{
			IxdaNix.Connections.EditConnectionUI ui = new IxdaNix.Connections.EditConnectionUI();
			using(Form window = new Form())
			{
				window.Controls.Add(ui);
				window.Show();
				// With SQL Server authentication the login is parsed into the fields, and the
				// rebuilt string keeps User ID and Password next to each other.
				ui.ConnectionString = "Data Source=(local);Integrated Security=False;User ID=sa;Password=pw;Initial Catalog=CodeLibrary";
				Assert.True(ui.UseSQLServerAuthentication);
				Assert.Equal("sa", ui.UserID);
				Assert.Contains("User ID=sa;Password=pw;", ui.ConnectionString);
				ui.ConnectionString = connection;
				Assert.True(ui.UseWindowsAuthentication);
				// Spaces after the semicolons and a different order of keys still parse to Windows
				// authentication and the same database.
				ui.ConnectionString = "Data Source=(local); Initial Catalog=CodeLibrary; Integrated Security=SSPI";
				Assert.True(ui.UseWindowsAuthentication);
				Assert.Equal("CodeLibrary", ui.Database);
			}
		}

		[Fact]
		public void J19_StartedNamedInstanceIsTheServerConnected()
		{
			DMOHelper dmo = new DMOHelper();
			// Starts the named instance SECOND and creates a database there. The next two checks
			// show that it is visible only on SECOND and not on the default instance.
			Assert.True(dmo.Start("(local)\\SECOND"));
			Assert.NotNull(dmo.CreateDatabase("Started"));
			dmo.Disconnect();

			dmo.Connect("(local)\\SECOND", "", "");
			Assert.Contains("Started", (object[])dmo.Databases);
			dmo.Connect("(local)", "", "");
			Assert.DoesNotContain("Started", (object[])dmo.Databases);
		}

		[Fact]
		public void J20_EditorButtonsEditTheCodeAndSaveIt()
		{
			Item item = MakeFolder(new Library(), "Loops", "fori20").Items["Loop"];
			CodeEditor editor = new CodeEditor();
			using(Form window = new Form())
			{
				window.Controls.Add(editor);
				window.Show();
				editor.SourceCodeItem = CSharp(item);
				Syncfusion.Windows.Forms.Edit.EditControl code = Field<Syncfusion.Windows.Forms.Edit.EditControl>(editor, "Code");
				ToolBar toolbar = Field<ToolBar>(editor, "tbrCodeEditor");
				Action<string> click = delegate(string tag)
				{
					foreach(ToolBarButton b in toolbar.Buttons)
						if((string)b.Tag == tag) Call(editor, "tbrCodeEditor_ButtonClick", toolbar, new ToolBarButtonClickEventArgs(b));
				};

				code.Select(1, 1, 2, 2);
				click("tbComment");
				Assert.StartsWith("//for(int i", editor.SourceCode);
				Assert.Contains("\r\n//{\r\n", editor.SourceCode);
				click("tbUndo");
				Assert.StartsWith("for(int i", editor.SourceCode);
				click("tbRedo");
				Assert.StartsWith("//for", editor.SourceCode);
				click("tbUnComment");
				Assert.StartsWith("for(int i", editor.SourceCode);
				// After the four toolbar edits the text is back to the saved code, and IsDirty is
				// false. Typing new text below makes it true.
				Assert.False(editor.IsDirty);

				code.Text = "new text";
				Assert.True(editor.IsDirty);
				editor.Save();
			}
			// Read back through a new Library, so this checks the database and not the editor's
			// copy.
			Assert.Equal("new text", CSharp(new Library().Categories["Loops"].Items["Loop"]).Code);
		}

		/// <summary>The add-in started in the Visual Studio stand-in, on this library, with a project of one file open.</summary>
		private IxdaNix.DOM.ProjectItem OpenInIde(string file, string text)
		{
			EnvDTE.Host.HostDTE dte = Ide.Dte();
			// The connection is stored after the IDE object is obtained and before the solution
			// opens.
			Globals.Properties.SetProperty(Library.CONNECTIONKEY, connection);
			dte.Solution.Open(Ide.Project(file, text));
			IxdaNix.DOM.ProjectItem item = IxdaNix.DOM.Solution.GetInstance().Projects["Demo"].Find(file);
			item.Open(IxdaNix.DOM.ViewMode.Code);
			return item;
		}

		private static string DocumentText()
		{
			IxdaNix.DOM.TextDocument document = Globals.ActiveSelection.Parent;
			// CRLF is turned into LF, so the checks can be written with "\n" whatever line ends
			// the document uses.
			return document.StartPoint.CreateEditPoint().GetText(document.EndPoint).Replace("\r\n", "\n");
		}

		[Fact]
		public void J20_PasteAsSelectionMethodAndFile()
		{
			Item item = MakeFolder(new Library(), "Loops", "fori20p").Items["Loop"];
			ItemCode code = CSharp(item);
			code.Code = "// {USERNAME}\r\nDo();{CURSOR}";
			code.Save();
			IxdaNix.DOM.ProjectItem program = OpenInIde("Program.cs", "namespace Demo\n{\n\tpublic class Program\n\t{\n\t\tpublic static void Main()\n\t\t{\n\t\t\t\n\t\t}\n\t}\n}\n");
			string folder = Path.GetDirectoryName(program.FullPath);
			CodeEditor editor = new CodeEditor();
			using(Form window = new Form())
			{
				window.Controls.Add(editor);
				window.Show();
				editor.CodeLanguage = code.Language;
				editor.SourceCodeItem = code;
				ToolBar toolbar = Field<ToolBar>(editor, "tbrCodeEditor");
				Action<string> click = delegate(string tag)
				{
					foreach(ToolBarButton b in toolbar.Buttons)
						if((string)b.Tag == tag) Call(editor, "tbrCodeEditor_ButtonClick", toolbar, new ToolBarButtonClickEventArgs(b));
				};

				Globals.ActiveSelection.MoveToLineAndOffset(false, 7, 4);
				click("tbPasteSelection");
				string text = DocumentText();
				Assert.Contains("// " + Environment.UserName + "\n", text);
				Assert.DoesNotContain("{CURSOR}", text);
				// {CURSOR} was on the snippet's second line, so the caret ends on the line holding
				// "Do();". The tag text itself is removed.
				Assert.Equal("Do();", Globals.ActiveSelection.Parent.StartPoint.CreateEditPoint().GetLines(Globals.ActiveSelection.CurrentLine, Globals.ActiveSelection.CurrentLine + 1).Trim());

				click("tbPasteMethod");
				// Spaces and tabs are stripped before comparing. The ending shows the pasted
				// method placed after Main, just ahead of the class and namespace braces.
				Assert.EndsWith("Do();\n}\n}", System.Text.RegularExpressions.Regex.Replace(DocumentText(), "[ \t]", "").TrimEnd());
				// Closed without saving, so the file paste below starts from a fresh state.
				Globals.ActiveDocument.Close(IxdaNix.DOM.SaveMode.No);

				// Writes Loop.cs, named after the item, next to Program.cs. It adds the file to
				// project Demo and opens it as the active document.
				click("tbPasteFile");
				Assert.Contains("Do();", File.ReadAllText(Path.Combine(folder, "Loop.cs")));
				Assert.NotNull(IxdaNix.DOM.Solution.GetInstance().Projects["Demo"].Find("Loop.cs"));
				Assert.Equal("Loop.cs", Globals.ActiveDocument.Name);
				Globals.ActiveDocument.Close(IxdaNix.DOM.SaveMode.No);
			}
		}

		[Fact]
		public void J21_SharpInsertReplacesTheKeywordWithItsCode()
		{
			Item item = MakeFolder(new Library(), "Loops", "fori21s").Items["Loop"];
			OpenInIde("Program.cs", "namespace Demo\n{\n\tclass Program\n\t{\n\t\tstatic void Main()\n\t\t{\n\t\t\tfori21s\n\t\t\tnosuchword\n\t\t}\n\t}\n}\n");
			UserTemplates sharpInsert = new UserTemplates();

			// Offset 14 is the end of "\t\t\tnosuchword", which is 13 characters long. An unknown
			// word leaves the line as it was.
			Globals.ActiveSelection.MoveToLineAndOffset(false, 8, 14);
			// The argument array holds one null. Passing null alone would make the params array
			// itself null.
			Call(sharpInsert, "KeyEventHandler", new object[] { null });
			Assert.Contains("\t\t\tnosuchword\n", DocumentText());

			// Offset 11 is the end of "\t\t\tfori21s", which is 10 characters long.
			Globals.ActiveSelection.MoveToLineAndOffset(false, 7, 11);
			Call(sharpInsert, "KeyEventHandler", new object[] { null });
			string text = DocumentText();
			Assert.DoesNotContain("fori21s", text);
			Assert.DoesNotContain("{CURSOR}", text);
			Assert.Contains("for(int i = 0; i < n; i++)", text);
			Assert.Equal(9, Globals.ActiveSelection.CurrentLine);
			Globals.ActiveDocument.Close(IxdaNix.DOM.SaveMode.No);
		}

		[Fact]
		public void J21_KeywordGivesItsCodeWithTheTagsFilled()
		{
			Item item = MakeFolder(new Library(), "Loops", "fori21").Items["Loop"];
			ItemCode code = CSharp(item);
			code.Code = "// {USERNAME} {DATE}\r\n{CURSOR}";
			code.Save();

			string text = Library.GetKeywordCode("fori21");
			// {USERNAME} and {DATE} are filled, the date as today's short date, while {CURSOR} is
			// left for the caller to handle.
			Assert.Equal("// " + Environment.UserName + " " + DateTime.Today.ToShortDateString() + "\r\n{CURSOR}", text);
		}

		[Fact]
		public void J22_OldLibraryIsUpdatedWhenTheUserAgrees()
		{
			// Makes the library look out of date: a different version ID, and no record of the
			// GetItemCode procedure.
			Scalar("UPDATE Version SET VersionID = '00000000-0000-0000-0000-000000000001'");
			Scalar("DELETE FROM SysObjects WHERE name = 'GetItemCode'");
			bool current;
			using(Answer yes = new Answer("CodeLibrary database out of date", DialogResult.Yes))
			{
				// The check asks with a Yes/No box. Answered Yes, it updates the library and
				// reports it as current.
				current = CodeLibraryPlugin.CheckLibraryVersion();
				Assert.True(yes.Answered);
			}

			Assert.True(current);
			Assert.Equal(new Guid("EBF4944C-4815-4a26-BE50-843E4C2175EC"), Scalar("SELECT VersionID FROM Version"));
			// The update restored the version ID and recreated GetItemCode as a stored procedure,
			// type 'P'.
			Assert.NotNull(Scalar("SELECT id FROM SysObjects WHERE name='GetItemCode' AND type='P'"));
			Assert.Equal(2, new Library().Languages.Count);
		}
		#endregion

		#region Faults
		[Fact]
		public void UnlicensedCompressionRefusesToSaveOrReadCode()
		{
			MakeFolder(new Library(), "Loops", "forlicence");
			// Turned off only after MakeFolder has saved. Reading and writing the code then both
			// throw LicenseException.
			Xceed.Compression.Licenser.Licensed = false;
			ItemCode code = CSharp(new Library().Categories["Loops"].Items["Loop"]);
			Assert.Throws<System.ComponentModel.LicenseException>(() => code.Code);
			Assert.Throws<System.ComponentModel.LicenseException>(() => code.Code = "while(true) {}");
		}

		[Fact]
		public void UnknownKeywordIsNoTemplate()
		{
			UserTemplates plugin = new UserTemplates();
			// An unknown keyword gives "" from the library and null from the template plugin.
			Assert.Equal("", Library.GetKeywordCode("nosuchkeyword"));
			Assert.Null(Call(plugin, "RetrieveTemplate", "nosuchkeyword"));
		}

		[Fact]
		public void ImportedEmptyNotesAndCodeAreStoredAsNull()
		{
			XmlDocument update = new XmlDocument();
			update.LoadXml("<CodeLibrary><Categories><Category><ID>6f1d7d2e-63e5-4c6b-9a86-3b9f0d2d4c11</ID><Name>Empty</Name><Notes/>"
				+ "<Categories/><Items><Item><ID>0b3a8f5e-51a9-4a35-8cf4-5d0f3f2a7e22</ID><Name>Blank</Name><Notes/><CodeItems><ItemCode>"
				+ "<Language>95783c5a-07b1-4175-b789-7c09d4573889</Language><Keyword>blank</Keyword><Code/></ItemCode></CodeItems></Item></Items>"
				+ "</Category></Categories><Languages/></CodeLibrary>");
			// The Notes and Code elements are empty. The checks below show they are stored as NULL
			// and read back as "".
			Assert.True(new Library().Import(update));

			Assert.IsType<DBNull>(Scalar("SELECT Notes FROM Category WHERE Name = 'Empty'"));
			Assert.IsType<DBNull>(Scalar("SELECT Notes FROM Item WHERE Name = 'Blank'"));
			Assert.IsType<DBNull>(Scalar("SELECT Code FROM ItemCode WHERE Keyword = 'blank'"));
			Category category = new Library().Categories["Empty"];
			Assert.Equal("", category.Notes);
			Item item = category.Items["Blank"];
			Assert.Equal("", item.Notes);
			Assert.Equal("", CSharp(item).Code);
			Assert.Equal("blank", CSharp(item).Keyword);
		}

		[Fact]
		public void ItemCodeHasOneRowPerLanguageInTabOrder()
		{
			Item item = MakeFolder(new Library(), "Loops", "fororder").Items["Loop"];
			Library library = new Library();
			Item again = library.Categories["Loops"].Items["Loop"];
			Assert.Equal(library.Languages.Count, again.CodeItems.Count);
			// Code rows come back in the order of the library's languages, one row for each.
			for(int i = 0; i < library.Languages.Count; i++)
				Assert.Equal(library.Languages[i].ID, again.CodeItems[i].Language.ID);
			// MakeFolder set a keyword only on the row at index 0.
			Assert.Equal("", again.CodeItems[1].Keyword);
		}

		[Fact]
		public void DeletedItemTakesItsCodeAlong()
		{
			Item item = MakeFolder(new Library(), "Loops", "fordelete").Items["Loop"];
			item.Delete();
			// Deleting the item removes its code rows, so its keyword no longer finds any code.
			Assert.Equal(0, (int)Scalar("SELECT COUNT(*) FROM ItemCode WHERE ItemID = @ItemID", new SqlParameter("@ItemID", item.ID)));
			Assert.Equal("", Library.GetKeywordCode("fordelete"));
		}

		[Fact]
		public void ViewingAnItemOrNoNodeIsNoChangeToSave()
		{
			MakeFolder(new Library(), "Loops", "forview");
			CodeLibraryViewerControl viewer = new CodeLibraryViewerControl();
			using(Form window = new Form())
			using(Answer no = new Answer("Save Changes?", DialogResult.No))
			{
				window.Controls.Add(viewer);
				window.Show();
				viewer.LoadLibrary(new Library());
				TreeView tree = Field<TreeView>(viewer, "tvwLib");
				TreeNode folder = tree.Nodes[0].Nodes[0];
				// The folder and then the item are selected, and DoEvents processes the messages
				// this raises.
				tree.SelectedNode = folder;
				foreach(TreeNode n in folder.Nodes)
					if(n.Tag is Item) tree.SelectedNode = n;
				Application.DoEvents();
				// Mono's TreeView raises it so on a right-button release after the tree was rebuilt
				Call(tree, "OnAfterSelect", new TreeViewEventArgs(null));
				tree.SelectedNode = folder;
				Assert.False(no.Answered);
			}
		}

		[Fact]
		public void ImportedFolderLeavesItsNewParentWhenDeleted()
		{
			Library library = new Library();
			Category folder = MakeFolder(library, "Loops", "fordel2");
			XmlDocument export = new XmlDocument();
			export.AppendChild(folder.WriteToXml(export));
			Category target = library.Categories.AddNew("Target");
			target.Import(export.DocumentElement);

			// The deleted folder leaves both the collection held in memory and the database.
			target.Categories["Loops"].Delete();
			Assert.False(target.Categories.Contains("Loops"));
			Assert.False(new Library().Categories["Target"].Categories.Contains("Loops"));
		}

		[Fact]
		public void DuplicateNameAddsNoRow()
		{
			Library library = new Library();
			Category folder = library.Categories.AddNew("Twice");
			folder.Items.AddNew("Once");
			// A second folder or item with the same name is refused, and the checks below show no
			// row was added for it.
			Assert.Throws<ArgumentException>(() => library.Categories.AddNew("Twice"));
			Assert.Throws<ArgumentException>(() => folder.Items.AddNew("Once"));

			Assert.Equal(1, (int)Scalar("SELECT COUNT(*) FROM Category WHERE Name = @Name", new SqlParameter("@Name", "Twice")));
			Assert.Equal(1, (int)Scalar("SELECT COUNT(*) FROM Item WHERE Name = @Name", new SqlParameter("@Name", "Once")));
		}

		[Fact]
		public void CancelledPictureDialogInsertsNoEarlierPicture()
		{
			MakeFolder(new Library(), "Loops", "forpicture");
			string picture = Path.Combine(root, "red.bmp");
			using(System.Drawing.Bitmap red = new System.Drawing.Bitmap(4, 4))
				red.Save(picture, System.Drawing.Imaging.ImageFormat.Bmp);
			CodeLibraryViewerControl viewer = new CodeLibraryViewerControl();
			using(Form window = new Form())
			{
				window.Controls.Add(viewer);
				window.Show();
				viewer.LoadLibrary(new Library());
				Field<TreeView>(viewer, "tvwLib").SelectedNode = Field<TreeView>(viewer, "tvwLib").Nodes[0].Nodes[0];
				// the picture picked the time before
				Field<OpenFileDialog>(viewer, "ofd").FileName = picture;
				Clipboard.SetDataObject("copied text", true);

				// Cancelling must not insert the earlier picture. The clipboard still holding the
				// copied text shows nothing was put on it.
				using(Answer cancel = new Answer("Insert Picture", DialogResult.Cancel))
				{
					Call(viewer, "tbrNotes_ButtonClick", null, new ToolBarButtonClickEventArgs(Field<ToolBarButton>(viewer, "tbPicture")));
					Assert.True(cancel.Answered);
				}
				Assert.Equal("copied text", Clipboard.GetText());
			}
		}

		[Fact]
		public void ImportedItemIntoItsOwnLibraryIsACopy()
		{
			Library library = new Library();
			Item item = MakeFolder(library, "Loops", "forcopy").Items["Loop"];
			XmlDocument export = new XmlDocument();
			export.AppendChild(item.WriteToXml(export));
			Category target = library.Categories.AddNew("Target");

			// Importing an item into the library it came from makes a copy with a new ID. The
			// original stays in Loops.
			target.Import(export.DocumentElement);
			Library again = new Library();
			Assert.True(again.Categories["Loops"].Items.Contains("Loop"));
			Item copy = again.Categories["Target"].Items["Loop"];
			Assert.NotEqual(item.ID, copy.ID);
			Assert.Equal("forcopy", CSharp(copy).Keyword);
		}
		#endregion

		/// <summary>
		/// Sorted, so callers can compare against a fixed list whatever order the categories load
		/// in.
		/// </summary>
		private static string[] Names(Categories categories)
		{
			string[] names = new string[categories.Count];
			for(int i = 0; i < names.Length; i++) names[i] = categories[i].Name;
			Array.Sort(names);
			return names;
		}
	}
}
