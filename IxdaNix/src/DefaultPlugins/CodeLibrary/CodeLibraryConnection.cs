using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using IxdaNix.Connections;
using IxdaNix.CodeLibrary;

namespace IxdaNix.DefaultPlugins.CodeLibrary {
	public class CodeLibraryConnection : PropertyPageBase {
		private EditConnectionUI editConnectionUI1;
        private Button cmdTest;
        private GroupBox groupBox1;
        private Label lblDescription;
        private Label label1;
        private Label label2;
        private GroupBox grpImport;
        private Label lblImportLabel;
        private Button cmdImport;
        private OpenFileDialog ofd;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CodeLibraryConnection() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
 		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.editConnectionUI1 = new IxdaNix.Connections.EditConnectionUI();
            this.cmdTest = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.grpImport = new System.Windows.Forms.GroupBox();
            this.cmdImport = new System.Windows.Forms.Button();
            this.lblImportLabel = new System.Windows.Forms.Label();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.groupBox1.SuspendLayout();
            this.grpImport.SuspendLayout();
            this.SuspendLayout();
            // 
            // editConnectionUI1
            // 
            this.editConnectionUI1.AllowDbEdit = false;
            this.editConnectionUI1.AllowSetDb = true;
            this.editConnectionUI1.Caption = "";
            this.editConnectionUI1.ConnectionString = "Persist Security Info=False;Data Source=(local);Integrated Security=SSPI;";
            this.editConnectionUI1.Database = "";
            this.editConnectionUI1.Location = new System.Drawing.Point(6, 138);
            this.editConnectionUI1.Name = "editConnectionUI1";
            this.editConnectionUI1.Server = "(local)";
            this.editConnectionUI1.Size = new System.Drawing.Size(338, 220);
            this.editConnectionUI1.TabIndex = 1;
            this.editConnectionUI1.UseSQLServerAuthentication = false;
            this.editConnectionUI1.UseWindowsAuthentication = false;
            this.editConnectionUI1.ValidChanged += new IxdaNix.Connections.EditConnectionUI.ValidChangedHandler(this.editConnectionUI1_ValidChanged);
            // 
            // cmdTest
            // 
            this.cmdTest.Enabled = false;
            this.cmdTest.Location = new System.Drawing.Point(208, 366);
            this.cmdTest.Name = "cmdTest";
            this.cmdTest.Size = new System.Drawing.Size(136, 23);
            this.cmdTest.TabIndex = 2;
            this.cmdTest.Text = "&Test Connection";
            this.cmdTest.Click += new System.EventHandler(this.cmdTest_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label1});
            this.groupBox1.Location = new System.Drawing.Point(4, 42);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 90);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(336, 71);
            this.label1.TabIndex = 1;
            this.label1.Text = "The IxdaNix CodeLibrary plugin requires the use of a SQL Server database in or" +
                "der to store the developer\'s code and documentation.  You may edit the database " +
                "connection settings below.";
            // 
            // lblDescription
            // 
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Trebuchet MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label2.Location = new System.Drawing.Point(4, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(342, 32);
            this.label2.TabIndex = 3;
            this.label2.Text = "CodeLibrary Database";
            // 
            // grpImport
            // 
            this.grpImport.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.cmdImport,
            this.lblImportLabel});
            this.grpImport.Location = new System.Drawing.Point(4, 402);
            this.grpImport.Name = "grpImport";
            this.grpImport.Size = new System.Drawing.Size(340, 88);
            this.grpImport.TabIndex = 6;
            this.grpImport.TabStop = false;
            this.grpImport.Text = " CodeLibrary Updates ";
            // 
            // cmdImport
            // 
            this.cmdImport.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cmdImport.Location = new System.Drawing.Point(200, 60);
            this.cmdImport.Name = "cmdImport";
            this.cmdImport.Size = new System.Drawing.Size(136, 23);
            this.cmdImport.TabIndex = 6;
            this.cmdImport.Text = "&Import Update";
            this.cmdImport.Click += new System.EventHandler(this.cmdImport_Click);
            // 
            // lblImportLabel
            // 
            this.lblImportLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblImportLabel.Location = new System.Drawing.Point(3, 16);
            this.lblImportLabel.Name = "lblImportLabel";
            this.lblImportLabel.Size = new System.Drawing.Size(334, 40);
            this.lblImportLabel.TabIndex = 5;
            this.lblImportLabel.Text = "If you have downloaded a CodeLibrary update file, you may import it by pressing th" +
                "e \"Import\" button below.";
            // 
            // ofd
            // 
            this.ofd.DefaultExt = "cs";
            this.ofd.Filter = "C# Code Files|*.cs";
            this.ofd.Title = "Load C# Code File";
            // 
            // CodeLibraryConnection
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.grpImport,
            this.label2,
            this.groupBox1,
            this.cmdTest,
            this.editConnectionUI1});
            this.Name = "CodeLibraryConnection";
            this.Size = new System.Drawing.Size(348, 496);
            this.Load += new System.EventHandler(this.ConnectionPropertyPage_Load);
            this.groupBox1.ResumeLayout(false);
            this.grpImport.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// This fixed identifier distinguishes the page from other property pages; changing it
		/// would separate the page from anything keyed to the old value.
		/// </summary>
		public override string ID {
			get { return "8D69B664-F410-4f6a-A6AD-18B87051D59F"; }
		}
			
        /// <summary>
		/// Gets the section that this control appears in.
		/// </summary>
		public override string Section {
			get { return "Database"; }
		}

		/// <summary>
		/// Gets the heading that is printed at the top and in the tab for this control.
		/// </summary>
		public override string Heading {
			get { return "CodeLibrary Connection"; }
		}

		/// <summary>
		/// Loads the settings from the saved Properties file.
		/// </summary>
		/// <param name="settings">Properties file</param>
        
		public override void LoadSettings(IProperties settings) {
			// An empty default means a first run loads no connection, and the import button starts
			// disabled because the test then fails.
			string connectionString = Globals.Properties.GetProperty("CodeLibraryConnection", "");

			// Put the connectionstring into the textbox
			this.editConnectionUI1.ConnectionString = connectionString;
			
			// See if it is a valid connection string or not.  If it is then
			//	enable the "Update" button.
			cmdImport.Enabled = IxdaNix.CodeLibrary.CodeLibrary.TestConnectionString(connectionString, false);
		}

		/// <summary>
		/// Saves changes to the database connection string to the properties file
		/// </summary>
		/// <param name="settings">Reference to hashtable to store properties in</param>
		public override void SaveSettings(IProperties settings) {
			// Nothing is saved unless the editor accepts the string and the library test passes,
			// so a failing connection leaves the stored value and the viewer's connection
			// unchanged.
			if (this.editConnectionUI1.IsConnectionValid) {
				string connectionString = this.editConnectionUI1.ConnectionString;
				
				// Test the connection with the CodeLibrary
				if (IxdaNix.CodeLibrary.CodeLibrary.TestConnectionString(connectionString, true)) {
					// Tell the viewer to refresh its connection string, if it exists.
					if (CodeLibraryViewerControl.GetInstance() != null)
						CodeLibraryViewerControl.GetInstance().RefreshConnection(connectionString);
					// Save the string.
					Globals.Properties.SetProperty("CodeLibraryConnection", connectionString);
                }
			}
		}

        /// <summary>
        /// Occurs when the connection validity state changes.  We need to enable or disable
        /// the test button based on the presence of a valid connection string.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="isConnectionValid">True if the connection string is valid.</param>
		private void editConnectionUI1_ValidChanged(object sender, bool isConnectionValid) {
			cmdTest.Enabled = isConnectionValid;
			if (isConnectionValid) {
				// A valid connection string is not enough to allow importing; the database itself
				// is checked, without a message, so the import button reflects whether the library
				// can actually be reached.
				cmdImport.Enabled = IxdaNix.CodeLibrary.CodeLibrary.TestConnectionString(editConnectionUI1.ConnectionString, false);
			} else {
				// Import stays disabled whenever the editor reports the string as invalid, even if
				// an earlier test succeeded.
				cmdImport.Enabled = false;
			}
		}

		/// <summary>
		/// Tests the connection with the CodeLibrary.
		/// </summary>
		/// <param name="sender">Object sending the event.</param>
		/// <param name="e">Required by interface.</param>
		private void cmdTest_Click(object sender, EventArgs e) {

			try {
				string connectionString = this.editConnectionUI1.ConnectionString;

				// Test the connection string.
				if (IxdaNix.CodeLibrary.CodeLibrary.TestConnectionString(connectionString, true)) {
					MessageBox.Show("CodeLibrary Database test succeeded", "Test Connection");
					cmdImport.Enabled = true;
				} else {
					// A failed test shows no message here; any message comes from the test call
					// itself or from the exception handler below.
					cmdImport.Enabled = false;
				}
			} catch (Exception ex) {
				// Errors raised during the test are shown to the user instead of being published,
				// and the import button keeps its previous state.
				MessageBox.Show("Test failed: \r\n\r\n" + ex.Message, "Test Connection");
			}
		}

		/// <summary>
		/// Handler for loading the page.  It loads the settings.
		/// </summary>
		/// <param name="sender">Object sending the message</param>
		/// <param name="e">Event arguments</param>
		private void ConnectionPropertyPage_Load(object sender, System.EventArgs e) {
			// Settings are read on every load of the page, so edits that were never saved are
			// replaced by the stored value.
			LoadSettings(Globals.PropertyPageManager.GetPageProperties(this));
		}

		/// <summary>
		/// Updates the database from an *.clx file.
		/// </summary>
		/// <param name="sender">Button reference</param>
		/// <param name="e">Event arguments</param>
		private void cmdImport_Click(object sender, System.EventArgs e) {
			
			try {
				// The dialog is created by the designer with a .cs filter and title; these lines
				// replace them before every showing so the import always asks for .clx files, and
				// the changed settings stay on the shared dialog afterwards.
				ofd.DefaultExt = ".clx";
				ofd.Filter = "CodeLibrary Export Files|*.clx";
				ofd.CheckFileExists = true;
				ofd.CheckPathExists = true;
				ofd.Title = "Import CodeLibrary data";
				
				DialogResult dr = ofd.ShowDialog();

				// Exit if no file selected.
				if (dr != DialogResult.OK || ofd.FileName == "")
					return;
            
				// *.clx file is an XML file, read it
				XmlDocument xd = FileServices.ReadXmlFile(ofd.FileName);

				// Set up the CodeLibrary object, and call the import method.
				IxdaNix.CodeLibrary.CodeLibrary lib = new IxdaNix.CodeLibrary.CodeLibrary();
				// The import writes through a new library object, not through the open viewer, so
				// the viewer is not refreshed by this call.
				if (lib.Import(xd) == true)
					MessageBox.Show("CodeLibrary update import succeeded", "CodeLibrary Update");
				else
					MessageBox.Show("CodeLibrary update did not succeed", "CodeLibrary Update");
			} catch (Exception ex) {
				// Import errors, including an unreadable file, are published rather than shown in
				// a message box.
				Globals.PublishError(ex);
			}
		}
	}
}
