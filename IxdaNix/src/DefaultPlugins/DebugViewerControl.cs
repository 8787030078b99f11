using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IxdaNix.IDE;

namespace IxdaNix.DefaultPlugins
{
	/// <summary>
	/// The control in the "Data Viewer" tool window. In break mode it shows the DataSet, DataTable and
	/// DataView locals of the debugged program as a tree of their tables, rows and columns, read from the
	/// XML that IxdaNixUtil.DebugViewerUtility.ConvertToXml returns for each of them in the debugger.
	/// </summary>
	public class DebugViewerControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView tvwData;

		public DebugViewerControl()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tvwData = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// tvwData
			// 
			this.tvwData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvwData.HideSelection = false;
			this.tvwData.Name = "tvwData";
			this.tvwData.TabIndex = 0;
			// 
			// DebugViewerControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tvwData});
			this.Name = "DebugViewerControl";
			this.Size = new System.Drawing.Size(300, 400);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Empties the tree.
		/// </summary>
		public void Clear()
		{
			this.tvwData.Nodes.Clear();
		}

		/// <summary>
		/// Rebuilds the tree from the data locals of the debugger's current stack frame; outside break
		/// mode the tree stays empty.
		/// </summary>
		/// <param name="debugger">the debugger in break mode</param>
		public void RefreshTree(IxdaNix.IDE.Debugger debugger)
		{
			this.tvwData.BeginUpdate();
			try
			{
				this.Clear();
				Expressions locals = debugger.Locals;
				if(locals == null)
					return;

				foreach(Expression local in locals)
				{
					if(local.Type != "System.Data.DataSet" && local.Type != "System.Data.DataTable" && local.Type != "System.Data.DataView")
						continue;

					TreeNode node = this.tvwData.Nodes.Add(local.Name + " (" + local.Type + ")");
					Expression xml = debugger.GetExpression("IxdaNixUtil.DebugViewerUtility.ConvertToXml(" + local.Name + ")", false, -1);
					if(xml == null || !xml.IsValidValue)
					{
						node.Nodes.Add(xml == null ? "The data could not be read" : xml.Value);
						continue;
					}

					//read the tables back from the XML the utility class returned
					DataSet data = new DataSet();
					data.ReadXml(new StringReader(Unquote(xml.Value)));
					foreach(DataTable table in data.Tables)
					{
						TreeNode tableNode = node.Nodes.Add(table.TableName + " (" + table.Rows.Count + " rows)");
						for(int i = 0; i < table.Rows.Count; i++)
						{
							TreeNode rowNode = tableNode.Nodes.Add("Row " + i);
							foreach(DataColumn column in table.Columns)
								rowNode.Nodes.Add(column.ColumnName + " = " + Convert.ToString(table.Rows[i][column]));
						}
					}
					node.ExpandAll();
				}
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
				this.tvwData.Nodes.Add(e.Message);
			}
			finally
			{
				this.tvwData.EndUpdate();
			}
		}

		/// <summary>
		/// The text of a string value as the debugger shows it: in quotes, with C#'s escapes.
		/// </summary>
		private static string Unquote(string value)
		{
			if(value.Length < 2 || !value.StartsWith("\"") || !value.EndsWith("\""))
				return value;

			StringBuilder text = new StringBuilder();
			for(int i = 1; i < value.Length - 1; i++)
			{
				char c = value[i];
				if(c == '\\' && i + 1 < value.Length - 1)
				{
					c = value[++i];
					switch(c)
					{
						case '0': c = '\0'; break;
						case 'a': c = '\a'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'v': c = '\v'; break;
					}
				}
				text.Append(c);
			}
			return text.ToString();
		}
	}
}
