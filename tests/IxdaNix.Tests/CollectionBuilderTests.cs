using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CollectionBuilder;
using EnvDTE.Host;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// Collection Builder (002, J25): a typed collection for a class of the active project, written
	/// into the project, added to it and opened.
	/// </summary>
	[Collection("IDE")]
	public class CollectionBuilderTests
	{
		private const string Order =
			"namespace Shop.Sales\n{\n\tpublic class Order { public int Number; }\n\n\tpublic interface IPriced { decimal Price { get; } }\n}\n";
		private const string Customer = "public class Customer { public string Name; }\n";

		private readonly HostDTE dte;

		public CollectionBuilderTests()
		{
			dte = Ide.Dte();
		}

		/// <summary>
		/// Answers the next Generate New Collection dialog once its list is filled (the class scan pumps
		/// messages while the dialog loads): chooses the class, sets the namespace (null keeps the proposed
		/// one), the scope and events, and clicks Generate; the classes offered and the proposed name and
		/// namespace go into <paramref name="seen"/>.
		/// </summary>
		private static void Generate(string cls, string ns, bool events, bool internalScope, List<string> seen = null)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			DateTime deadline = DateTime.Now.AddSeconds(30);
			timer.Tick += delegate
			{
				CollectionProperties form = Application.OpenForms.OfType<CollectionProperties>().FirstOrDefault(f => f.Visible);
				ComboBox classes = form == null ? null : Ide.Find<ComboBox>(form, "cboClassName");
				if (classes == null || classes.Items.Count == 0)
				{
					// a list that stays empty: the dialog closes, and the test fails on what was offered
					if (form != null && DateTime.Now > deadline)
					{
						timer.Dispose();
						form.Close();
					}
					return;
				}
				timer.Dispose();
				List<string> names = classes.Items.Cast<object>().Select(i => i.ToString()).ToList();
				if (seen != null)
					seen.AddRange(names);
				classes.SelectedIndex = names.IndexOf(cls);
				if (seen != null)
					seen.Add(Ide.Find<TextBox>(form, "txtCollectionName").Text + " " + Ide.Find<TextBox>(form, "txtCollectionNamespace").Text);
				if (ns != null)
					Ide.Find<TextBox>(form, "txtCollectionNamespace").Text = ns;
				Ide.Find<CheckBox>(form, "chkCreateEvents").Checked = events;
				Ide.Find<RadioButton>(form, internalScope ? "rdoCollectionInternal" : "rdoCollectionPublic").Checked = true;
				Ide.Find<Button>(form, "cmdOK").PerformClick();
			};
			timer.Start();
		}

		private static void Click()
		{
			Ide.Button("IxdaNix", "Generate Collection").PerformClick();
			Ide.Pump(100);
		}

		/// <summary>The C# files of the folder compiled together.</summary>
		private static CSharpCompilation Compile(string folder)
		{
			return CSharpCompilation.Create("Check",
				Directory.GetFiles(folder, "*.cs").Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f))),
				new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
				new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
		}

		/// <summary>The errors of the folder's C# files compiled together.</summary>
		private static string[] Errors(string folder)
		{
			return Compile(folder).GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString()).ToArray();
		}

		[Fact]
		public void J25_Generate_Collection_writes_an_internal_collection_with_events_adds_it_opens_it_and_it_compiles()
		{
			string project = Ide.Project("Order.cs", Order, "Customer.cs", Customer);
			string folder = Path.GetDirectoryName(project);
			dte.Solution.Open(project);

			List<string> seen = new List<string>();
			Generate("Shop.Sales.Order", "Shop.Lists", true, true, seen);
			Click();

			// the project's classes and interfaces are offered (and written to the pane); Order proposes its own name and namespace
			Assert.Equal(new[] { "Shop.Sales.IPriced", "Customer", "Shop.Sales.Order", "OrderCollection Shop.Sales" }, seen);
			Assert.Contains("IxdaNix CollectionBuilder Plugin found interface : Shop.Sales.IPriced", Ide.Output());
			Assert.Contains("IxdaNix CollectionBuilder Plugin found class : Customer", Ide.Output());

			string text = File.ReadAllText(Path.Combine(folder, "OrderCollection.cs"));
			Assert.Contains("namespace Shop.Lists", text);
			Assert.Contains("using Shop.Sales;", text);
			Assert.Contains("internal class OrderCollection : System.Collections.ICollection", text);
			Assert.Contains("public event OrderCollectionChangedEventHandler Inserting;", text);
			Assert.Contains("this.Inserting(this, value);", text);
			Assert.NotNull(Globals.ActiveProject.Find("OrderCollection.cs"));
			Assert.Equal("OrderCollection.cs", dte.ActiveDocument.Name);
			Assert.Empty(Errors(folder));
		}

		[Fact]
		public void A_class_outside_any_namespace_gets_its_collection_in_the_default_namespace()
		{
			string project = Ide.Project("Customer.cs", Customer);
			string folder = Path.GetDirectoryName(project);
			dte.Solution.Open(project);

			Generate("Customer", null, false, false);
			Click();

			string text = File.ReadAllText(Path.Combine(folder, "CustomerCollection.cs"));
			Assert.Contains("namespace Demo", text);
			Assert.DoesNotContain("using ;", text);
			Assert.Contains("public virtual int Add(Customer value)", text);
			Assert.DoesNotContain(" event ", text);
			Assert.Empty(Errors(folder));
		}

		[Fact]
		public void The_generated_RemoveAt_removes_the_item_at_the_index_even_when_an_equal_one_comes_first()
		{
			string project = Ide.Project("Customer.cs", Customer);
			dte.Solution.Open(project);
			Generate("Customer", null, true, false);
			Click();

			// the generated collection built and run: a, b, a without the item at 2 is a, b
			Assembly assembly;
			using (MemoryStream image = new MemoryStream())
			{
				Assert.True(Compile(Path.GetDirectoryName(project)).Emit(image).Success);
				assembly = Assembly.Load(image.ToArray());
			}
			Type type = assembly.GetType("Demo.CustomerCollection");
			object customers = Activator.CreateInstance(type);
			object a = Activator.CreateInstance(assembly.GetType("Customer")), b = Activator.CreateInstance(assembly.GetType("Customer"));
			foreach (object customer in new[] { a, b, a })
				type.GetMethod("Add").Invoke(customers, new[] { customer });
			type.GetMethod("RemoveAt").Invoke(customers, new object[] { 2 });

			PropertyInfo item = type.GetProperty("Item");
			Assert.Equal(2, ((System.Collections.ICollection) customers).Count);
			Assert.Same(a, item.GetValue(customers, new object[] { 0 }));
			Assert.Same(b, item.GetValue(customers, new object[] { 1 }));
		}

		[Fact]
		public void Generating_again_asks_before_replacing_and_No_keeps_the_file()
		{
			string project = Ide.Project("Customer.cs", Customer);
			string file = Path.Combine(Path.GetDirectoryName(project), "CustomerCollection.cs");
			dte.Solution.Open(project);
			Generate("Customer", null, true, false);
			Click();
			string first = File.ReadAllText(file);

			Generate("Customer", null, false, true);
			List<string> asked = Ide.Box("Duplicate Class Name", DialogResult.No);
			Click();
			Assert.Equal(new[] { "CustomerCollection.cs already exists in your project.  Do you wish to replace it?" }, asked);
			Assert.Equal(first, File.ReadAllText(file));

			// Yes: the open document closes unsaved and the new file is opened in its place
			Generate("Customer", null, false, true);
			asked = Ide.Box("Duplicate Class Name", DialogResult.Yes);
			Click();
			Assert.Single(asked);
			string second = File.ReadAllText(file);
			Assert.Contains("internal class CustomerCollection", second);
			Assert.DoesNotContain(" event ", second);
			Assert.Equal("CustomerCollection.cs", dte.ActiveDocument.Name);
			Assert.DoesNotContain(" event ", ((HostDocument) dte.ActiveDocument).TextDocument.Text);
		}

		[Fact]
		public void A_VB_project_gets_a_VB_collection()
		{
			string folder = Path.GetDirectoryName(Ide.Project("Models.vb", "Namespace Shop\n\tPublic Class Product\n\tEnd Class\n\n\tPublic Interface IPriced\n\tEnd Interface\nEnd Namespace\n",
				"Customer.vb", "Public Class Customer\n\tPublic Name As String\nEnd Class\n"));
			string project = Path.Combine(folder, "Demo.vbproj");
			File.WriteAllText(project, "<Project><PropertyGroup><RootNamespace>Demo</RootNamespace></PropertyGroup><ItemGroup><Compile Include=\"Models.vb\" /><Compile Include=\"Customer.vb\" /></ItemGroup></Project>");
			dte.Solution.Open(project);

			List<string> seen = new List<string>();
			Generate("Shop.Product", null, true, false, seen);
			Click();

			// the VB files' classes and interfaces are offered; the new file takes the extension of the class's own file
			Assert.Equal(new[] { "Shop.IPriced", "Customer", "Shop.Product", "ProductCollection Shop" }, seen);
			string text = File.ReadAllText(Path.Combine(folder, "ProductCollection.vb"));
			Assert.Contains("Namespace Shop", text);
			Assert.Contains("Public Class ProductCollection\n        Inherits Object\n        Implements System.Collections.ICollection", text.Replace("\r\n", "\n"));
			Assert.Contains("Public Overridable Function Add(ByVal value As Product) As Integer", text);
			Assert.Contains("RaiseEvent Inserting(Me, value)", text);
			Assert.NotNull(Globals.ActiveProject.Find("ProductCollection.vb"));
			Assert.Equal("ProductCollection.vb", dte.ActiveDocument.Name);
		}

		[Fact]
		public void With_no_project_it_asks_for_one()
		{
			dte.Solution.Close(false);
			List<string> asked = Ide.Box("IxdaNix Collection Builder", DialogResult.OK);
			Click();
			Assert.Equal(new[] { "Please load a project before running this plugin" }, asked);
			Assert.Null(Ide.Open<CollectionProperties>());
		}
	}
}
