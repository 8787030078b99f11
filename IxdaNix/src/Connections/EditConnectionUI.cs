/*
 * A user control for editing a SQL Server connection: server, Windows or SQL authentication,
 * login, password and database. ParseConnection, reached through the ConnectionString setter,
 * loads the controls from a connection string, and the ConnectionString getter builds a string
 * back from the same controls, so reading after writing gives the rebuilt form rather than the
 * input text. The database list is filled on demand through the DMOHelper created in the Load
 * handler, and changing the login, password or authentication mode empties that list. Each input
 * handler recomputes IsValid and assigns it to isValidConnection, whose setter raises ValidChanged
 * only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using System.Resources;

namespace IxdaNix.Connections
{
	internal partial class EditConnectionUI : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Receives the new validity value each time it changes.
        /// </summary>
        public delegate void ValidChangedHandler(object sender, bool isConnectionValid);

        /// <summary>
        /// Created in the Load handler; until then Connect fails with a null reference, which its
        /// catch turns into a false result.
        /// </summary>
        private DMOHelper sqlApp;
		private System.Windows.Forms.GroupBox groupBox2;
		internal System.Windows.Forms.ComboBox cboDatabase;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtLogin;
		private System.Windows.Forms.Label lblDatabase;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton chkSQLAuth;
		private System.Windows.Forms.RadioButton chkWindowsAuth;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		internal System.Windows.Forms.ComboBox cboServer;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set on the first activation so that focus is moved only once.
        /// </summary>
        private bool isFormActive = false;

        /// <summary>
        /// Last validity value reported; compared in the isValidConnection setter so that repeated
        /// equal results raise no event.
        /// </summary>
        private bool isConnectionValid = false;
		private ValidChangedHandler validChanged;

		public EditConnectionUI()
		{
			InitializeComponent();
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		public event ValidChangedHandler ValidChanged
		{
			// Synchronized accessors lock on the instance while adding or removing a handler, so
			// concurrent subscriptions do not lose each other.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				validChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				validChanged -= value;
			}
		}

        private bool isValidConnection
        {
            get 
            {
                return isConnectionValid; 
            }
            set 
            {
                // The field is assigned before the handlers run, so the new state stands even if a
                // subscriber throws; that exception is swallowed here.
                try
                {
                    if (value != isConnectionValid)
                    {
                        isConnectionValid = value;
                        if (validChanged != null)
                        {
                            validChanged(this, value);
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns the cached value and does not re-run IsValid, so it changes only when one of the
        /// handlers below recomputes it.
        /// </summary>
        public bool IsConnectionValid
        {
            get { return isValidConnection; }
        }

        /// <summary>
        /// Opens a connection on sqlApp with the current controls and reports success as a bool.
        /// Windows authentication passes a null login, which DMOHelper.Connect treats as a secure
        /// login. With ShowErrors false a failure is silent, as in ParseConnection; with true the
        /// exception message is shown in a box.
        /// </summary>
        private bool Connect(bool ShowErrors)
        {
            try
            {
                if (chkSQLAuth.Checked)
                {
                    sqlApp.Connect(cboServer.Text,this.txtLogin.Text,this.txtPassword.Text);
                }
                else
                {
                    sqlApp.Connect(cboServer.Text, null, null);
                }
                return true;
            }
            catch (Exception e)
            {
                if (ShowErrors)
                {
                    MessageBox.Show(e.Message,"Cannot connect");
                }
                return false;
            }
        }

		/// <summary>
		/// Resets every field to its default first: server "(local)", SQL authentication, empty
		/// login and database. An empty string therefore leaves the control in that default state.
		/// Keys are matched case-insensitively and without the spaces around them, values are
		/// taken as written, and the last occurrence of a key wins.
		/// </summary>
		internal void ParseConnection(string connection)
		{
			string db = "";
            // Each assignment below can fire the control handlers, for example clearing the login
            // text empties the database list, so the list is cleared again afterwards.
            cboServer.Items.Clear();
            cboServer.Text = "(local)";
            this.txtLogin.Text = "";
            this.txtPassword.Text = "";
            cboDatabase.Items.Clear();
            cboDatabase.Text = "";
			this.chkSQLAuth.Checked = true;
			// A null string does not take this return and fails at the Split call.
			if(connection == "")return;

			string[] arrTemp = connection.Split(new char[]{';'});
			foreach(string arg in arrTemp)
			{
				// Split name:value pair
				int pos = arg.IndexOf('=');
				if(pos != -1)
				{
					// Only the name is trimmed and lowercased. The value keeps everything after the
					// first '=', so "Password=a=b" gives "a=b".
					string name = arg.Substring(0,pos).Trim().ToLower(), val = arg.Substring(pos+1);

					// Determine connection argument
					switch(name)
					{
						case "server":
						case "data source":
							cboServer.Text = val;
							break;
						case "integrated security":
							// True, yes and SSPI select Windows authentication; false and no keep
							// the SQL login.
							if(Array.IndexOf(new string[]{"true", "yes", "sspi"}, val.Trim().ToLower()) != -1)this.chkWindowsAuth.Checked = true;
							break;
						case "initial catalog":
						case "database":
							// Kept apart from the combo box because later keys can empty the list
							// through their handlers.
							db = val;
							cboDatabase.Items.Add(val);
							cboDatabase.SelectedIndex = 0;
							break;
						case "uid":
						case "user id":
                            this.txtLogin.Text = val;
							break;
						case "password":
						case "pwd":
                            this.txtPassword.Text = val;
							break;
					}
				}
			}

			// Integrated Security, a login or a password after the database key empties the list
			// through their handlers.
			if(db != "" && cboDatabase.Items.Count == 0)
			{
				cboDatabase.Items.Add(db);
				cboDatabase.SelectedIndex = 0;
			}

			// Get the databases on this server
			if(db != "" && Connect(false) == false)
			{
				cboDatabase.Items.Clear();
				cboDatabase.Text = "";
			}
		}

        public bool UseWindowsAuthentication
        {
            get { return this.chkWindowsAuth.Checked; }
            set { this.chkWindowsAuth.Checked = value; }
        }

        public bool UseSQLServerAuthentication
        {
            get { return this.chkSQLAuth.Checked; }
            set { this.chkSQLAuth.Checked = value; }
        }

        public string Server
        {
            get { return this.cboServer.Text; }
            set { this.cboServer.Text = value; }
        }

        public string UserID
        {
            get { return this.txtLogin.Text; }
        }

        public string Password
        {
            get { return this.txtPassword.Text; }
        }

        public string Database
        {
            get { return this.cboDatabase.Text; }
            set { this.cboDatabase.Text = value; }
        }

        public string Caption
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public bool AllowSetDb
        {
            get { return this.cboDatabase.Visible; }
            // Label and combo box are shown or hidden together.
            set { this.cboDatabase.Visible = value; this.lblDatabase.Visible = value; }
        }

        public bool AllowDbEdit
        {
            // DropDown lets the user type any name; DropDownList only allows picking from the
            // loaded list.
            get { return cboDatabase.DropDownStyle==ComboBoxStyle.DropDown; }
            set
            {
                if (value) { cboDatabase.DropDownStyle = ComboBoxStyle.DropDown; }
                else { cboDatabase.DropDownStyle = ComboBoxStyle.DropDownList; }
            }
        }

        public string ConnectionString
        {
            get
            {
                // For example server srv, SQL login app, password pw and database Sales give
                // "Persist Security Info=False;Data Source=srv;User ID=app;Password=pw;Initial
                // Catalog=Sales;", while Windows authentication replaces both credential parts
                // with "Integrated Security=SSPI;". Values are appended unescaped, so a ';' inside
                // one ends that value when ParseConnection reads it back.
                string connectionString = "";

                connectionString += "Persist Security Info=False;";
                connectionString += "Data Source=" + cboServer.Text + ";";

                if (this.chkSQLAuth.Checked)
                {
                    connectionString += "User ID=" + this.txtLogin.Text + ";";
                    connectionString += "Password=" + this.txtPassword.Text + ";";
                }
                else
                {
                    connectionString += "Integrated Security=SSPI;";
                }
                if (cboDatabase.Text!="")
                {
                    connectionString += "Initial Catalog=" + cboDatabase.Text + ";";
                }
                return connectionString;
            }
            set
            {
                ParseConnection(value);
            }
        }

        private bool IsValid
        {
            get 
            {
                // Requires a server, a login when SQL authentication is chosen, and a database
                // only while AllowSetDb is true. An empty password is accepted.
                if (this.cboServer.Text == "")
                {
                    return false;
                }
                if (chkSQLAuth.Checked && this.txtLogin.Text == "")
                {
                    return false;
                }
                // AllowSetDb reads cboDatabase.Visible, which in Windows Forms is false while the
                // control or any parent is hidden, so the database check applies only while the
                // combo box is shown.
                if (AllowSetDb && cboDatabase.Text == "")
                {
                    return false;
                }
                return true;
            }
        }

        #region Event Handlers

        private void EditConnection_Load(object sender, System.EventArgs e)
		{
			this.sqlApp = new DMOHelper();
		}

        /// <summary>
        /// Switching modes empties the database list, because it was loaded with the other
        /// credentials, and enables the credential boxes only for SQL authentication; entering SQL
        /// mode also blanks any login and password.
        /// </summary>
        private void chkSQLAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            this.cboDatabase.Items.Clear();
            this.cboDatabase.Text = "";
            this.txtLogin.Enabled = this.chkSQLAuth.Checked;
            this.txtPassword.Enabled = this.chkSQLAuth.Checked;

            if (this.chkSQLAuth.Checked)
            {
                this.txtLogin.Text = "";
                this.txtPassword.Text = "";
            }
            this.isValidConnection = this.IsValid;
        }

		private void chkWindowsAuth_CheckedChanged(object sender, System.EventArgs e)
		{
			// Radio buttons in one group change together, so this mirrors the SQL handler and
			// reads chkSQLAuth for the resulting state.
			this.cboDatabase.Items.Clear();
			this.cboDatabase.Text = "";
			this.txtLogin.Enabled = this.chkSQLAuth.Checked;
			this.txtPassword.Enabled = this.chkSQLAuth.Checked;

			if(this.chkSQLAuth.Checked)
			{
                this.txtLogin.Text = "";
                this.txtPassword.Text = "";
			}
            this.isValidConnection = this.IsValid;
		}

		private void cboDatabase_DropDown(object sender, System.EventArgs e)
		{
			// A list with more than one item counts as loaded; an empty list or the single entry
			// left by ParseConnection is replaced by a fresh query.
			if(cboDatabase.Items.Count > 1)return;
			cboDatabase.Items.Clear();
			try
			{
				this.Cursor = Cursors.WaitCursor;

				// Connect shows its own error box on failure, and the list then stays empty.
				if(this.Connect(true))
				{
					object[] arrDatabases = (object[])this.sqlApp.Databases;
					
					cboDatabase.Items.AddRange(arrDatabases);
				}
			}
			catch(Exception Error)
			{
				MessageBox.Show(Error.Message,"Cannot load database list");
			}
			finally
			{
				// Restores the cursor whether the load succeeded, failed or threw.
				this.Cursor = Cursors.Default;
			}
		}

		private void cboServer_DropDown(object sender, System.EventArgs e)
		{
			try
			{
				// The wait cursor is set before the early return, and the finally block restores
				// it on every path, including that return.
				this.Cursor = Cursors.WaitCursor;
				// Servers are loaded once; when enumeration fails, RegisteredServers returns just
				// "(local)".
				if(cboServer.Items.Count > 0)return;
				object[] arrServers = (object[])this.sqlApp.RegisteredServers;
				cboServer.Items.AddRange(arrServers);
			}
			catch(Exception Error)
			{
				Globals.PublishError(Error);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void cboDatabase_TextChanged(object sender, System.EventArgs e)
		{
			this.isValidConnection = this.IsValid;
		}
		private void cboDatabase_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.isValidConnection = this.IsValid;
		}
		private void EditConnection_Activated(object sender, System.EventArgs e)
		{
			// Later activations keep whatever focus the user left.
			if(this.isFormActive == true)return;
			else this.isFormActive = true;

			if(cboServer.Enabled == true)cboServer.Focus();
			else this.txtLogin.Focus();
		}

		/// <summary>
		/// The loaded database names belong to the previous credentials, so the list is emptied;
		/// the typed database text is not touched.
		/// </summary>
		private void txtLogin_TextChanged(object sender, System.EventArgs e)
		{
			//Invalidate database name
			this.cboDatabase.Items.Clear();

			this.isValidConnection = this.IsValid;
		}

		private void cboDatabase_Leave(object sender, System.EventArgs e)
		{
			this.isValidConnection = this.IsValid;
		}

		private void cboServer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Same reason as the login handler: a changed password may see a different set of
		/// databases.
		/// </summary>
		private void txtPassword_TextChanged(object sender, System.EventArgs e)
		{
			//Invalidate database name
			this.cboDatabase.Items.Clear();

			this.isValidConnection = this.IsValid;
		}
        #endregion

    }
}
