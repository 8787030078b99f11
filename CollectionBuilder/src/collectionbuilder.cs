/*
 * Shows a dialog that lists the classes returned by ClassLocator.FindClasses and, on Generate,
 * writes a strongly typed collection class for the chosen one into the active project. The dialog
 * collects a namespace, a collection name, an accessibility for the class and its members, and
 * whether change events are declared. CollectionBuilder builds a CodeDom namespace whose single
 * class wraps an ArrayList and implements ICollection. It renders that namespace with the C# or
 * Visual Basic provider chosen from the project file's extension. GenerationTarget wraps each
 * listed class so the combo box can show its full name and prefill the name fields. The builder's
 * constructor adds the fixed members, and the form then calls AddEvents before the public
 * AddCollectionMethods, because the mutating members read the events flag at the moment they are
 * built.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using IxdaNix;
using IxdaNix.DOM;

namespace CollectionBuilder
{
	/// <summary>
	/// Modal dialog; the class list is filled on Load and all generation work happens in the
	/// Generate button's Click handler.
	/// </summary>
	public class CollectionProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.GroupBox grpGeneralProperties;
		private System.Windows.Forms.Label lblCollectionNamespace;
		private System.Windows.Forms.TextBox txtCollectionNamespace;
		private System.Windows.Forms.TextBox txtCollectionName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox grpEvents;
		private System.Windows.Forms.CheckBox chkCreateEvents;
		private System.Windows.Forms.Label lblClassName;
		/// <summary>
		/// DropDownList style, so the text is always the ToString of the selected GenerationTarget
		/// or empty; cmdOK_Click reads that text as the item type's full name.
		/// </summary>
		private System.Windows.Forms.ComboBox cboClassName;
		/// <summary>
		/// The four radio buttons carry Tag values "Public" and "Internal", which GetScope maps to
		/// CodeDom member attributes; changing a Tag changes the generated accessibility.
		/// </summary>
		private System.Windows.Forms.RadioButton rdoEventsPublic;
		private System.Windows.Forms.RadioButton rdoEventsInternal;
		private System.Windows.Forms.RadioButton rdoCollectionInternal;
		private System.Windows.Forms.RadioButton rdoCollectionPublic;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CollectionProperties()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblDescription = new System.Windows.Forms.Label();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdOK = new System.Windows.Forms.Button();
			this.grpGeneralProperties = new System.Windows.Forms.GroupBox();
			this.lblClassName = new System.Windows.Forms.Label();
			this.cboClassName = new System.Windows.Forms.ComboBox();
			this.txtCollectionName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtCollectionNamespace = new System.Windows.Forms.TextBox();
			this.lblCollectionNamespace = new System.Windows.Forms.Label();
			this.grpEvents = new System.Windows.Forms.GroupBox();
			this.chkCreateEvents = new System.Windows.Forms.CheckBox();
			this.rdoEventsPublic = new System.Windows.Forms.RadioButton();
			this.rdoEventsInternal = new System.Windows.Forms.RadioButton();
			this.rdoCollectionInternal = new System.Windows.Forms.RadioButton();
			this.rdoCollectionPublic = new System.Windows.Forms.RadioButton();
			this.grpGeneralProperties.SuspendLayout();
			this.grpEvents.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblDescription
			// 
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblDescription.Location = new System.Drawing.Point(12, 12);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(536, 40);
			this.lblDescription.TabIndex = 0;
			this.lblDescription.Text = "This plugin creates a strongly-typed collection from one of the classes in your " +
				"current Visual Studio project.  Select or type the name of the class in the dro" +
				"pdown below, and set the options you wish to use for this new collection.";
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(468, 432);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 13;
			this.cmdCancel.Text = "&Cancel";
			// 
			// cmdOK
			// 
			this.cmdOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(384, 432);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 12;
			this.cmdOK.Text = "&Generate";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// grpGeneralProperties
			// 
			this.grpGeneralProperties.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.grpGeneralProperties.Controls.Add(this.rdoCollectionInternal);
			this.grpGeneralProperties.Controls.Add(this.rdoCollectionPublic);
			this.grpGeneralProperties.Controls.Add(this.lblClassName);
			this.grpGeneralProperties.Controls.Add(this.cboClassName);
			this.grpGeneralProperties.Controls.Add(this.txtCollectionName);
			this.grpGeneralProperties.Controls.Add(this.label1);
			this.grpGeneralProperties.Controls.Add(this.txtCollectionNamespace);
			this.grpGeneralProperties.Controls.Add(this.lblCollectionNamespace);
			this.grpGeneralProperties.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.grpGeneralProperties.Location = new System.Drawing.Point(12, 56);
			this.grpGeneralProperties.Name = "grpGeneralProperties";
			this.grpGeneralProperties.Size = new System.Drawing.Size(532, 140);
			this.grpGeneralProperties.TabIndex = 3;
			this.grpGeneralProperties.TabStop = false;
			this.grpGeneralProperties.Text = " General Collection Properties ";
			// 
			// lblClassName
			// 
			this.lblClassName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblClassName.Location = new System.Drawing.Point(6, 16);
			this.lblClassName.Name = "lblClassName";
			this.lblClassName.Size = new System.Drawing.Size(188, 23);
			this.lblClassName.TabIndex = 8;
			this.lblClassName.Text = "Class to generate a collection for:";
			this.lblClassName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboClassName
			// 
			this.cboClassName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.cboClassName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboClassName.Location = new System.Drawing.Point(202, 16);
			this.cboClassName.Name = "cboClassName";
			this.cboClassName.Size = new System.Drawing.Size(324, 21);
			this.cboClassName.TabIndex = 9;
			this.cboClassName.SelectedIndexChanged += new System.EventHandler(this.cboClassName_SelectedIndexChanged);
			// 
			// txtCollectionName
			// 
			this.txtCollectionName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtCollectionName.Location = new System.Drawing.Point(124, 68);
			this.txtCollectionName.Name = "txtCollectionName";
			this.txtCollectionName.Size = new System.Drawing.Size(400, 20);
			this.txtCollectionName.TabIndex = 7;
			this.txtCollectionName.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Name of collection:";
			// 
			// txtCollectionNamespace
			// 
			this.txtCollectionNamespace.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtCollectionNamespace.Location = new System.Drawing.Point(124, 44);
			this.txtCollectionNamespace.Name = "txtCollectionNamespace";
			this.txtCollectionNamespace.Size = new System.Drawing.Size(400, 20);
			this.txtCollectionNamespace.TabIndex = 5;
			this.txtCollectionNamespace.Text = "";
			// 
			// lblCollectionNamespace
			// 
			this.lblCollectionNamespace.Location = new System.Drawing.Point(12, 48);
			this.lblCollectionNamespace.Name = "lblCollectionNamespace";
			this.lblCollectionNamespace.Size = new System.Drawing.Size(104, 16);
			this.lblCollectionNamespace.TabIndex = 4;
			this.lblCollectionNamespace.Text = "Namespace:";
			// 
			// grpEvents
			// 
			this.grpEvents.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.grpEvents.Controls.Add(this.rdoEventsInternal);
			this.grpEvents.Controls.Add(this.rdoEventsPublic);
			this.grpEvents.Controls.Add(this.chkCreateEvents);
			this.grpEvents.Location = new System.Drawing.Point(12, 200);
			this.grpEvents.Name = "grpEvents";
			this.grpEvents.Size = new System.Drawing.Size(532, 88);
			this.grpEvents.TabIndex = 9;
			this.grpEvents.TabStop = false;
			this.grpEvents.Text = " Event Options";
			// 
			// chkCreateEvents
			// 
			this.chkCreateEvents.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.chkCreateEvents.Checked = true;
			this.chkCreateEvents.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCreateEvents.Location = new System.Drawing.Point(8, 16);
			this.chkCreateEvents.Name = "chkCreateEvents";
			this.chkCreateEvents.Size = new System.Drawing.Size(520, 20);
			this.chkCreateEvents.TabIndex = 10;
			this.chkCreateEvents.Text = "Collection raises events ( such as when adding or removing items )";
			this.chkCreateEvents.CheckedChanged += new System.EventHandler(this.chkCreateEvents_CheckedChanged);
			// 
			// rdoEventsPublic
			// 
			this.rdoEventsPublic.Checked = true;
			this.rdoEventsPublic.Location = new System.Drawing.Point(8, 40);
			this.rdoEventsPublic.Name = "rdoEventsPublic";
			this.rdoEventsPublic.Size = new System.Drawing.Size(388, 20);
			this.rdoEventsPublic.TabIndex = 11;
			this.rdoEventsPublic.TabStop = true;
			this.rdoEventsPublic.Tag = "Public";
			this.rdoEventsPublic.Text = "Public accessibility";
			// 
			// rdoEventsInternal
			// 
			this.rdoEventsInternal.Location = new System.Drawing.Point(8, 64);
			this.rdoEventsInternal.Name = "rdoEventsInternal";
			this.rdoEventsInternal.Size = new System.Drawing.Size(388, 17);
			this.rdoEventsInternal.TabIndex = 12;
			this.rdoEventsInternal.Tag = "Internal";
			this.rdoEventsInternal.Text = "Internal, Friend, or Assembly accessibility";
			// 
			// rdoCollectionInternal
			// 
			this.rdoCollectionInternal.Location = new System.Drawing.Point(6, 116);
			this.rdoCollectionInternal.Name = "rdoCollectionInternal";
			this.rdoCollectionInternal.Size = new System.Drawing.Size(388, 17);
			this.rdoCollectionInternal.TabIndex = 14;
			this.rdoCollectionInternal.Tag = "Internal";
			this.rdoCollectionInternal.Text = "Internal, Friend, or Assembly accessibility";
			// 
			// rdoCollectionPublic
			// 
			this.rdoCollectionPublic.Checked = true;
			this.rdoCollectionPublic.Location = new System.Drawing.Point(6, 92);
			this.rdoCollectionPublic.Name = "rdoCollectionPublic";
			this.rdoCollectionPublic.Size = new System.Drawing.Size(388, 20);
			this.rdoCollectionPublic.TabIndex = 13;
			this.rdoCollectionPublic.TabStop = true;
			this.rdoCollectionPublic.Tag = "Public";
			this.rdoCollectionPublic.Text = "Public accessibility";
			// 
			// CollectionProperties
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.Text = "IxdaNix CollectionBuilder Plugin - Generate New Collection";
			this.ClientSize = new System.Drawing.Size(556, 462);
			this.ControlBox = false;
			this.Controls.Add(this.grpEvents);
			this.Controls.Add(this.grpGeneralProperties);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.lblDescription);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "CollectionProperties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.CollectionProperties_Load);
			this.grpGeneralProperties.ResumeLayout(false);
			this.grpEvents.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds the dialog and shows it modally; the Generate button's DialogResult is OK, so the
		/// dialog closes after cmdOK_Click returns, whether or not that handler generated anything.
		/// </summary>
		public static void ShowUI()
		{
			CollectionProperties frm = new CollectionProperties();
			DialogResult result = frm.ShowDialog();
			
			if ( result == DialogResult.OK )
			{
			}
		}

		/// <summary>
		/// Adds one GenerationTarget per class found, so the combo shows full names while keeping
		/// the underlying code element.
		/// </summary>
		private void CollectionProperties_Load(object sender, System.EventArgs e)
		{
			ArrayList classes = ClassLocator.FindClasses();
			
			foreach ( CodeElement codeElement in classes )
				cboClassName.Items.Add( new GenerationTarget( codeElement ) );

			// Selecting index 0 raises SelectedIndexChanged, which fills the name and namespace
			// boxes; an empty list leaves them blank, and Generate then returns without doing
			// anything.
			if ( cboClassName.Items.Count > 0 )
				cboClassName.SelectedIndex = 0;
		}

		/// <summary>
		/// Prefills the editable boxes from the selected class, for example Acme.Widgets.Widget
		/// gives the name WidgetCollection and the namespace Acme.Widgets.
		/// </summary>
		private void cboClassName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and the cast of Items[-1] below would
			// throw.
			if ( cboClassName.SelectedIndex == -1 )
				return;

			GenerationTarget gentarget = (GenerationTarget)cboClassName.Items[cboClassName.SelectedIndex];

			txtCollectionName.Text = gentarget.ClassName + "Collection";
			txtCollectionNamespace.Text = gentarget.Namespace;
		}

		/// <summary>
		/// Only enables or disables the event scope buttons; their checked state is kept but
		/// ignored when events are off, because AddEvents is then never called.
		/// </summary>
		private void chkCreateEvents_CheckedChanged(object sender, System.EventArgs e)
		{
			rdoEventsPublic.Enabled = chkCreateEvents.Checked;
			rdoEventsInternal.Enabled = chkCreateEvents.Checked;
		}

		/// <summary>
		/// Returns the scope of the first checked button whose tag matches, comparing tags in lower
		/// case so "Public" and "Internal" both match. A "public" tag gives Public and an
		/// "internal" tag gives Assembly, which the generators emit as internal or Friend.
		/// </summary>
		private MemberAttributes GetScope(params RadioButton[] buttons)
		{
			string tag;

			foreach ( RadioButton button in buttons )
			{
				if ( !button.Checked )
					continue;

				// Tag must be non-null on every checked button passed in, or ToString throws.
				tag = button.Tag.ToString().ToLower();

				if ( tag == "public" )
					return MemberAttributes.Public;

				if ( tag == "internal" )
					return MemberAttributes.Assembly;
			}

			// Reached when no passed button is checked or none has a known tag, so Public is the
			// fallback.
			return MemberAttributes.Public;
		}


		/// <summary>
		/// Validates the inputs, resolves the target file name, confirms any overwrite, builds and
		/// renders the collection, then adds the text to the project and opens it. Any exception,
		/// including an unsupported project type thrown while the builder is made, goes to
		/// Globals.PublishError instead of escaping the handler.
		/// </summary>
		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				Project project = Globals.ActiveProject;

				// The combo text is GenerationTarget.ToString, which is the full class name, so
				// the builder receives a dotted name (no dot for a class outside any namespace).
				string className = cboClassName.Text.Trim();
				string collectionName = txtCollectionName.Text.Trim();
				string collectionNamespace = txtCollectionNamespace.Text.Trim();

				// Any empty field ends the handler silently; the dialog still closes because of
				// the button's DialogResult.
				if ( className == "" || collectionName == "" || collectionNamespace == "" )
					return;

				// The new file takes the extension of the item class's source file, so a class
				// defined in a .vb file yields a .vb collection file.
				string extension = Path.GetExtension( ((GenerationTarget)cboClassName.SelectedItem).CodeElement.ProjectItem.FileName );

				// For example collectionName WidgetCollection and extension .cs give
				// WidgetCollection.cs, which is also the name looked up for duplicates.
				string fullName = collectionName + extension;

				// A null result means no project item has that name, so nothing needs confirming
				// or closing.
				ProjectItem item = project.Find(fullName);
				if ( item != null )
				{
					DialogResult result = MessageBox.Show(fullName + " already exists in your project.  Do you wish to replace it?", "Duplicate Class Name", MessageBoxButtons.YesNo );
					// Any answer but Yes leaves the existing file untouched and adds nothing.
					if ( result != DialogResult.Yes )
						return;

					// close file in VS.NET
					if ( item.IsOpen( ViewMode.Code ) )
						item.Document.Close( SaveMode.No );
				}

				// The same buttons are read again at 389; this value only sets the type's own
				// accessibility inside the constructor.
				MemberAttributes CollectionScope = GetScope( rdoCollectionPublic, rdoCollectionInternal );

				CollectionBuilder builder = new CollectionBuilder( collectionName, collectionNamespace, className, CollectionScope );

				// AddEvents must run before the public AddCollectionMethods below. The Add,
				// Remove, RemoveAt, Insert and Clear generators check eventsExist at the moment they build
				// their statements, so reversing the order would produce members that never raise
				// the events.
				if ( chkCreateEvents.Checked )
					builder.AddEvents( GetScope( rdoEventsPublic, rdoEventsInternal ) );

				builder.AddCollectionMethods( GetScope( rdoCollectionPublic, rdoCollectionInternal ) );

				// Passing the generated text adds the file to the project; the returned item
				// replaces the one found by Find, so the code below opens the new file.
				item = project.ProjectItems.AddFromFileText( fullName, builder.GenerateCollectionClass(), true);
				
				// Lets pending window messages be processed before the new item is opened and
				// activated.
				Application.DoEvents();

				// now we open it and activate it
				item.Open( ViewMode.Code );
				// Requires the Open call above; CodeFile is used only after the item is open in
				// code view.
				item.CodeFile.Activate();

			}
			catch ( Exception ex )
			{
				// Reports the failure through the add-in's shared error channel; a failure after
				// AddFromFileText leaves the file already added.
				Globals.PublishError( ex );
			}		
		}

		/// <summary>
		/// Builds one CodeDom namespace holding the collection class. The constructor adds the
		/// namespace imports, the type, the storage fields, Version, IncrementVersion, the
		/// constructor and the IEnumerable and ICollection members; the caller then adds events and
		/// the typed members, and GenerateCollectionClass renders the result.
		/// </summary>
		private class CollectionBuilder
		{
			/// <summary>
			/// Root of the generated code; GenerateCollectionClass renders exactly this namespace.
			/// </summary>
			private System.CodeDom.CodeNamespace ns;
			/// <summary>
			/// The generated class; every Add and Create method appends to its Members, so it must
			/// exist before any of them runs.
			/// </summary>
			private CodeTypeDeclaration collection;
			private CodeDomProvider provider;
			private ICodeGenerator generator;
			private CodeGeneratorOptions options;
			/// <summary>
			/// Set only by AddEvents; CallChangedEvent and CallClearEvent read it while building
			/// statements, so it affects only members created afterwards.
			/// </summary>
			private bool eventsExist;
			private string className;
			private string nameSpace;
			private string classFullName;
			private string itemFullName;
			/// <summary>
			/// Short item type name used in every generated signature and cast; it resolves through
			/// the import added in the constructor.
			/// </summary>
			private string itemType;
			/// <summary>
			/// Empty when the item class has no namespace; an empty value never produces an import.
			/// </summary>
			private string itemNameSpace;

			/// <summary>
			/// ItemType is the item class's full name, ClassName and NameSpace name the new
			/// collection, and CollectionScope sets only the type's own accessibility.
			/// </summary>
			public CollectionBuilder(string ClassName, string NameSpace, string ItemType, MemberAttributes CollectionScope)
			{
				className = ClassName;
				nameSpace = NameSpace;
				// Used only inside generated doc comments, for example Acme.Widgets plus
				// WidgetCollection gives Acme.Widgets.WidgetCollection.
				classFullName = nameSpace + "." + className;
		
				eventsExist = false;

				// Splits at the last dot, so Acme.Widgets.Widget gives namespace Acme.Widgets and
				// type Widget.
				int pos = ItemType.LastIndexOf(".");

				// A class outside any namespace has no dot, so its namespace is empty.
				itemNameSpace = pos == -1 ? "" : ItemType.Substring(0, pos);
				// With pos at -1 this is Substring(0), the whole name, which is right for a class
				// without a namespace.
				itemType = ItemType.Substring(pos+1);
				itemFullName = ItemType;

				// Throws for any project that is not C# or Visual Basic, before the namespace is
				// built.
				provider = GetCodeDomProvider();

				generator = provider.CreateGenerator();
				options = new CodeGeneratorOptions();
				options.BlankLinesBetweenMembers = true;
				// "C" bracing puts opening braces on their own lines in the generated C#.
				options.BracingStyle = "C";


				ns = new System.CodeDom.CodeNamespace( nameSpace );
				ns.Imports.Add( new CodeNamespaceImport("System") );
				ns.Imports.Add( new CodeNamespaceImport("System.Collections") );

				// Imports the item's namespace only when it differs from the collection's and is
				// non-empty, since the short itemType must resolve in the generated file.
				if ( itemNameSpace != nameSpace && itemNameSpace != "" )
					ns.Imports.Add( new CodeNamespaceImport(itemNameSpace) );

				// Must run first because every later call appends to the collection type it
				// creates.
				AddTypeDeclaration( CollectionScope );
				AddVariables();
				AddProperties();

				// Member order here sets the order of members in the generated file; the typed
				// members and events added by the caller come after these.
				AddUtilityMethods();
				AddConstructor();
				AddIEnumerableMethods();
				// This is the parameterless overload, which adds the ICollection members; the
				// public overload taking a scope adds the typed members.
				AddCollectionMethods();
			}

			/// <summary>
			/// Can be called at any time, but members added after the call do not appear in the
			/// text it returned.
			/// </summary>
			public string GenerateCollectionClass()
			{
				StringBuilder builder = new StringBuilder();
				// Wraps the StringBuilder so the generator writes straight into it, and the
				// builder's contents are the rendered source.
				IndentedTextWriter writer = new IndentedTextWriter( new StringWriter( builder ) );
				
				generator.GenerateCodeFromNamespace( ns, writer, options );

				return builder.ToString();
			}

			/// <summary>
			/// Chooses the provider from the active project's file extension, compared in lower
			/// case, so .csproj and .CSPROJ both match.
			/// </summary>
			private CodeDomProvider GetCodeDomProvider()
			{
				Project project = Globals.ActiveProject;
				string ext = Path.GetExtension( project.FileName ).ToLower();

				if ( ext.EndsWith("csproj") )
					return new Microsoft.CSharp.CSharpCodeProvider();

				if ( ext.EndsWith("vbproj") )
					return new Microsoft.VisualBasic.VBCodeProvider();

				// The exception ends the constructor, and cmdOK_Click reports it through its catch
				// block.
				throw new Exception("Unsupported project type: " + ext );

			}

			/// <summary>
			/// Creates the collection type, adds it to the namespace, declares its base list and
			/// adds its doc comment plus a plain comment carrying the generation date.
			/// </summary>
			private void AddTypeDeclaration(MemberAttributes scope)
			{
				collection = new CodeTypeDeclaration( className );
				// Final is the default; only non-public scope replaces it below.
				collection.Attributes = MemberAttributes.Final;
				collection.IsClass = true;
				
				// Only Public counts as public, so Assembly from GetScope makes the generated type
				// NotPublic, which emits internal or Friend.
				if ( scope != MemberAttributes.Public )
				{
					collection.Attributes = MemberAttributes.FamilyAndAssembly;
					collection.TypeAttributes = TypeAttributes.NotPublic;
				}

				ns.Types.Add( collection );

				// Visual Basic's generator writes the first base type as Inherits and the rest as
				// Implements, so Object goes first to keep ICollection in the Implements clause.
				if ( provider is Microsoft.VisualBasic.VBCodeProvider )
					collection.BaseTypes.Add( typeof(object) );

				// Declaring ICollection makes the CopyTo, Count, IsSynchronized, SyncRoot and
				// GetEnumerator members added with ImplementationTypes its implementations.
				collection.BaseTypes.Add( typeof(ICollection) );

				collection.Comments.Add( new CodeCommentStatement("<summary>", true) );
				collection.Comments.Add( new CodeCommentStatement("Represents a collection of <see cref='" + itemFullName + "'/> objects.", true) );
				collection.Comments.Add( new CodeCommentStatement("</summary>", true) );

				collection.Comments.Add( new CodeCommentStatement("This class was created on " + DateTime.Today.ToShortDateString() + " by the IxdaNix CollectionBuilder Addin.", false) );

			}

			/// <summary>
			/// The generated constructor takes no arguments; Clone relies on this when it creates
			/// the copy.
			/// </summary>
			private void AddConstructor()
			{	
				CodeConstructor constructor = new CodeConstructor();
				constructor.Attributes = MemberAttributes.Public;
			
				constructor.Comments.Add( new CodeCommentStatement("<summary>", true) );
				constructor.Comments.Add( new CodeCommentStatement("Initializes a new instance of the <see cref='"+ classFullName + "'/> class.", true) );
				constructor.Comments.Add( new CodeCommentStatement("</summary>", true) );

				// Variable references render as bare names, which resolve to the class fields
				// items and listVersion in the generated code.
				constructor.Statements.Add( 
					new CodeAssignStatement(
					new CodeVariableReferenceExpression("items"),
					new CodeObjectCreateExpression( typeof(ArrayList) )
					)
					);

				constructor.Statements.Add( 
					new CodeAssignStatement(
					new CodeVariableReferenceExpression("listVersion"),
					new CodePrimitiveExpression(0)
					)
					);

				collection.Members.Add( constructor );

			}

			/// <summary>
			/// The items field keeps CodeDom's default member attributes, so its accessibility is
			/// not set here; Clone assigns obj.items from inside the same class.
			/// </summary>
			private void AddVariables()
			{
				CodeMemberField field = new CodeMemberField();
				field.Name = "items";
				field.Type = new CodeTypeReference( typeof( System.Collections.ArrayList ) );
				field.Comments.Add( new CodeCommentStatement("Provides the base object storage used by this class") );
				collection.Members.Add( field );

			}

			/// <summary>
			/// Adds both the listVersion field and the Version property that returns it.
			/// </summary>
			private void AddProperties()
			{
				CodeMemberField field = new CodeMemberField();
				field.Name = "listVersion";
				field.Type = new CodeTypeReference( typeof( System.Int32 ) );
				field.Comments.Add( new CodeCommentStatement("This version counter is incremented any time the collection changes.") );
				collection.Members.Add( field );

				CodeMemberProperty prop = new CodeMemberProperty();
				prop.Name = "Version";
				prop.Type = new CodeTypeReference( typeof(System.Int32) );
				// Assembly scope makes Version internal or Friend whatever scope the caller picks
				// for the other members.
				prop.Attributes = MemberAttributes.Assembly;
				
				prop.Comments.Add( new CodeCommentStatement("<summary>", true) );
				prop.Comments.Add( new CodeCommentStatement("Returns a number that can be used to determine if the collection has changed since some previous", true) );
				prop.Comments.Add( new CodeCommentStatement("reference point, since this value changes each time the collection is modified in any way.", true) );
				prop.Comments.Add( new CodeCommentStatement("</summary>", true) );

				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = new CodeExpressionStatement( new CodeVariableReferenceExpression("listVersion") ).Expression;
				prop.GetStatements.Add( retval );

				collection.Members.Add( prop );
			}

			#region Utility Methods

			/// <summary>
			/// IncrementVersion is private and is called by Add, Remove, RemoveAt, Insert and Clear
			/// through CallIncrementVersion.
			/// </summary>
			private void AddUtilityMethods()
			{
				CodeMemberMethod incrementVersion = new CodeMemberMethod();
				incrementVersion.Name = "IncrementVersion";
				incrementVersion.Attributes = MemberAttributes.Private;
				
				incrementVersion.Comments.Add( new CodeCommentStatement("<summary>", true) );
				incrementVersion.Comments.Add( new CodeCommentStatement("Internal method called whenever the collection changes to increment the Version property.", true) );
				incrementVersion.Comments.Add( new CodeCommentStatement("</summary>", true) );

				// Emits listVersion = listVersion + 1; Contains, the indexer and Clone never call
				// it, so reads leave Version unchanged.
				incrementVersion.Statements.Add( 
					new CodeAssignStatement(
					new CodeVariableReferenceExpression("listVersion"),
					new CodeBinaryOperatorExpression(
					new CodeVariableReferenceExpression("listVersion"),
					CodeBinaryOperatorType.Add,
					new CodePrimitiveExpression(1)
					)
					)
					);

				collection.Members.Add( incrementVersion );

			}

			/// <summary>
			/// Returns an expression; adding it to a statement collection wraps it as an expression
			/// statement.
			/// </summary>
			private CodeExpression CallIncrementVersion()
			{
				return new CodeMethodInvokeExpression( new CodeThisReferenceExpression(), "IncrementVersion" );
			}
			
			#region Event Calls

			// generates code for an event
			private CodeStatement CallClearEvent(string eventName)
			{
				// Without events the generated code gets only a comment line holding the event
				// name where the raise would have been.
				if ( !eventsExist )
					return new CodeCommentStatement(eventName);

				// fire the cleared event
				CodeEventReferenceExpression evt = new CodeEventReferenceExpression( new CodeThisReferenceExpression(), eventName );

				// Emits if (this.Clearing != null) this.Clearing(this); with the given event name,
				// matching the one-argument cleared delegate from AddEvents.
				return new CodeConditionStatement(
					new CodeBinaryOperatorExpression(
							evt,
							CodeBinaryOperatorType.IdentityInequality,
							new CodePrimitiveExpression(null)),
					new CodeExpressionStatement(
							new CodeDelegateInvokeExpression(
								evt, 
								new CodeThisReferenceExpression())));
			}

			// generates code for an event
			private CodeStatement CallChangedEvent(string eventName)
			{
				// Same fallback as CallClearEvent: only a comment naming the event when events
				// were not added first.
				if ( !eventsExist )
					return new CodeCommentStatement(eventName);
				
				// fire the changed event
				CodeEventReferenceExpression evt = new CodeEventReferenceExpression( new CodeThisReferenceExpression(), eventName );

				// Passes the name "value" as the second argument, so it needs a parameter or local
				// called value in the generated method; RemoveAt declares a local of that name for
				// this reason.
				return new CodeConditionStatement(
					new CodeBinaryOperatorExpression(
					evt,
					CodeBinaryOperatorType.IdentityInequality,
					new CodePrimitiveExpression(null)),
					new CodeExpressionStatement(
					new CodeDelegateInvokeExpression(
					evt, 
					new CodeThisReferenceExpression(),
					new CodeArgumentReferenceExpression("value"))));
			}
			#endregion



			#endregion

			#region Collection Methods

			/// <summary>
			/// Generates Add: raise Inserting, bump the version, store the ArrayList.Add result in
			/// retVal, raise InsertComplete, then return retVal, which is the new item's index.
			/// </summary>
			private void CreateAddMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Parameters.Add( new CodeParameterDeclarationExpression( itemType, "value" ) );
				method.Name = "Add";
				method.ReturnType = new CodeTypeReference("System.Int32");
				method.Attributes = scope;

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Adds the specified <see cref='" + itemFullName + "'/> to the <see cref='" + classFullName + "'/> collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );
				method.Comments.Add( new CodeCommentStatement("<returns>The position into which the new element was inserted.</returns>", true) );

				// fire Inserting event
				method.Statements.Add( CallChangedEvent("Inserting") );

				// increment listVersion
				method.Statements.Add( CallIncrementVersion() );

				// retVal keeps the index across the InsertComplete raise so it can be returned
				// afterwards.
				method.Statements.Add( new CodeVariableDeclarationStatement( typeof(System.Int32), "retVal", 
					new CodeMethodInvokeExpression(					
					new CodeVariableReferenceExpression("items"),
					"Add",
					new CodeArgumentReferenceExpression("value" )
					)));

				// fire the inserted event
				method.Statements.Add( CallChangedEvent("InsertComplete") );

				// return the return value
				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = new CodeVariableReferenceExpression("retVal");
				method.Statements.Add( retval );
				
				collection.Members.Add( method );

			}

			/// <summary>
			/// Generates Remove; ArrayList.Remove does nothing for an absent item, yet both events
			/// still fire and the version still increases.
			/// </summary>
			private void CreateRemoveMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Parameters.Add( new CodeParameterDeclarationExpression( itemType, "value" ) );
				method.Name = "Remove";
				method.Attributes = scope;

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Removes the specified <see cref='" + itemFullName + "'/> from the <see cref='" + classFullName + "'/> collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

                // Removing is raised before the version changes and before the item leaves the
                // list, so handlers still see it in the collection.
                method.Statements.Add( CallChangedEvent("Removing") );

				method.Statements.Add( CallIncrementVersion() );

				method.Statements.Add(
					new CodeMethodInvokeExpression(					
					new CodeVariableReferenceExpression("items"),
					"Remove",
					new CodeArgumentReferenceExpression("value" )
					)
					);


                method.Statements.Add( CallChangedEvent("RemoveComplete") );

				collection.Members.Add( method );

			}


			/// <summary>
			/// Generates RemoveAt, which first reads the item at index so the events can pass it as
			/// value.
			/// </summary>
			private void CreateRemoveAtMethod( MemberAttributes scope )
			{	
				CodeMemberMethod method = new CodeMemberMethod();
				method.Parameters.Add( new CodeParameterDeclarationExpression( typeof(int), "index" ) );
				method.Name = "RemoveAt";
				method.Attributes = scope;

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Removes the <see cref='" + itemFullName + "'/> object at the specified index from the <see cref='" + classFullName + "'/> collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

				// gets the object at the specified index, as "value" for the events
				method.Statements.Add(
					new CodeVariableDeclarationStatement( itemType, "value",
					new CodeCastExpression( itemType, new CodeIndexerExpression(
					new CodeVariableReferenceExpression("items"),
					new CodeArgumentReferenceExpression("index") ))));

				// The read above throws for an out-of-range index before any event is raised or
				// the version changes.
				method.Statements.Add( CallChangedEvent("Removing") );

				method.Statements.Add( CallIncrementVersion() );

				// removes the object at the specified index, not the first one equal to it
				method.Statements.Add(
					new CodeExpressionStatement(
					new CodeMethodInvokeExpression(
					new CodeVariableReferenceExpression("items"),
					"RemoveAt",
					new CodeArgumentReferenceExpression("index")
					)));

				method.Statements.Add( CallChangedEvent("RemoveComplete") );

				collection.Members.Add( method );

			}
		
			/// <summary>
			/// Generates Insert with the same event and version order as Add, but returns nothing.
			/// </summary>
			private void CreateInsertMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Parameters.Add( new CodeParameterDeclarationExpression( typeof(int), "index" ) );
				method.Parameters.Add( new CodeParameterDeclarationExpression( itemType, "value" ) );
				method.Name = "Insert";
				method.Attributes = scope;

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Inserts a <see cref='" + itemFullName + "'/> object into the <see cref='" + classFullName + "'/> collection at the specified position.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );
				method.Comments.Add( new CodeCommentStatement("<param name='index'>The zero-based index at which value should be inserted.</param>", true) );
				method.Comments.Add( new CodeCommentStatement("<param name='value'>The " + itemFullName + " to insert into the <see cref='" + classFullName + "'/> collection.</param>", true) );

				method.Statements.Add( CallChangedEvent("Inserting") );

				method.Statements.Add( CallIncrementVersion() );

				// Delegates to ArrayList.Insert, which throws when index is negative or greater
				// than Count.
				method.Statements.Add( 
					new CodeMethodInvokeExpression(					
					new CodeVariableReferenceExpression("items"),
					"Insert",
					new CodeArgumentReferenceExpression("index" ),
					new CodeArgumentReferenceExpression("value" )
					));

				method.Statements.Add( CallChangedEvent("InsertComplete") );
				
				collection.Members.Add( method );

			}

			/// <summary>
			/// Generates Contains as a plain delegation to ArrayList.Contains; it raises no events
			/// and leaves the version alone.
			/// </summary>
			private void CreateContainsMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Parameters.Add( new CodeParameterDeclarationExpression( itemType, "value" ) );
				method.Name = "Contains";
				method.ReturnType = new CodeTypeReference("System.Boolean");
				method.Attributes = scope;

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("determines whether the <see cref='" + classFullName + "'/> collection contains a specific <see cref='" + itemFullName + "'/> object.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );
				method.Comments.Add( new CodeCommentStatement("<param name='value'>The " + itemFullName + " object to locate in the <see cref='" + classFullName + "'/> collection.</param>", true) );
				method.Comments.Add( new CodeCommentStatement("<returns>True if the System.Object is found in the collection; otherwise, False.</returns>", true) );

				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = 
					new CodeMethodInvokeExpression(					
					new CodeVariableReferenceExpression("items"),
					"Contains",
					new CodeArgumentReferenceExpression("value" )
					);

				method.Statements.Add( retval );

				collection.Members.Add( method );

			}

			/// <summary>
			/// A property named Item with a parameter is written as an indexer by the C# generator
			/// and as a default-style Item property in Visual Basic.
			/// </summary>
			private void CreateIndexer( MemberAttributes scope )
			{
				CodeMemberProperty indexer = new CodeMemberProperty();
				indexer.Attributes = scope;
				indexer.Name = "Item";
				indexer.Type = new CodeTypeReference( itemType );
				indexer.Parameters.Add( new CodeParameterDeclarationExpression(typeof(System.Int32), "index") );
				// Only a getter is generated, so the indexer is read-only and the cast turns the
				// stored object back into the item type.
				indexer.GetStatements.Add( new CodeMethodReturnStatement(				
					new CodeCastExpression( itemType, new CodeIndexerExpression(					
					new CodePropertyReferenceExpression( new CodeThisReferenceExpression(), "items" ),
					new CodeArgumentReferenceExpression("index") )))
					);

				indexer.Comments.Add( new CodeCommentStatement("<summary>", true) );
				indexer.Comments.Add( new CodeCommentStatement("Returns the <see cref='" + itemFullName + "'/> at the specified index of the <see cref='" + classFullName + "'/>.", true) );
				indexer.Comments.Add( new CodeCommentStatement("</summary>", true) );
				indexer.Comments.Add( new CodeCommentStatement("<param name='index'>The zero-based index of the <see cref='" + itemFullName + "'/> to locate in the collection.</param>", true) );
				indexer.Comments.Add( new CodeCommentStatement("<returns> The <see cref='" + itemFullName + "'/> at the specified index of the collection.</returns>", true) );
				indexer.Comments.Add( new CodeCommentStatement("<exception cref='System.ArgumentOutOfRangeException'><paramref name='index'/> is outside the valid range of indexes for the collection.</exception>", true) );

				collection.Members.Add( indexer );
			}

			/// <summary>
			/// Generates Clear with the same shape as the other mutators, but uses the cleared
			/// events, which pass no value.
			/// </summary>
			private void CreateClearMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Attributes = scope;
				method.Name = "Clear";
				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Removes all items from the collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

				// A Clearing handler still sees every item, since items.Clear runs later.
				method.Statements.Add( CallClearEvent("Clearing") );

				method.Statements.Add( CallIncrementVersion() );

				// clear
				CodeExpression expression = new CodeMethodInvokeExpression( new CodeVariableReferenceExpression("items"), "Clear" );
				method.Statements.Add( expression );
				
				// fire the cleared event
				method.Statements.Add( CallClearEvent("ClearComplete") );

				collection.Members.Add( method );

			}

			/// <summary>
			/// Generates a shallow Clone; the copy gets its own ArrayList holding the same item
			/// references and the current version number, but no event handlers.
			/// </summary>
			public void CreateCloneMethod( MemberAttributes scope )
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Attributes = scope;
				method.Name = "Clone";
				method.ReturnType = new CodeTypeReference( className );

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Creates a shallow copy of the collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

				// The constructor's new ArrayList is replaced by the cloned one at the next
				// statement.
				method.Statements.Add( new CodeVariableDeclarationStatement( className, "obj", new CodeObjectCreateExpression( className ) ) );
				method.Statements.Add( new CodeAssignStatement( 
					new CodeFieldReferenceExpression( new CodeVariableReferenceExpression("obj"), "items" ),
					new CodeCastExpression( typeof(ArrayList),
					new CodeMethodInvokeExpression( new CodeVariableReferenceExpression("items"), "Clone" ) )));
			
				// Copying listVersion lets Version values from the original and the copy be
				// compared directly after cloning.
				method.Statements.Add( new CodeAssignStatement(
					new CodeFieldReferenceExpression( 
					new CodeVariableReferenceExpression("obj"), "listVersion" ),
					new CodeFieldReferenceExpression( 
					new CodeThisReferenceExpression(), "listVersion" ) ));

				method.Statements.Add(
					new CodeMethodReturnStatement(new CodeVariableReferenceExpression("obj")));

				collection.Members.Add( method );

			}

			/// <summary>
			/// Adds the typed members, all with the given scope; it has to come after AddEvents or
			/// the mutators get only comment lines in place of event raises.
			/// </summary>
			public void AddCollectionMethods(MemberAttributes scope)
			{
				CreateAddMethod( scope );
				CreateRemoveMethod( scope );
				CreateRemoveAtMethod( scope );
				CreateInsertMethod( scope );
				CreateIndexer( scope );
				CreateContainsMethod( scope );
				CreateClearMethod( scope );
				CreateCloneMethod( scope );
			}
			#endregion

			#region IEnumerable Methods

			/// <summary>
			/// Generates GetEnumerator as ArrayList.GetEnumerator, so enumerating while the list
			/// changes fails just as it does on the ArrayList.
			/// </summary>
			private void AddIEnumerableMethods()
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Name = "GetEnumerator";
				method.ReturnType = new CodeTypeReference( "System.Collections.IEnumerator" );
				method.Attributes = MemberAttributes.Public;
				// Marks the method as the IEnumerable implementation, which Visual Basic needs as
				// an Implements clause.
				method.ImplementationTypes.Add( typeof( System.Collections.IEnumerable ) );

				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Returns a <see cref='System.Collections.IEnumerator'/> object that can be used to enumerate", true) );
				method.Comments.Add( new CodeCommentStatement("the entire collection.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

				CodeExpression invoke = new CodeMethodInvokeExpression(
					new CodeVariableReferenceExpression("items"),
					"GetEnumerator" );
			
				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = invoke;

				method.Statements.Add( retval );

				collection.Members.Add( method );

			}
			#endregion

			#region ICollection Methods

			/// <summary>
			/// Generates CopyTo, delegating to ArrayList.CopyTo with the same argument checks and
			/// exceptions.
			/// </summary>
			private void AddCopyToMethod()
			{
				CodeMemberMethod method = new CodeMemberMethod();
				method.Attributes = MemberAttributes.Public;
				method.Name = "CopyTo";
				method.Parameters.Add( new CodeParameterDeclarationExpression( typeof(System.Array), "array" ) );
				method.Parameters.Add( new CodeParameterDeclarationExpression( typeof(System.Int32), "index" ) );
				// Each ICollection member lists ICollection here so Visual Basic emits the
				// matching Implements clause.
				method.ImplementationTypes.Add( typeof( ICollection ) );
				
				method.Comments.Add( new CodeCommentStatement("<summary>", true) );
				method.Comments.Add( new CodeCommentStatement("Copies the elements of this " + classFullName + " to a System.Array, starting at a particular System.Array index.", true) );
				method.Comments.Add( new CodeCommentStatement("</summary>", true) );

				CodeExpression invoke = new CodeMethodInvokeExpression(
					new CodeVariableReferenceExpression("items"),
					"CopyTo",
					new CodeArgumentReferenceExpression("array"),
					new CodeArgumentReferenceExpression("index")
					);
			
				method.Statements.Add( invoke );

				collection.Members.Add( method );

			}

			/// <summary>
			/// Generates Count, read straight from the inner ArrayList.
			/// </summary>
			private void AddCountProperty()
			{
				CodeMemberProperty count = new CodeMemberProperty();
				count.Attributes = MemberAttributes.Public;
				count.Name = "Count";
				count.Type = new CodeTypeReference( typeof(int) );
				count.ImplementationTypes.Add( typeof(ICollection) );
				
				count.Comments.Add( new CodeCommentStatement("<summary>", true) );
				count.Comments.Add( new CodeCommentStatement("Gets the number objects contained in the collection.", true) );
				count.Comments.Add( new CodeCommentStatement("</summary>", true) );
			
				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = new CodePropertyReferenceExpression( new CodeVariableReferenceExpression("items"), "Count" );
				count.GetStatements.Add( retval );

				collection.Members.Add( count );

			}

			private void AddIsSynchronizedProperty()
			{
				CodeMemberProperty prop = new CodeMemberProperty();
				prop.Attributes = MemberAttributes.Public;
				prop.Name = "IsSynchronized";
				prop.Type = new CodeTypeReference( typeof( bool ) );
				prop.ImplementationTypes.Add( typeof(ICollection) );
				
				prop.Comments.Add( new CodeCommentStatement("<summary>", true) );
				prop.Comments.Add( new CodeCommentStatement("Gets a value indicating whether access to the collection is synchronized (thread-safe).", true) );
				prop.Comments.Add( new CodeCommentStatement("</summary>", true) );
			
				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = new CodePropertyReferenceExpression( new CodeVariableReferenceExpression("items"), "IsSynchronized" );
				prop.GetStatements.Add( retval );

				collection.Members.Add( prop );

			}

			/// <summary>
			/// Generates SyncRoot; returning the inner list's SyncRoot makes locking the collection
			/// and locking its list use the same object.
			/// </summary>
			private void AddSyncRootProperty()
			{
				CodeMemberProperty prop = new CodeMemberProperty();
				prop.Attributes = MemberAttributes.Public;
				prop.Name = "SyncRoot";
				prop.Type = new CodeTypeReference( typeof( object ) );
				prop.ImplementationTypes.Add( typeof(ICollection) );
				
				prop.Comments.Add( new CodeCommentStatement("<summary>", true) );
				prop.Comments.Add( new CodeCommentStatement("Gets an object that can be used to synchronize access to the collection.", true) );
				prop.Comments.Add( new CodeCommentStatement("</summary>", true) );
			
				CodeMethodReturnStatement retval = new CodeMethodReturnStatement();
				retval.Expression = new CodePropertyReferenceExpression( new CodeVariableReferenceExpression("items"), "SyncRoot" );
				prop.GetStatements.Add( retval );

				collection.Members.Add( prop );

			}

			/// <summary>
			/// Adds the four ICollection members; called only by the constructor.
			/// </summary>
			private void AddCollectionMethods()
			{
				AddCopyToMethod();
				AddCountProperty();
				AddIsSynchronizedProperty();
				AddSyncRootProperty();

			}
			#endregion

			#region Events

			/// <summary>
			/// Declares one event of the given delegate type on the collection and attaches a
			/// one-line summary.
			/// </summary>
			private CodeMemberEvent AddEventDeclaration( 
				MemberAttributes scope,
				CodeTypeReference eventType,
				string eventName,
				string comment
				)
			{
				CodeMemberEvent evt = new CodeMemberEvent();
				evt.Name = eventName;
				evt.Attributes = scope;
				evt.Type = eventType;
				evt.Attributes = scope;

				evt.Comments.Add( new CodeCommentStatement("<summary>", true) );
				evt.Comments.Add( new CodeCommentStatement(comment, true) );
				evt.Comments.Add( new CodeCommentStatement("</summary>", true) );

				collection.Members.Add( evt );

				return evt;
			}

			/// <summary>
			/// Sets eventsExist, declares the changed and cleared delegate types as nested types of
			/// the collection, then the six events.
			/// </summary>
			public void AddEvents(MemberAttributes scope)
			{
				// Set first so that any mutator built after this call emits real event raises.
				eventsExist = true;

				// For WidgetCollection this declares WidgetCollectionChangedEventHandler(object
				// sender, Widget value), used by the four insert and remove events.
				CodeTypeDelegate changed = new CodeTypeDelegate( className + "ChangedEventHandler" );
				changed.Parameters.Add( new CodeParameterDeclarationExpression(typeof(object), "sender") );
				changed.Parameters.Add( new CodeParameterDeclarationExpression(itemType, "value") );
				changed.Attributes = scope;

				changed.Comments.Add( new CodeCommentStatement("<summary>", true) );
				changed.Comments.Add( new CodeCommentStatement("Defines the type of event that is called whenever a new object is inserted into or removed from the " + classFullName + " collection.", true) );
				changed.Comments.Add( new CodeCommentStatement("</summary>", true) );

				collection.Members.Add( changed );

				// Takes only sender, matching the single argument CallClearEvent passes.
				CodeTypeDelegate cleared = new CodeTypeDelegate( className + "ClearedEventHandler" );
				cleared.Parameters.Add( new CodeParameterDeclarationExpression(typeof(object), "sender") );
				cleared.Attributes = scope;

				cleared.Comments.Add( new CodeCommentStatement("<summary>", true) );
				cleared.Comments.Add( new CodeCommentStatement("Defines the type of event that is called whenever the collection is cleared.", true) );
				cleared.Comments.Add( new CodeCommentStatement("</summary>", true) );

				collection.Members.Add( cleared );
		
				// References by short name resolve to the nested delegates declared just above.
				CodeTypeReference changedRef = new CodeTypeReference( changed.Name );
				CodeTypeReference clearedRef = new CodeTypeReference( cleared.Name );

				// These six names must match the strings passed to CallChangedEvent and
				// CallClearEvent, or the generated raises name events that do not exist.
				AddEventDeclaration( scope, changedRef, "Inserting", "Called when an object is being inserted into the collection." );
				AddEventDeclaration( scope, changedRef, "InsertComplete", "Called after an object has been inserted into the collection." );
				AddEventDeclaration( scope, changedRef, "Removing", "Called when an object is being removed from the collection." );
				AddEventDeclaration( scope, changedRef, "RemoveComplete", "Called after an object has been removed from the collection." );
				AddEventDeclaration( scope, clearedRef, "Clearing", "Called when the collection is being cleared." );
				AddEventDeclaration( scope, clearedRef, "ClearComplete", "Called after the collection has been cleared." );
		
			}
			#endregion
		}

		/// <summary>
		/// Combo box item for one located class: it keeps the code element and splits its full name
		/// into namespace and class name for prefilling.
		/// </summary>
		private class GenerationTarget
		{
			public readonly string ClassName;
			public readonly string Namespace;
			public readonly CodeElement CodeElement;

			public GenerationTarget( CodeElement element )
			{
				CodeElement = element;

				// Acme.Widgets.Widget splits into Namespace Acme.Widgets and ClassName Widget.
				string fullname = element.FullName;
				int pos = fullname.LastIndexOf(".");

				if ( pos != -1 )
				{
					Namespace = fullname.Substring(0, pos);
					ClassName = fullname.Substring(pos+1);
				}
				else
				{
					// A class without a namespace gets the project's default namespace as its
					// suggested namespace, while CollectionBuilder still treats the item itself as
					// having none.
					Namespace = Globals.ActiveProject.DefaultNamespace;
					ClassName = fullname;
				}
				
			}

			/// <summary>
			/// The combo shows this text, and cmdOK_Click passes it to CollectionBuilder as the
			/// item type's full name.
			/// </summary>
			public override string ToString()
			{
				return CodeElement.FullName;
			}
			
		}

	}

}
