using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxdaNix.DefaultPlugins
{
	/// <summary>
	/// Lists the projects of the current solution. SelectProject returns one project and
	/// SelectProjects returns an array of them. Both read the selection as it stands when the
	/// dialog closes with Select, and return null when it is cancelled.
	/// </summary>
	public class ProjectSelectDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.ListView lvwProjects;
		private System.Windows.Forms.ColumnHeader chProjectName;
		private System.Windows.Forms.ColumnHeader chIsStartup;
		private System.Windows.Forms.ColumnHeader chProjectPath;

		//the designer-initialized Container value
		private System.ComponentModel.Container components = null;

		//the storage variable for the selected project
		private IxdaNix.DOM.Project selectedProject = null;

		public ProjectSelectDialog() 
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lvwProjects = new System.Windows.Forms.ListView();
			this.chProjectName = new System.Windows.Forms.ColumnHeader();
			this.chIsStartup = new System.Windows.Forms.ColumnHeader();
			this.chProjectPath = new System.Windows.Forms.ColumnHeader();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvwProjects
			// 
			this.lvwProjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.chProjectName,
																						  this.chIsStartup,
																						  this.chProjectPath});
			this.lvwProjects.FullRowSelect = true;
			this.lvwProjects.HideSelection = false;
			this.lvwProjects.Location = new System.Drawing.Point(4, 4);
			this.lvwProjects.MultiSelect = false;
			this.lvwProjects.Name = "lvwProjects";
			this.lvwProjects.Size = new System.Drawing.Size(372, 432);
			this.lvwProjects.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvwProjects.TabIndex = 0;
			this.lvwProjects.View = System.Windows.Forms.View.Details;
			this.lvwProjects.SelectedIndexChanged += new System.EventHandler(this.lvwProjects_SelectedIndexChanged);
			// 
			// chProjectName
			// 
			this.chProjectName.Text = "Project";
			this.chProjectName.Width = 120;
			// 
			// chIsStartup
			// 
			this.chIsStartup.Text = "Startup";
			// 
			// chProjectPath
			// 
			this.chProjectPath.Text = "Path";
			this.chProjectPath.Width = 260;
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(388, 8);
			this.OK.Name = "OK";
			this.OK.TabIndex = 1;
			this.OK.Text = "&Select";
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(388, 40);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "&Cancel";
			// 
			// ProjectSelectDialog
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.Text = "Select the Project";
			this.ClientSize = new System.Drawing.Size(472, 440);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.Cancel,
																		  this.OK,
																		  this.lvwProjects});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ProjectSelectDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.ProjectSelectDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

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

		//get all of the selected projects in the list
		public IxdaNix.DOM.Project[] SelectedProjects
		{
			get
			{
				try 
				{
					// The array length matches the selection, so no selection gives an empty
					// array. Any exception is published and null is returned instead.
					IxdaNix.DOM.Project[] ret = new IxdaNix.DOM.Project[this.lvwProjects.SelectedItems.Count];
					for(int i = 0; i < this.lvwProjects.SelectedItems.Count; i++)
						ret[i] = (IxdaNix.DOM.Project)this.lvwProjects.SelectedItems[i].Tag;

					return ret;
				}catch (Exception ex)
				{
					Globals.PublishError(ex);
					return null;
				}
			}
		}

		/// <summary>
		/// The result starts as the startup or active project pre-selected in AddProjectToList and
		/// then follows later clicks. It is null if nothing matched and nothing was picked.
		/// </summary>
		public static IxdaNix.DOM.Project SelectProject(string Caption)
		{
			//create the dialog
			ProjectSelectDialog psd = new ProjectSelectDialog();
			psd.Text = Caption;

			//show the dialog box
			if(psd.ShowDialog() != DialogResult.OK)
				return null;
    
			//return the created variable
			return psd.selectedProject;
		}

		//this version of the SelectProject method selects multiple projects
		public static IxdaNix.DOM.Project[] SelectProjects(string Caption)
		{
			//create the dialog
			ProjectSelectDialog psd = new ProjectSelectDialog();
			psd.Text = Caption;

			//initialize for multiple selection
			psd.lvwProjects.MultiSelect = true;

			//show the dialog box
			if(psd.ShowDialog() != DialogResult.OK)
				return null;
    
			//return the created variable
			return psd.SelectedProjects;
		}

		//sets the font style for the list item
		private Font SetFontStyle(Font original, FontStyle style)
		{
			//create the new font
			return new Font(original.FontFamily, 
				original.Size,
				style,
				original.Unit,
				original.GdiCharSet,
				original.GdiVerticalFont);
		}

		//adds a project (Project) to the list
		private void AddProjectToList(IxdaNix.DOM.Project project)
		{
			//add it to the list
			ListViewItem item = this.lvwProjects.Items.Add(project.Name);

			//store the project pointer with the item
			item.Tag = project;

			//determine if this is the startup project
			bool isstart =  (project.Name == IxdaNix.DOM.Solution.GetInstance().StartupProject) || (project.Name == Globals.ActiveProject.Name);

			// A project counts as the start project when its name matches either the solution's
			// startup project or the active project. When several match, selectedProject ends up
			// as the last one added.
			if(isstart)
			{
				//another column
				item.SubItems.Add("Yes");

				//make the item BOLD, and pre-select it
				item.Font = SetFontStyle(item.Font, item.Font.Style | FontStyle.Bold);
				item.Selected = true;

				//set the default return value
				this.selectedProject = project;
			}
			else
				item.SubItems.Add("No");

			//set the file name
			item.SubItems.Add(project.FullName);
		}

		//fill the list with the projects of the solution
		private void RefreshTree()
		{
			//get the root
			IxdaNix.DOM.Solution root = IxdaNix.DOM.Solution.GetInstance();

			//loop thru the projects and add a project item for each
			foreach(IxdaNix.DOM.Project project in root.Projects)
				AddProjectToList(project);

			//if there is one project, skip dialog and exit
			if (this.lvwProjects.Items.Count == 1)
			{
				// With exactly one project the dialog closes from its own Load handler, so the
				// user never gets to choose; it closes as selected, not cancelled.
				Refresh();
				this.DialogResult = DialogResult.OK;
				return;
			}
		}

		private void ProjectSelectDialog_Load(object sender, System.EventArgs e)
		{
			//refresh the tree
			RefreshTree();
		}

		private void lvwProjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedIndexChanged also fires when the selection empties. SelectedItems[0] then
			// throws, and the empty catch keeps the previously selected project.
			try 
			{
				//get the selected project tag
				this.selectedProject = (IxdaNix.DOM.Project)this.lvwProjects.SelectedItems[0].Tag;	
			} 
			catch { }
		}
	}
}
