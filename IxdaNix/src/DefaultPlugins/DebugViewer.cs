using System;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IxdaNix;
using IxdaNix.DOM;
using IxdaNix.IDE;
using IxdaNix.PluginInterface;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System.Data;

namespace IxdaNix.DefaultPlugins
{
	/// <summary>
	/// IxdaNix plugin for viewing the data inside common data objects (like DataSets). The plugin can be
	/// accessed during debugging to view data related objects in a "data-centric" view.
	/// 
	/// see the <see cref="DESCRIPTION"/> constant for more information.
	/// </summary>
	public class DebugViewer : IIxdaNixPlugin
	{
		/// <summary>
		/// Identifies the tool window; it is separate from the plugin ID returned by the ID
		/// property.
		/// </summary>
		private const string ViewerGUID = "A0AFB71A-9933-4aa8-BE7C-64F1F38A651B";
		private const string DESCRIPTION = 
				"Provides an enhanced method of viewing the data inside of common data objects " +
				"during debugging.  When at a breakpoint in your code this plugin can display in-scope DataSet, " +
				"DataTable, and DataView objects in a data-centric view (the way a developer wants to see it). This " +
				"plugin was developed to address the shortcomings of the Visual Studio .NET watch window when it comes " +
				"to complex data types such as DataSets.";

		private IxdaNix.IDE.Debugger debugger;
		private IxdaNix.IDE.Toolwindow window;
		private DebugViewerControl viewer;
		private Toolbar toolbar;
		private ToolbarButton button;
		private bool requirementsMet = false;
		private bool debuggerRequested = false;

		/// <summary>
		/// Creates a new instance of the DebugViewer
		/// </summary>
		public DebugViewer() {}

		#region IIxdaNixPlugin Members

		/// <summary>
		/// Returns a unique GUID for this plugin
		/// </summary>
		public string ID
		{
			get { return "4E6C22D7-D347-406c-81AE-F218A85FC1E4"; }
		}

		/// <summary>
		/// Returns the name of this plugin
		/// </summary>
		public string Name
		{
			get {return "IxdaNix Debug Data Viewer";}
		}

		/// <summary>
		/// Returns the description of this plugin
		/// </summary>
		public string Description
		{
			get {return DESCRIPTION;}
		}

		#endregion

		#region Helper Methods for CodeDom generation

		/// <summary>
		/// Helper method for generating methods in the DataViewerUtility utility class
		/// </summary>
		/// <param name="Type">the type of the object for which the Object Create Expression is being created</param>
		/// <returns>returns a new CodeObjectCreateExpression object</returns>
		public System.CodeDom.CodeObjectCreateExpression CreateObject(Type Type)
		{
			return new CodeObjectCreateExpression(Type);
		}

		/// <summary>
		/// Helper method to create a variable declaration in generated code
		/// </summary>
		/// <param name="Type">the type of the variable.  Should be dervied from <see cref="Type"/></param>
		/// <param name="Name">the name of the variable as a string</param>
		/// <returns></returns>
		public CodeVariableDeclarationStatement CreateVariable(Type Type, string Name)
		{
			return new CodeVariableDeclarationStatement(Type, Name);
		}

		/// <summary>
		/// Helper method to create a variable declaration and initialization in generated code
		/// </summary>
		/// <param name="Type">the type of the variable.  Should be dervied from <see cref="Type"/></param>
		/// <param name="Name">the name of the variable as a string</param>
		/// <param name="InitialValue">an expression defining how the variable should be created and initialized with
		/// initial values.  To cut down on code size in the generated tool, this tool creates implied constructors 
		/// using CreateObject methods.</param>
		/// <returns>returns a code variable declaration object </returns>
		public CodeVariableDeclarationStatement CreateVariable(Type Type, string Name, CodeExpression InitialValue)
		{
			return new CodeVariableDeclarationStatement(Type, Name, InitialValue);
		}

		/// <summary>
		/// A generic method creation base for creating all the methods in the generated utility.
		/// </summary>
		/// <returns>a new code member method</returns>
		public CodeMemberMethod CreateMethodBase()
		{
			// Every generated method shares the name ConvertToXml and is public static returning
			// string, so each generator must add a parameter of a different type or the overloads
			// collide.
			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = "ConvertToXml";
			method.ReturnType = new CodeTypeReference("System.String");
			method.Attributes = System.CodeDom.MemberAttributes.Public |System.CodeDom.MemberAttributes.Static;

			return method;
		}

		/// <summary>
		/// method to create overridden ConvertToXml methods for operating on DataSet objects
		/// </summary>
		/// <returns>returns a new code member method</returns>
		private CodeMemberMethod GenerateDataSetMethod()
		{
			CodeMemberMethod method = this.CreateMethodBase();

			//add a parameter
			method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataSet),"Data"));
			
			// The snippet is inserted as raw text, so it must be valid in both C# and VB; a bare
			// method call with parentheses is.
			method.Statements.Add(new System.CodeDom.CodeMethodReturnStatement(new CodeSnippetExpression("Data.GetXml()")));
			
			return method;
		}

		/// <summary>
		/// method to create overridden ConvertToXml methods for operating on DataTable objects
		/// </summary>
		/// <returns>returns a new code member method</returns>
		private CodeMemberMethod GenerateDataTableMethod()
		{
			CodeMemberMethod method = this.CreateMethodBase();

			//add a parameter
			method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataTable),"Data"));

			//create a dataset variable and add the data table from the input argument
			CodeExpression objex = this.CreateObject(typeof(DataSet));
			CodeVariableDeclarationStatement decl = this.CreateVariable(typeof(DataSet),"ds", objex);
			method.Statements.Add(decl);
			// A DataTable can belong to only one DataSet, so a copy is added; adding the original
			// would throw when it already has a DataSet, and the copy leaves the debugged data
			// untouched.
			CodeExpression exp = new CodeSnippetExpression("ds.Tables.Add( Data.Copy() )");
			method.Statements.Add(exp);

			//add the return statement converting the dataset to XML
			method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("ds.GetXml()")));

			return method;
		}

		/// <summary>
		/// method to create overridden ConvertToXml methods for operating on DataView objects
		/// </summary>
		/// <returns>returns a new code member method</returns>
		private CodeMemberMethod GenerateViewTableMethod()
		{
			CodeMemberMethod method = this.CreateMethodBase();

			//add a parameter
			method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataView),"Data"));

			//create a dataset variable and add the data table from the datatable in the dataview
			CodeExpression objex = this.CreateObject(typeof(DataSet));
			CodeVariableDeclarationStatement decl = this.CreateVariable(typeof(DataSet),"ds", objex);
			method.Statements.Add(decl);
			// The whole underlying table is copied, so the view's row filter and sort order do not
			// appear in the XML.
			CodeExpression exp = new CodeSnippetExpression("ds.Tables.Add( Data.Table.Copy() )");
			method.Statements.Add(exp);

			//add the return statement converting the dataset to XML
			method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("ds.GetXml()")));

			return method;
		}

		/// <summary>
		/// A method to generate the code for the debug viewer utility class.  This class is a helper class that gets added to 
		/// an individual project and provides some methods for converting generic objects into xml.  This class is required
		/// in order to provide can't-live-without support for viewing DataSets, DataTables, and Views in the data debug
		/// viewer.  This class must be compiled with the any application running the debug viewer.
		/// </summary>
		/// <param name="Provider">the code domain provider to use for generating the code.  This must be either the 
		/// C# or VB CodeDomProvider in the precompiled .NET assemblies</param>
		/// <returns>a string containing the generated code.</returns>
		private string GenerateClass(CodeDomProvider Provider)
		{
			//create a namespace
			System.CodeDom.CodeNamespace cgcode = new System.CodeDom.CodeNamespace("IxdaNixUtil");

			//add a type
			CodeTypeDeclaration typ = new CodeTypeDeclaration("DebugViewerUtility");
			// The class is emitted as IxdaNixUtil.DebugViewerUtility, matching the
			// DebugViewerUtility file names that RequirementsMet looks for.
			typ.IsClass = true;
			typ.TypeAttributes = TypeAttributes.Public;
			cgcode.Types.Add(typ);
			typ.Members.Add(this.GenerateDataSetMethod());
			typ.Members.Add(this.GenerateDataTableMethod());
			typ.Members.Add(this.GenerateViewTableMethod());

			StringBuilder sb = new StringBuilder();
			StringWriter sw = new StringWriter(sb);
			ICodeGenerator cg = Provider.CreateGenerator();
			// Passing null options uses the provider's default formatting.
			cg.GenerateCodeFromNamespace(cgcode, sw, null);

			return sb.ToString();
		}

		#endregion

		#region IIxdaNixPlugin Code

		/// <summary>
		/// IxdaNix even handling executed when the plugin is loaded
		/// </summary>
		public void OnConnect()
		{
			debugger = IxdaNix.IDE.Debugger.GetInstance();
			debugger.ContextChanged += new IxdaNix.IDE.Debugger.ContextChangedEventHandler(Debugger_ContextChanged);
			debugger.EnterBreakMode += new IxdaNix.IDE.Debugger.EnterBreakModeEventHandler(Debugger_EnterBreakMode);
			debugger.EnterDesignMode += new IxdaNix.IDE.Debugger.EnterDesignModeEventHandler(Debugger_EnterDesignMode);
			debugger.EnterRunMode += new IxdaNix.IDE.Debugger.EnterRunModeEventHandler(Debugger_EnterRunMode);
			
			//handle the shutdown of a solution
			Solution solution = Solution.GetInstance();
			solution.BeforeClosing += new System.EventHandler(Solution_BeforeClosing);

			//add a floating toolbar for the viewer
			this.toolbar = new Toolbar("IxdaNix");
			
			//create the button and assign its attributes
			this.button = (ToolbarButton) this.toolbar.Controls.Add(ControlType.Button, "DataViewer");
			this.button.Caption = "Data Viewer";
			this.button.Picture = 172;
			// The button stays disabled until break mode; if the plugin loads while already in
			// break mode it is enabled straight away.
			this.button.Enabled = false;
			this.button.Click += new System.EventHandler(Button_Click);
			if( this.IsDebuggerActive() )
			{
				this.button.Enabled = true;
			}
		}

		/// <summary>
		/// IxdaNix event handling code executed when the plugin is unloaded
		/// </summary>
		/// <param name="disconnectMode"></param>
		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			// Removing freshly built delegates works because delegates compare equal by target and
			// method.
			debugger = IxdaNix.IDE.Debugger.GetInstance();
			debugger.ContextChanged -= new IxdaNix.IDE.Debugger.ContextChangedEventHandler(Debugger_ContextChanged);
			debugger.EnterBreakMode -= new IxdaNix.IDE.Debugger.EnterBreakModeEventHandler(Debugger_EnterBreakMode);
			debugger.EnterDesignMode -= new IxdaNix.IDE.Debugger.EnterDesignModeEventHandler(Debugger_EnterDesignMode);
			debugger.EnterRunMode -= new IxdaNix.IDE.Debugger.EnterRunModeEventHandler(Debugger_EnterRunMode);
			Solution.GetInstance().BeforeClosing -= new System.EventHandler(Solution_BeforeClosing);

			if( this.toolbar != null )
			{
				this.toolbar.Dispose();
			}

			if(this.window != null)
			{
				// The tool window is closed without saving before the references are dropped.
				this.window.Close(SaveMode.No);
			}
			
			this.toolbar = null;
			this.button = null;
			this.debugger = null;
			this.window = null;
			this.viewer = null;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// event handler executed when a user clicks the Show Data Viewer button 
		/// on the toolbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click(object sender, System.EventArgs e)
		{
			if( !RequirementsMet(true) )
			{
				return;
			}

			// Remembers that the user asked for the viewer, so later break-mode events open and
			// refresh the window automatically.
			this.debuggerRequested = true;
			
			if( window == null )
			{
				this.CreateWindow();
			}
			else
			{
				window.Activate();
				// The window the run-mode handler opened was not refreshed at a break the user had not
				// asked it for yet.
				if( this.IsDebuggerActive() )
					this.viewer.RefreshTree(this.debugger);
			}
		}

		/// <summary>
		/// Event handler execute when the host environment closes a solution.
		/// </summary>
		/// <requirements>This plugin should hide its windows and disable the toolbar 
		/// when a solution is closing</requirements>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Solution_BeforeClosing(object sender, System.EventArgs e)
		{
			this.button.Enabled = false;
			if( this.window != null )
			{
				this.window.Visible = false;
			}
		}

		#endregion

		#region Requirements and Instance Variable Handling

		/// <summary>
		/// internal method that generates the code for the utility class in a given
		/// project type (either VB.NEt or C#). If the project type is unknown by the
		/// method, the error is published and an empty string is returned.
		/// </summary>
		/// <param name="extension">the file extension for the project (typically .csproj
		/// or .vbproj).  The method uses this string to dynamically instantiate an instance
		/// of the code domain provider that is used in the call to generate the code.</param>
		/// <returns>a string containing the generated code</returns>
		private string GetUtilityCode(string extension)
		{
			
			try
			{
				CodeDomProvider provider;
				// StartsWith accepts both ".cs" and ".csproj" style extensions. On an unsupported
				// type the error is published and an empty string is returned instead of throwing.
				if(extension.ToLower().StartsWith(".cs"))
				{
					provider = new CSharpCodeProvider();				
				}
				else if(extension.ToLower().StartsWith(".vb"))
				{
					provider = new VBCodeProvider();
				}
				else
					throw new Exception("Project type not supported");
			
				return this.GenerateClass(provider);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}

			return "";
		}

		/// <summary>
		/// method validates that the plugin can run in the current environment by validating that
		/// the plugin has met all its runtime requirements (the appropiate utility class has been
		/// added to the currently debugged project).
		/// </summary>
		/// <param name="AddRequirements">a boolean indicating whether the method should attempt to 
		/// add the requirements to the environment automatically</param>
		/// <returns>returns true or false based on whether the plugin's requirements are met and
		/// the plugin can run, or not.</returns>
		internal bool RequirementsMet(bool AddRequirements)
		{
			try
			{
				//check whether we've already validated
				if(requirementsMet) 
					return requirementsMet;

				//check whether there's an active project
				IxdaNix.DOM.Project project = Globals.ActiveProject;
				if(project == null)
					return false;

				//look for the requirements
				ProjectItem item = null;
				// The match is by file name only, so any item with either name counts as the
				// requirement being met.
				item = project.Find("DebugViewerUtility.cs");
				if(item == null)
					item = project.Find("DebugViewerUtility.vb");
				if(item != null)
					return true;

				if( !AddRequirements )
				{
					return false;		
				}

				//ask for permission to add requirements
				string message = "In order to operate successfully, the Data Viewer must have access to \r\n" +
									"support code that resides in the project being debugged.  If you would like, \r\n" +
									"IxdaNix will automatically add a new class to your project.  This class \r\n" +
									"is only compiled while in Debug configuration, and will simply be ignored when \r\n" +
									"your project configuration is set to Release.\r\n\r\n" +
									"May IxdaNix add this class to your project?\r\n\r\n" +
									"Data Viewer will need to stop and re-start your project for the changes to take place";
				DialogResult result = MessageBox.Show(message,"Data Viewer Requirements",MessageBoxButtons.YesNo);
				if( result == DialogResult.No )
				{
					return false;
				}

				//break the debugger
				debugger.Stop(true);

				//ask for the project
				Project[] projects = ProjectSelectDialog.SelectProjects("Add Debug Viewer support code to which Project?");
				bool added = false;
				if(projects != null)
				{
					foreach(Project proj in projects)
					{
						try
						{
							ProjectItem newitem = null;
							if(proj.FileName.ToLower().EndsWith(".csproj"))
							{
								// The third argument opens the generated code in the editor; the
								// language comes from the project file extension, not the active
								// language.
								newitem = proj.ProjectItems.AddFromFileText("DebugViewerUtility.cs", this.GetUtilityCode(".cs"), true);
							}
							else if(proj.FileName.ToLower().EndsWith(".vbproj"))
							{
								newitem = proj.ProjectItems.AddFromFileText("DebugViewerUtility.vb", this.GetUtilityCode(".vb"), true);
							}
							else
							{
								MessageBox.Show("Cannot add the utility code to this project: The project type is not supported", proj.Name);
							}

							if(newitem != null)
								newitem.Open(ViewMode.Code);
							added |= newitem != null;
						}
						catch(Exception e)
						{
							string msg = "An error occurred when adding the utility code to your project. \r\n" + 
								"You may insert the code into your project manually by retrieving it from the \r\n" +
								"Code Library. \r\n\r\n" + 
								e.Message;
							MessageBox.Show(msg, "Error adding utility code to " + proj.Name);

							// The first project that fails to accept the file ends the loop;
							// remaining selected projects are not processed.
							return false;
						}
					}
				}

				//restart debugger
				debugger.Go(false);
				// Cached so later clicks skip the search and the prompt; when no class was added
				// (cancelled, or no supported project) the next click asks again.
				requirementsMet = added;
				return added;
			}
			catch(Exception e)
			{
				Globals.PublishError(e,"Error validating Data Viewer Requirements");
			}

			return false;
		}

		#endregion

		#region Window creation and management code

		/// <summary>
		/// Method to create the visible, tool window for the plugin
		/// </summary>
		/// <returns></returns>
		private bool CreateWindow()
		{
			//test for requirements
			if( !this.RequirementsMet(false) )
				return false;

			//create a new floating window
			try
			{
				viewer = new DebugViewerControl();

				//create new toolwindow for the debug viewer to run in.
				window = new Toolwindow( new Guid(ViewerGUID), "Data Viewer", viewer);
				
				//clear the control & setup for viewing
				viewer.Clear();

				//register the window closing event handler
				window.WindowClosing += new WindowClosingEventHandler(this.Window_Closing);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
				return false;
			}

			// Reached only when the control and window were created without error.
			window.Activate();

			//update the tree if the debugger is in break mode
			if( debugger.CurrentMode == DebuggerMode.Break )
			{
				viewer.RefreshTree(debugger);
			}

			return true;
		}

		/// <summary>
		/// Event handler called by the tool window when the user closes it
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, System.EventArgs e)
		{
			Globals.OutputWindow.WriteLine("Debug Viewer Window closing");
			// Dropping both references makes the next click or break event build a new window
			// instead of activating a closed one.
			this.viewer = null;
			this.window = null;
		}

		#endregion

		#region Debugger Event Handling

		/// <summary>
		/// method is called whenever the debugged scope/context changes in the IDE
		/// </summary>
		/// <param name="e"></param>
		private void Debugger_ContextChanged(IxdaNix.IDE.Debugger.ContextChangedEventArgs e)
		{

		}

		/// <summary>
		/// method is called when the debugger enters break mode from a breakpoint or hitting a stop.
		/// </summary>
		/// <param name="e"></param>
		private void Debugger_EnterBreakMode(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e)
		{
			// The button is null after OnDisconnect, so each debugger handler returns early in
			// that case.
			if(this.button==null)
				return;

			this.button.Enabled = true;

			//only dock the window if the user explicitly requested the debugger
			if(!this.debuggerRequested)
				return;

			//if the window is not visible, start it up
			if(this.window == null)
			{
				//display the window, or exit if the requirements aren't right
				if(!this.CreateWindow())
					return;

				this.window.Activate();
				
			}

			//only refresh the window if its already visible
			if(this.window.Visible)	
			{
				// Only breakpoints and steps refresh the tree; other break reasons leave the last
				// view in place.
				if(e.Reason == DebugEventReason.Breakpoint ||
					e.Reason == DebugEventReason.Step)
				{
					this.viewer.RefreshTree(this.debugger);
				}
			}
		}

		/// <summary>
		/// method is called when the debugger returns to "design-time". 
		/// This method disables the toolbar buttons and hides the data viewer window.
		/// </summary>
		/// <param name="e"></param>
		private void Debugger_EnterDesignMode(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e)
		{
			if( this.button==null)
				return;

			this.button.Enabled = false;
			
			if( this.window!=null )
			{
				this.window.Visible = false;
			}
			
		}

		/// <summary>
		/// method is called whenever the debugger enters the run mode.  This method disables the plugin
		/// toolbar button and creates or shows the debug viewer window.
		/// </summary>
		/// <param name="e"></param>
		private void Debugger_EnterRunMode(IxdaNix.IDE.Debugger.DebugModeChangedEventArgs e)
		{
			if(this.button==null)
				return;

			// The viewer cannot read data while the program runs, so the button is disabled until
			// the next break.
			this.button.Enabled = false;

			//the first time run the window may not exist, but this way we are assured of having
			//a window if the user entered the debugger from design mode then reopened it in break
			//mode
			if( this.window==null)
			{
				// CreateWindow can fail and leave window null, which is why the clear below checks
				// window again.
				CreateWindow();
			}
			else
			{
				this.window.Visible = true;
			}

			//clear the data presented by the debug viewer
			if( this.window != null )
				this.viewer.Clear();
		}

		/// <summary>
		/// internal method for testing whether the debugger is active with a breakpoint
		/// </summary>
		/// <returns>true if the debugger is active, false otherwise</returns>
		private bool IsDebuggerActive()
		{
			// True only with a debugger in break mode; a null debugger, before OnConnect or after
			// OnDisconnect, counts as inactive.
			if( this.debugger != null)
			{
				if( this.debugger.CurrentMode == DebuggerMode.Break)
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
