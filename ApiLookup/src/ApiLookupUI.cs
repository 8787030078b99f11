/*
 * Shows API-to-CLR mappings read from an XML resource embedded in the assembly. Initialize loads
 * the resource and builds a sorted tree of categories and their members, tagging each tree node
 * with its XmlNode. Selecting a member fills the description label and mapping list from that tag.
 * Double-clicking a member or a mapping opens a web search. ParseXmlFile and its helpers convert
 * an exported HTML-like mapping file into the same Category/Members/Member shape, writing through
 * the shared writer and buffer fields.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace ApiLookup
{	
	public class ApiLookupUI : System.Windows.Forms.UserControl
	{
		#region Constances

		private const string SEARCH_URL_MSDN = "http://search.microsoft.com/default.asp?siteid=us/dev&nq=NEW&boolean=PHRASE&ig=01&i=99&qu={0}";
		private const string SEARCH_URL_GOOGLE = "http://www.google.com/microsoft?hl=en&newwindow=1&num=100&ie=UTF-8&q={0}";

		#endregion
		
		#region Private Fields

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lstMappings;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TreeView tvwMap;
        private System.Windows.Forms.Label label4;
		private System.Windows.Forms.RadioButton rdoMSDN;
		private System.Windows.Forms.RadioButton rdoGoogle;
		/// <summary>
		/// buffer, writer and firstCategory are shared state for ParseXmlFile, StartCategory and
		/// AddToCategory; firstCategory tells StartCategory whether a Category is still open.
		/// </summary>
		private StringBuilder buffer = null;
		private XmlTextWriter writer = null;
		private Container components = null;
		private bool firstCategory = true;

		#endregion
		
		#region Boilerplate Code

		public ApiLookupUI()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code 
		private void InitializeComponent()
		{
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lstMappings = new System.Windows.Forms.ListBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tvwMap = new System.Windows.Forms.TreeView();
			this.label4 = new System.Windows.Forms.Label();
			this.rdoMSDN = new System.Windows.Forms.RadioButton();
			this.rdoGoogle = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.label3.Location = new System.Drawing.Point(2, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(246, 23);
			this.label3.TabIndex = 11;
			this.label3.Text = "API Method (DblClick to Search):";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.label2.Location = new System.Drawing.Point(2, 440);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(246, 23);
			this.label2.TabIndex = 10;
			this.label2.Text = "CLR Functions (DblClick to Search):";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// lstMappings
			// 
			this.lstMappings.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstMappings.Location = new System.Drawing.Point(0, 466);
			this.lstMappings.Name = "lstMappings";
			this.lstMappings.Size = new System.Drawing.Size(248, 69);
			this.lstMappings.TabIndex = 9;
			this.lstMappings.DoubleClick += new System.EventHandler(this.lstMappings_DoubleClick);
			// 
			// lblDescription
			// 
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblDescription.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblDescription.Location = new System.Drawing.Point(0, 380);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(248, 58);
			this.lblDescription.TabIndex = 7;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.label1.Location = new System.Drawing.Point(2, 354);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(246, 23);
			this.label1.TabIndex = 8;
			this.label1.Text = "Description:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// tvwMap
			// 
			this.tvwMap.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvwMap.ImageIndex = -1;
			this.tvwMap.Location = new System.Drawing.Point(0, 104);
			this.tvwMap.Name = "tvwMap";
			this.tvwMap.SelectedImageIndex = -1;
			this.tvwMap.Size = new System.Drawing.Size(248, 246);
			this.tvwMap.Sorted = true;
			this.tvwMap.TabIndex = 6;
			this.tvwMap.DoubleClick += new System.EventHandler(this.tvwMap_DoubleClick);
			this.tvwMap.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwMap_AfterSelect);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.label4.Location = new System.Drawing.Point(2, 2);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(246, 23);
			this.label4.TabIndex = 12;
			this.label4.Text = "Search Method";
			this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// rdoMSDN
			// 
			this.rdoMSDN.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rdoMSDN.Checked = true;
			this.rdoMSDN.Location = new System.Drawing.Point(8, 28);
			this.rdoMSDN.Name = "rdoMSDN";
			this.rdoMSDN.Size = new System.Drawing.Size(240, 24);
			this.rdoMSDN.TabIndex = 13;
			this.rdoMSDN.TabStop = true;
			this.rdoMSDN.Text = "Search MSDN";
			// 
			// rdoGoogle
			// 
			this.rdoGoogle.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rdoGoogle.Location = new System.Drawing.Point(8, 54);
			this.rdoGoogle.Name = "rdoGoogle";
			this.rdoGoogle.Size = new System.Drawing.Size(240, 24);
			this.rdoGoogle.TabIndex = 14;
			this.rdoGoogle.Text = "Search Google";
			// 
			// ApiLookupUI
			// 
			this.Controls.Add(this.rdoGoogle);
			this.Controls.Add(this.rdoMSDN);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lstMappings);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tvwMap);
			this.Name = "ApiLookupUI";
			this.Size = new System.Drawing.Size(250, 542);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
		
		/// <summary>
		/// Each call adds every category again, so calling it twice would duplicate the tree. The
		/// "//Category" path matches Category elements at any depth.
		/// </summary>
		public void Initialize()
		{
			XmlDocument doc = GetMappingInfo();
			XmlNodeList categories = doc.SelectNodes("//Category");
			
			foreach (XmlNode category in categories)
				AddCategory(category);
		}
	
		private XmlDocument GetMappingInfo()
		{
			// load xml resource
			Type myType = this.GetType();
			// The resource name is the namespace plus ".Api2ClrMap.xml", for example
			// "ApiLookup.Api2ClrMap.xml". If no such resource exists, the stream is null and the
			// StreamReader constructor throws.
			using (StreamReader reader = new StreamReader(
				myType.Assembly.GetManifestResourceStream(myType.Namespace + ".Api2ClrMap.xml")))
			{
				string xml = reader.ReadToEnd();
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				return doc;
			}
		}
		
		private void AddCategory(XmlNode category)
		{
			// Every Category needs a Name child; without one, InnerText is read from null.
			XmlNode name = category.SelectSingleNode("Name");
			TreeNode newNode = tvwMap.Nodes.Add(name.InnerText);
			// The Tag keeps the source XmlNode, so the selection handlers can read Description and
			// Mappings directly.
			newNode.Tag = category;

			XmlNodeList members = category.SelectNodes("Members/Member");
			foreach (XmlNode member in members)
				AddMember(newNode, member);
		}
	
		private void AddMember(TreeNode parent, XmlNode member)
		{
			TreeNode newNode = parent.Nodes.Add(member.SelectSingleNode("Name").InnerText);
			newNode.Tag = member;
		}

		/// <summary>
		/// Converts the exported html mapping data into XML for easier processing
		/// </summary>
		private void ParseXmlFile()
		{
			// The file is looked for two folders above the startup folder. If it is missing, the
			// method returns before writing anything.
			string fileName = Path.Combine(Application.StartupPath, @"..\..\MappingData.xml");
			Debug.WriteLine("Loading mapping file " + fileName);
			if (!File.Exists(fileName))
				return;

			buffer = new StringBuilder();

			using (StringWriter stringWriter = new StringWriter(buffer))
			{
				writer = new XmlTextWriter(stringWriter);
				writer.Indentation = 4;
				writer.Formatting = Formatting.Indented;
				writer.IndentChar = ' ';

				XmlDocument doc = new XmlDocument();
				// With no resolver, Load does not fetch external DTDs or entities named in the
				// file.
				doc.XmlResolver = null;
				doc.Load(fileName);

				writer.WriteStartElement("ApiMappingInfo");
			
				XmlNodeList elems = doc.DocumentElement.ChildNodes;
				// Only direct children of the root are visited, in document order. Each h3 opens a
				// category, and each following table adds its rows to that open category.
				foreach (XmlNode node in elems)
				{
					if (node.Name.ToLower() == "h3")
						StartCategory(node);						
					else if (node.Name.ToLower() == "table")
						AddToCategory(node);						
					else
						Debug.WriteLine("Ignoring element : " + node.Name);
				}

				// The first call closes the last open Category and the second closes
				// ApiMappingInfo. The result only goes to debug output.
				writer.WriteEndElement();
				writer.WriteEndElement();
				Debug.WriteLine(buffer.ToString());
			}
		}

		private void AddToCategory(XmlNode node)
		{
			writer.WriteStartElement("Members");
			XmlNodeList rows = node.SelectNodes("TR");
			foreach (XmlNode row in rows)
			{
				writer.WriteStartElement("Member");
				XmlNodeList cols = row.SelectNodes("TD");
				// Each TR must have at least three TD cells: name, description and mappings.
				XmlNode nodeName = cols[0], nodeDesc = cols[1], nodeMapping = cols[2];
				
				writer.WriteStartElement("Name");
				writer.WriteString(nodeName.InnerText);
				writer.WriteEndElement();
				writer.WriteStartElement("Description");
				writer.WriteString(nodeDesc.InnerText.Trim());
				writer.WriteEndElement();
				
				writer.WriteStartElement("Mappings");
				// InnerXml keeps the BR markup so it can act as a separator. For example, "A<BR
				// />B" yields the mappings "A" and "B".
				ArrayList mappings = SplitString(nodeMapping.InnerXml.Trim(),"<BR />");
				foreach (string mapping in mappings)
				{
					writer.WriteStartElement("Mapping");
					writer.WriteString(mapping);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Splits on an exact, case-sensitive pattern and trims each piece. For "A&lt;BR
		/// /&gt;&lt;BR /&gt;B" with "&lt;BR /&gt;", the result is ["A", "", "B"]: empty pieces
		/// between separators are kept, but an empty trailing remainder is dropped.
		/// </summary>
		private ArrayList SplitString(string text, string pattern)
		{
			ArrayList items = new ArrayList();
			int pos;
			string word;
			while ((pos = text.IndexOf(pattern)) != -1)
			{
				word = text.Substring(0,pos);
				text = text.Substring(pos + pattern.Length).Trim();
				items.Add(word.Trim());
			}
			if (text.Trim() != "")
				items.Add(text.Trim());
			
			return items;
		}
		
		/// <summary>
		/// Closes the previous Category, which holds its Name and Members, before opening the next
		/// one. The new Category is left open so that later tables nest inside it.
		/// </summary>
		private void StartCategory(XmlNode node)
		{
			if (!firstCategory)
				writer.WriteEndElement();
			else
				firstCategory = false;
			writer.WriteStartElement("Category");
			writer.WriteStartElement("Name");
			writer.WriteString(node.InnerText);
			writer.WriteEndElement();
		}
	
		private void tvwMap_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node == null)
				return;

			XmlNode node = (XmlNode)e.Node.Tag;
			
			if (node == null)
				return;

			// The tag's element name picks the view: a category clears the details, and a member
			// shows its description and mappings.
			string nodeName = node.Name.ToLower();
			if (nodeName == "category")
			{
				lblDescription.Text = "";
				lstMappings.Items.Clear();
			}
			else if (nodeName == "member")
			{
				XmlNode nodeDesc = node.SelectSingleNode("Description");
				// A missing or whitespace-only description shows a placeholder instead.
				if (nodeDesc != null && nodeDesc.InnerText.Trim() != "")
					lblDescription.Text = nodeDesc.InnerText;
				else
					lblDescription.Text = "No description is available";
				ShowMappings(node);
			}
		}
		
		private void ShowMappings(XmlNode member)
		{
			lstMappings.Items.Clear();
			if (member == null)
				return;
			
			XmlNodeList mappings = member.SelectNodes("Mappings/Mapping");
			foreach (XmlNode mapping in mappings)
				lstMappings.Items.Add(mapping.InnerText);
		}

		private void Search(string text)
		{
			// Only spaces are escaped before the text goes into the {0} query slot; other
			// characters are passed unchanged.
			text = text.Replace(" ", "%20");
			
			string url;
			// MSDN is checked by default, so Google is used only when it is explicitly chosen.
			if (rdoMSDN.Checked)
				url = string.Format(SEARCH_URL_MSDN, text);
			else
				url = string.Format(SEARCH_URL_GOOGLE, text);
			
			// The URL is handed to the shell, which opens it in the default browser.
			// Mono's shell execute does not pass URLs on to a handler, so there xdg-open is run by name.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				System.Diagnostics.Process.Start("xdg-open", url);
			else
				System.Diagnostics.Process.Start(url);
		}
		
		private void tvwMap_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode node = tvwMap.SelectedNode;
			if (node == null)
				return;
			
			XmlNode xnode = (XmlNode)node.Tag;
			if (xnode == null)
				return;

			string nodeName = xnode.Name.ToLower();
			// Categories are not searched; a member's display text becomes the search term.
			if (nodeName == "category")
				return;
			
			Search(node.Text);
		}
		
		private void lstMappings_DoubleClick(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and the double-click is then ignored.
			if (lstMappings.SelectedIndex == -1)
				return;
			
			string text = lstMappings.Items[lstMappings.SelectedIndex].ToString();
			Search(text);
		}
	}
}
