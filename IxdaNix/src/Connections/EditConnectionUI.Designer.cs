namespace IxdaNix.Connections
{
	internal partial class EditConnectionUI
	{
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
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
			this.cboServer = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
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
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 68);
			this.label2.Name = "label2";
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
			this.label3.TabIndex = 8;
			this.label3.Text = "&Login name:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(44, 158);
			this.label4.Name = "label4";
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
			this.txtLogin.TextChanged += new System.EventHandler(this.txtLogin_TextChanged);
			// 
			// txtPassword
			// 
			this.txtPassword.Enabled = false;
			this.txtPassword.Location = new System.Drawing.Point(136, 156);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(192, 20);
			this.txtPassword.TabIndex = 11;
			this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(44, 186);
			this.lblDatabase.Name = "lblDatabase";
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
			this.cboDatabase.Leave += new System.EventHandler(this.cboDatabase_Leave);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(6, 216);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(324, 2);
			this.groupBox2.TabIndex = 14;
			this.groupBox2.TabStop = false;
			// 
			// cboServer
			// 
			this.cboServer.Location = new System.Drawing.Point(150, 15);
			this.cboServer.Name = "Server";
			this.cboServer.Size = new System.Drawing.Size(180, 21);
			this.cboServer.TabIndex = 17;
			this.cboServer.DropDown += new System.EventHandler(this.cboServer_DropDown);
			this.cboServer.SelectedIndexChanged += new System.EventHandler(this.cboServer_SelectedIndexChanged);
			// 
			// EditConnectionUI
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cboServer,
				this.lblDatabase,
				this.label4,
				this.label3,
				this.label2,
				this.label1,
				this.txtPassword,
				this.txtLogin,
				this.groupBox2,
				this.cboDatabase,
				this.chkSQLAuth,
				this.chkWindowsAuth,
				this.groupBox1,
				this.pictureBox1});
			this.Name = "EditConnectionUI";
			this.Size = new System.Drawing.Size(338, 222);
			this.Load += new System.EventHandler(this.EditConnection_Load);
			this.Enter += new System.EventHandler(this.EditConnection_Activated);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
