/*
 * A modal dialog collects a SQL Server name, an authentication mode, a login and a database, and
 * turns them into a connection string. The static Edit overloads create the dialog, seed it
 * through ParseConnection, show it, and return ConnectionString on OK or an empty string
 * otherwise. Any change to either authentication radio button clears the database list and
 * recomputes the OK button from IsValid. The database list is filled from the server only when it
 * is dropped down, and OK closes the dialog only after a live connection through the shared sqlApp
 * helper succeeds.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxdaNix
{
	public class EditConnection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.RadioButton chkWindowsAuth;
		private System.Windows.Forms.RadioButton chkSQLAuth;
		private System.Windows.Forms.TextBox txtLogin;
		private System.Windows.Forms.TextBox txtPassword;
		internal System.Windows.Forms.ComboBox cboDatabase;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.ComboBox cboServer;
		/// <summary>
		/// Lets Activated set the initial focus only on the first activation.
		/// </summary>
		private bool isFormActive = false;
		/// <summary>
		/// Read only in the Load handler, so it must be set before the dialog is shown.
		/// </summary>
		private bool localOnly = false;

		/// <summary>
		/// Shared by Connect and the database drop-down; each Connect call reuses this one helper.
		/// </summary>
		private DMOHelper sqlApp;

		private System.ComponentModel.Container components = null;

		public EditConnection()
		{
			InitializeComponent();

			//
			// Constructor logic
			//
			sqlApp = new DMOHelper();
		}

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

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditConnection));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chkWindowsAuth = new System.Windows.Forms.RadioButton();
			this.chkSQLAuth = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.txtLogin = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.cboDatabase = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cboServer = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(12, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(72, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(66, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "SQL Server:";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(6, 54);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(324, 2);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "groupBox1";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 68);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(73, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Conect using:";
			// 
			// chkWindowsAuth
			// 
			this.chkWindowsAuth.Location = new System.Drawing.Point(26, 88);
			this.chkWindowsAuth.Name = "chkWindowsAuth";
			this.chkWindowsAuth.Size = new System.Drawing.Size(180, 16);
			this.chkWindowsAuth.TabIndex = 6;
			this.chkWindowsAuth.Text = "&Windows authentication";
			this.chkWindowsAuth.CheckedChanged += new System.EventHandler(this.chkWindowsAuth_CheckedChanged);
			// 
			// chkSQLAuth
			// 
			this.chkSQLAuth.Location = new System.Drawing.Point(26, 110);
			this.chkSQLAuth.Name = "chkSQLAuth";
			this.chkSQLAuth.Size = new System.Drawing.Size(180, 16);
			this.chkSQLAuth.TabIndex = 7;
			this.chkSQLAuth.Text = "&SQL Server authentication";
			this.chkSQLAuth.CheckedChanged += new System.EventHandler(this.chkSQLAuth_CheckedChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(44, 134);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(66, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "&Login name:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(44, 158);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(57, 16);
			this.label4.TabIndex = 10;
			this.label4.Text = "&Password:";
			// 
			// txtLogin
			// 
			this.txtLogin.Enabled = false;
			this.txtLogin.Location = new System.Drawing.Point(136, 130);
			this.txtLogin.Name = "txtLogin";
			this.txtLogin.Size = new System.Drawing.Size(192, 20);
			this.txtLogin.TabIndex = 9;
			this.txtLogin.Text = "";
			// 
			// txtPassword
			// 
			this.txtPassword.Enabled = false;
			this.txtPassword.Location = new System.Drawing.Point(136, 156);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(192, 20);
			this.txtPassword.TabIndex = 11;
			this.txtPassword.Text = "";
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(44, 186);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(56, 16);
			this.lblDatabase.TabIndex = 12;
			this.lblDatabase.Text = "&Database:";
			// 
			// cboDatabase
			// 
			this.cboDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDatabase.Location = new System.Drawing.Point(136, 182);
			this.cboDatabase.MaxLength = 64;
			this.cboDatabase.Name = "cboDatabase";
			this.cboDatabase.Size = new System.Drawing.Size(192, 21);
			this.cboDatabase.TabIndex = 13;
			this.cboDatabase.DropDown += new System.EventHandler(this.cboDatabase_DropDown);
			this.cboDatabase.TextChanged += new System.EventHandler(this.cboDatabase_TextChanged);
			this.cboDatabase.SelectedIndexChanged += new System.EventHandler(this.cboDatabase_SelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(6, 216);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(324, 2);
			this.groupBox2.TabIndex = 14;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "groupBox2";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(248, 226);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 16;
			this.cmdCancel.Text = "&Cancel";
			// 
			// cmdOK
			// 
			this.cmdOK.Enabled = false;
			this.cmdOK.Location = new System.Drawing.Point(164, 226);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 15;
			this.cmdOK.Text = "&OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// cboServer
			// 
			this.cboServer.Location = new System.Drawing.Point(150, 15);
			this.cboServer.Name = "Server";
			this.cboServer.Size = new System.Drawing.Size(180, 21);
			this.cboServer.TabIndex = 17;
			// 
			// EditConnection
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.Text = "Connect to SQL Server";
			this.ClientSize = new System.Drawing.Size(338, 256);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cboServer,
				this.lblDatabase,
				this.label4,
				this.label3,
				this.label2,
				this.label1,
				this.txtPassword,
				this.txtLogin,
				this.cmdOK,
				this.cmdCancel,
				this.groupBox2,
				this.cboDatabase,
				this.chkSQLAuth,
				this.chkWindowsAuth,
				this.groupBox1,
				this.pictureBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditConnection";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.EditConnection_Load);
			this.Activated += new System.EventHandler(this.EditConnection_Activated);
			this.ResumeLayout(false);
		}

		#region static methods

		/// <summary>
		/// ParseConnection runs before Caption and AllowDbEdit are applied; a cancelled dialog
		/// returns an empty string, never a partial connection.
		/// </summary>
		public static string Edit(string connection, string Caption, bool AllowDbEdit)
		{
			EditConnection dlg = new EditConnection();
			dlg.ParseConnection(connection);
			dlg.Caption = Caption;
			dlg.AllowDbEdit = AllowDbEdit;

			DialogResult dr = dlg.ShowDialog();
			if (dr == DialogResult.OK)
				return dlg.ConnectionString;
			return "";
		}

		public static string Edit(string connection, string Caption)
		{
			return Edit(connection, Caption, false);
		}
	
		public static string Edit(string connection)
		{
			return Edit(connection, "Connect to SQL Server");
		}

		public static string CreateNew(string Caption)
		{
			// An empty string makes ParseConnection stop after resetting to server "(local)" with
			// SQL authentication.
			return Edit("", Caption);
		}

		public static string CreateNew()
		{
			return Edit("", "Connect to SQL Server");
		}
		#endregion
		#region helper methods

		/// <summary>
		/// Windows authentication passes null for login and password. Failures never propagate: the
		/// result is false, and ShowErrors only decides whether the exception message is shown.
		/// </summary>
		private bool Connect(bool ShowErrors)
		{
			try
			{
				if (chkSQLAuth.Checked)
					sqlApp.Connect(cboServer.Text, txtLogin.Text, txtPassword.Text);
				else
					sqlApp.Connect(cboServer.Text, null, null);
				return true;
			}
			catch(Exception ex)
			{
				if (ShowErrors)
					MessageBox.Show(ex.Message, "Cannot connect to server");
				return false;
			}
		}

		/// <summary>
		/// Each ';'-separated part is split at its first '='; the key is trimmed and lowercased,
		/// and parts without '=' or with unknown keys are ignored. For example
		/// "Server=db1;Database=Lib" sets the server to "db1" and the database list to the single
		/// entry "Lib".
		/// </summary>
		internal void ParseConnection(string connection)
		{
			const string DefaultServer = "(local)";

			string database = "";

			// initialize dialog
			cboServer.Text = DefaultServer;
			txtLogin.Text = "";
			txtPassword.Text = "";
			cboDatabase.Items.Clear();
			cboDatabase.Text = "";
			// SQL authentication is the default. Integrated Security true, yes or SSPI switches
			// to Windows authentication.
			chkSQLAuth.Checked = true;

			if (connection == "")
				return;

			string [] parts = connection.Split(new char[] {';'});
  
			foreach (string part in parts)
			{
				int sep = 0;
				sep = part.IndexOf('=');
				if (sep != -1)
				{
					string key = part.Substring(0, sep).Trim().ToLower();
					// The value is not trimmed, so "Server= db1" keeps the leading space; only
					// Integrated Security is compared trimmed.
					string val = part.Substring(sep+1);

					switch(key)
					{
						case "server":
						case "data source":
							cboServer.Text = val;
							break;
						case "integrated security":
							if (Array.IndexOf(new string[] {"true", "yes", "sspi"}, val.Trim().ToLower()) != -1)
								chkWindowsAuth.Checked = true;
							break;
						case "initial catalog":
						case "database":
							database = val;
							cboDatabase.Items.Add(val);
							// With repeated database keys every value is appended, but index 0
							// stays selected, so the first one wins.
							cboDatabase.SelectedIndex = 0;
							break;
						case "uid":
						case "user id":
							txtLogin.Text = val;
							break;
						case "password":
						case "pwd":
							txtPassword.Text = val;
							break;
					}
				}
			}

			// Integrated Security after the database key empties the list through the radio handlers.
			if ((database != "") && (cboDatabase.Items.Count == 0))
				Database = database;

			// A named database is kept only if the server can be reached silently; otherwise the
			// list is emptied and no message is shown.
			if ((database != "") && (!Connect(false)) )
			{
				cboDatabase.Items.Clear();
				cboDatabase.Text = "";
			}
		}

		#endregion
		#region public properties
		public bool LocalOnly
		{
			set
			{ 
				localOnly = value;	// save for form load
			}
			get 
			{ 
				return localOnly; 
			}
		}

		public bool UseWindowsAuthentication
		{
			get 
			{
				return chkWindowsAuth.Checked;
			}
			set 
			{
				chkWindowsAuth.Checked = value;		
			}
		}

		public bool UseSQLServerAuthentication
		{
			get 
			{
				return chkSQLAuth.Checked;
			}
			set 
			{
				chkSQLAuth.Checked = value;		
			}
		}

		public string Server
		{
			get 
			{
				return cboServer.Text;
			}
			set 
			{
				cboServer.Text = value;
			}
		}

		public string UserID
		{
			get 
			{
				return txtLogin.Text;
			}
			set 
			{
				txtLogin.Text  = value;
			}
		}

		public string Password
		{
			get 
			{
				return txtPassword.Text;
			}
			set 
			{
				txtPassword.Text = value;
			}
		}

		/// <summary>
		/// The getter falls back to the selected item when the text is empty. The setter replaces
		/// the whole list with one entry and selects it.
		/// </summary>
		public string Database
		{
			get 
			{
				string database = cboDatabase.Text;
				if (database == "" && cboDatabase.SelectedIndex != -1)
					database = (string) cboDatabase.Items[cboDatabase.SelectedIndex];
				return database;
			}
			set 
			{
				cboDatabase.Items.Clear();
				cboDatabase.Items.Add(value);
				cboDatabase.SelectedIndex = 0;
			}
		}	

		public string Caption
		{
			get 
			{
				return this.Text;
			}
			set 
			{
				this.Text = value;
			}
		}

		public bool AllowSetDb
		{
			get 
			{ 
				return cboDatabase.Visible;
			}
			set 
			{ 
				cboDatabase.Visible = value;
				lblDatabase.Visible = value;
			}
		}

		/// <summary>
		/// True allows typing a name that is not in the list (DropDown); false restricts the choice
		/// to listed items (DropDownList).
		/// </summary>
		public bool AllowDbEdit
		{
			get 
			{
				return cboDatabase.DropDownStyle == ComboBoxStyle.DropDown;
			}
			set 
			{ 
				if (value)
					cboDatabase.DropDownStyle = ComboBoxStyle.DropDown;
				else
					cboDatabase.DropDownStyle = ComboBoxStyle.DropDownList;
			}
		}
		
		#endregion
		#region private and internal properties
		/// <summary>
		/// Example: server "(local)", Windows authentication and database "CodeLibrary" give
		/// "Persist Security Info=False;Data Source=(local);Integrated
		/// Security=SSPI;Initial Catalog=CodeLibrary;".
		/// </summary>
		internal string ConnectionString
		{
			get 
			{
				string sb = "";

				// add required information
				sb += "Persist Security Info=False;";
				sb += "Data Source=" + cboServer.Text + ";";

				if (chkSQLAuth.Checked)
				{
					sb += "User ID=" + txtLogin.Text + ";";
					sb += "Password=" + txtPassword.Text + ";";
				}
				else
					sb += "Integrated Security=SSPI;";
				
				// Uses the box text directly, so an empty database leaves out Initial Catalog
				// entirely.
				if (cboDatabase.Text != "")
					sb += "Initial Catalog=" + cboDatabase.Text + ";";

				return sb;
			}
		}
		
		/// <summary>
		/// The password may be empty. A database is required only while the database box is
		/// visible.
		/// </summary>
		private bool IsValid
		{
			get
			{
				if (cboServer.Text == "")
					return false;
	
				if (chkSQLAuth.Checked && (txtLogin.Text == ""))
					return false;
								
				if (AllowSetDb && (cboDatabase.Text == ""))
					return false;
					
				return true;
			}
		}

		#endregion
		#region event handlers
		private void EditConnection_Load(object sender, System.EventArgs e)
		{
			// sql server list
			string[] servers;
			// Local-only mode also locks the server box to the found names.
			if (localOnly == true)
			{
				servers = SqlLocator.GetLocalServers();
				cboServer.DropDownStyle = ComboBoxStyle.DropDownList;
			}
			else
				servers = SqlLocator.GetServers();

			foreach(string svr in servers)
				cboServer.Items.Add(svr);
			// A parsed server stays; the first one is chosen in a fixed list or an empty box.
			if (cboServer.Items.Count > 0 && (localOnly || cboServer.Text == ""))
				cboServer.SelectedIndex = 0;
		}

		/// <summary>
		/// Switching to SQL authentication clears the login and password. Switching away only
		/// disables them and keeps their text.
		/// </summary>
		private void chkSQLAuth_CheckedChanged(object sender, System.EventArgs e)
		{
			cboDatabase.Items.Clear();
			cboDatabase.Text = "";
			txtLogin.Enabled = chkSQLAuth.Checked;
			txtPassword.Enabled = chkSQLAuth.Checked;
			if (chkSQLAuth.Checked)
			{
				txtLogin.Text = "";
				txtPassword.Text = "";
			}
			cmdOK.Enabled = IsValid;
		}

		/// <summary>
		/// Same body as the SQL handler; a switch raises both handlers, once for the button that
		/// unchecks and once for the one that checks.
		/// </summary>
		private void chkWindowsAuth_CheckedChanged(object sender, System.EventArgs e)
		{
			cboDatabase.Items.Clear();
			cboDatabase.Text = "";
			txtLogin.Enabled = chkSQLAuth.Checked;
			txtPassword.Enabled = chkSQLAuth.Checked;
			if (chkSQLAuth.Checked)
			{
				txtLogin.Text = "";
				txtPassword.Text = "";
			}
			cmdOK.Enabled = IsValid;
		}

		private void cboDatabase_DropDown(object sender, System.EventArgs e)
		{
			// More than one item means the list was already loaded; zero or one item, such as a
			// single parsed database, triggers a fresh load from the server.
			if (cboDatabase.Items.Count > 1)
				return;

			cboDatabase.Items.Clear();
			
			try
			{
				Cursor = Cursors.WaitCursor;
				// Connection errors are reported by Connect itself. The catch below reports only
				// failures while reading or adding the database list.
				if (Connect(true))
				{
					// If Databases is not an object array, the cast throws InvalidCastException,
					// which the catch below shows.
					object [] dbs = (object []) sqlApp.Databases;				
					cboDatabase.Items.AddRange(dbs);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Cannot load database list");
			}
			finally
			{
				// Runs on every path, so the wait cursor never sticks after an error.
				Cursor = Cursors.Default;
			}
		}

		private void cboDatabase_TextChanged(object sender, System.EventArgs e)
		{
            cmdOK.Enabled = IsValid;
		}

		private void cboDatabase_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            cmdOK.Enabled = IsValid;
		}

		private void EditConnection_Activated(object sender, System.EventArgs e)
		{
			if (isFormActive)
				return;

			isFormActive = true;
			if (cboServer.Enabled)
				cboServer.Focus();
			else
				txtLogin.Focus();
		}

		/// <summary>
		/// On failure Connect shows the error and the dialog stays open. Cancel closes it through
		/// the button's own DialogResult.
		/// </summary>
		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			if (Connect(true))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}
	#endregion
	}
}
