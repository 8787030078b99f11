// Stand-in for Visual Studio's code model of a C# file (EnvDTE.FileCodeModel and the code elements):
// the file's text buffer parsed by Roslyn (Microsoft.CodeAnalysis.CSharp) into namespaces, classes,
// structs, interfaces, enums, delegates, functions, properties, variables, events, parameters,
// attributes and using directives, with their names, full names, access, spans (TextPoints of the
// buffer, by part) and members; types of members and bases are resolved over the project's sources
// and the framework. The model is parsed again after an edit; an element that is still there stays the
// same object. Setting a name, access, modifier, type or comment, or adding an attribute or a base,
// edits the text. A VB file's model (from Microsoft.CodeAnalysis.VisualBasic) has its namespaces,
// classes and interfaces only, with their names, full names and spans. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using VB = Microsoft.CodeAnalysis.VisualBasic;

namespace EnvDTE.Host
{
	public class HostFileCodeModel : FileCodeModel
	{
		HostProjectItem item;
		int version = -1;
		SyntaxTree tree;
		SemanticModel semantic;
		HostCodeElements elements = new HostCodeElements();
		Dictionary<string, HostCodeElement> known = new Dictionary<string, HostCodeElement>();
		Dictionary<string, HostCodeElement> previous;

		internal HostFileCodeModel(HostProjectItem item)
		{
			this.item = item;
		}

		public HostProjectItem Item { get { return item; } }
		internal HostTextDocument Buffer { get { return item.LoadDocument().TextDocument; } }

		public CodeElements CodeElements
		{
			get
			{
				Update();
				return elements;
			}
		}

		/// <summary>Every element of the file, depth first.</summary>
		public IEnumerable<HostCodeElement> AllElements
		{
			get
			{
				Update();
				return known.Values;
			}
		}

		/// <summary>Parses the buffer again when it changed since the last parse.</summary>
		internal void Update()
		{
			HostTextDocument buffer = Buffer;
			if(tree != null && buffer.Version == version)
				return;
			version = buffer.Version;
			tree = item.FullPath.EndsWith(".vb", StringComparison.OrdinalIgnoreCase) ? VB.VisualBasicSyntaxTree.ParseText(buffer.Text, path: item.FullPath) : CSharpSyntaxTree.ParseText(buffer.Text, path: item.FullPath);
			semantic = null;
			previous = known;
			known = new Dictionary<string, HostCodeElement>();
			elements = new HostCodeElements(Build(tree.GetRoot(), null));
			previous = null;
		}

		/// <summary>The semantic model of the file within its project (bases and types resolved).</summary>
		internal SemanticModel Semantic
		{
			get
			{
				Update();
				if(semantic == null)
					semantic = HostCompiler.Compilation((HostProject)item.ContainingProject, tree).GetSemanticModel(tree);
				return semantic;
			}
		}

		/// <summary>The element of that full name and kind group (a type), in this file.</summary>
		internal HostCodeElement FindType(string fullName)
		{
			return AllElements.FirstOrDefault(e => e is HostCodeType && e.FullName == fullName);
		}

		#region Building
		List<CodeElement> Build(SyntaxNode container, HostCodeElement parent)
		{
			List<CodeElement> list = new List<CodeElement>();
			Dictionary<string, int> ordinals = new Dictionary<string, int>();
			foreach(SyntaxNode child in container.ChildNodes())
			{
				if(child is UsingDirectiveSyntax)
					Add(list, ordinals, parent, new HostCodeOther(vsCMElement.vsCMElementUsingStmt), child, null);
				else if(child is AttributeListSyntax && container is CompilationUnitSyntax)
				{
					foreach(AttributeSyntax attribute in ((AttributeListSyntax)child).Attributes)
						Add(list, ordinals, parent, new HostCodeAttribute(), attribute, child);
				}
				else if(child is NamespaceDeclarationSyntax || child is VB.Syntax.NamespaceBlockSyntax)
					Add(list, ordinals, parent, new HostCodeNamespace(), child, null);
				else if(child is ClassDeclarationSyntax || child is VB.Syntax.ClassBlockSyntax)
					Add(list, ordinals, parent, new HostCodeClass(), child, null);
				else if(child is StructDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeStruct(), child, null);
				else if(child is InterfaceDeclarationSyntax || child is VB.Syntax.InterfaceBlockSyntax)
					Add(list, ordinals, parent, new HostCodeInterface(), child, null);
				else if(child is EnumDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeEnum(), child, null);
				else if(child is DelegateDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeDelegate(), child, null);
				else if(child is BaseMethodDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeFunction(), child, null);
				else if(child is BasePropertyDeclarationSyntax && !(child is EventDeclarationSyntax))
					Add(list, ordinals, parent, new HostCodeProperty(), child, null);
				else if(child is EventDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeOther(vsCMElement.vsCMElementEvent), child, null);
				else if(child is EnumMemberDeclarationSyntax)
					Add(list, ordinals, parent, new HostCodeVariable(), child, null);
				else if(child is BaseFieldDeclarationSyntax)
				{
					BaseFieldDeclarationSyntax field = (BaseFieldDeclarationSyntax)child;
					foreach(VariableDeclaratorSyntax declarator in field.Declaration.Variables)
						Add(list, ordinals, parent, child is EventFieldDeclarationSyntax ? (HostCodeElement)new HostCodeOther(vsCMElement.vsCMElementEvent) : new HostCodeVariable(), declarator, child);
				}
			}
			return list;
		}

		/// <summary>
		/// Adds an element for a declaration: the one of the last parse with the same place (parent, kind,
		/// name and number among its namesakes) when there is one, else the new one given.
		/// </summary>
		internal HostCodeElement Add(List<CodeElement> list, Dictionary<string, int> ordinals, HostCodeElement parent, HostCodeElement fresh, SyntaxNode node, SyntaxNode declaration)
		{
			fresh.Attach(this, parent, node, declaration, "");
			string place = (parent != null ? parent.Key : "") + "/" + fresh.Kind + ":" + fresh.Name;
			int ordinal;
			ordinals.TryGetValue(place, out ordinal);
			ordinals[place] = ordinal + 1;
			string key = place + "#" + ordinal;
			HostCodeElement element;
			if(previous == null || !previous.TryGetValue(key, out element) || element.GetType() != fresh.GetType())
				element = fresh;
			element.Attach(this, parent, node, declaration, key);
			known[key] = element;
			list.Add(element);
			element.BuildChildren();
			return element;
		}

		internal List<CodeElement> BuildMembers(SyntaxNode container, HostCodeElement parent)
		{
			return Build(container, parent);
		}

		internal List<CodeElement> BuildList(HostCodeElement parent, IEnumerable<SyntaxNode> nodes, Func<HostCodeElement> create, Func<SyntaxNode, SyntaxNode> declaration = null)
		{
			List<CodeElement> list = new List<CodeElement>();
			Dictionary<string, int> ordinals = new Dictionary<string, int>();
			foreach(SyntaxNode node in nodes)
				Add(list, ordinals, parent, create(), node, declaration != null ? declaration(node) : null);
			return list;
		}
		#endregion
	}

	/// <summary>A collection of code elements (1-based, or by name).</summary>
	public class HostCodeElements : CodeElements
	{
		List<CodeElement> list;

		public HostCodeElements()
		{
			list = new List<CodeElement>();
		}

		public HostCodeElements(IEnumerable<CodeElement> elements)
		{
			list = elements.ToList();
		}

		public List<CodeElement> List { get { return list; } }
		public int Count { get { return list.Count; } }

		public CodeElement Item(object index)
		{
			if(index is string)
			{
				CodeElement found = list.FirstOrDefault(e => e.Name == (string)index);
				if(found == null)
					throw new ArgumentException("No code element named " + index, "index");
				return found;
			}
			return list[Convert.ToInt32(index) - 1];
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}
	}

	/// <summary>
	/// A code element: its declaration in the parsed file (or, for a type outside the sources, only its
	/// name). Points are in the file's buffer; the model is brought up to date before they are read.
	/// </summary>
	public abstract class HostCodeElement : CodeElement
	{
		internal HostFileCodeModel model;
		internal HostCodeElement parent;
		internal SyntaxNode node;
		internal SyntaxNode declaration;
		string key;
		string externalName;
		string externalFullName;
		protected HostCodeElements children = new HostCodeElements();

		internal void Attach(HostFileCodeModel model, HostCodeElement parent, SyntaxNode node, SyntaxNode declaration, string key)
		{
			this.model = model;
			this.parent = parent;
			this.node = node;
			this.declaration = declaration;
			this.key = key;
		}

		/// <summary>Makes an element for a type that is not in the project's sources.</summary>
		internal static HostCodeElement External(HostCodeElement element, string name, string fullName)
		{
			element.externalName = name;
			element.externalFullName = fullName;
			return element;
		}

		internal string Key { get { return key; } }
		internal bool IsExternal { get { return node == null; } }

		/// <summary>The element's children are made after its own place is known.</summary>
		internal virtual void BuildChildren()
		{
		}

		protected void Live()
		{
			if(model != null)
				model.Update();
		}

		/// <summary>The node whose span is the whole declaration (a field's, for a field's only variable).</summary>
		internal SyntaxNode Whole
		{
			get
			{
				BaseFieldDeclarationSyntax fieldSyntax = declaration as BaseFieldDeclarationSyntax;
				if(fieldSyntax != null && fieldSyntax.Declaration.Variables.Count > 1)
					return node;
				return declaration is AttributeListSyntax ? node : (declaration ?? node);
			}
		}

		internal SyntaxList<AttributeListSyntax> AttributeLists
		{
			get
			{
				MemberDeclarationSyntax member = (declaration ?? node) as MemberDeclarationSyntax;
				if(member != null)
					return member.AttributeLists;
				ParameterSyntax parameter = node as ParameterSyntax;
				if(parameter != null)
					return parameter.AttributeLists;
				AccessorDeclarationSyntax accessor = node as AccessorDeclarationSyntax;
				if(accessor != null)
					return accessor.AttributeLists;
				return default(SyntaxList<AttributeListSyntax>);
			}
		}

		internal SyntaxTokenList Modifiers
		{
			get
			{
				MemberDeclarationSyntax member = (declaration ?? node) as MemberDeclarationSyntax;
				if(member != null)
					return member.Modifiers;
				AccessorDeclarationSyntax accessor = node as AccessorDeclarationSyntax;
				return accessor != null ? accessor.Modifiers : default(SyntaxTokenList);
			}
		}

		/// <summary>The span of the name in the text.</summary>
		internal virtual TextSpan NameSpan { get { return node.Span; } }

		/// <summary>The braces of the body, when the element has one.</summary>
		internal virtual SyntaxToken OpenBrace { get { return default(SyntaxToken); } }
		internal virtual SyntaxToken CloseBrace { get { return default(SyntaxToken); } }

		/// <summary>The whole declaration less its attributes.</summary>
		internal TextSpan WholeSpan
		{
			get
			{
				SyntaxList<AttributeListSyntax> lists = AttributeLists;
				SyntaxNode whole = Whole;
				int start = lists.Count > 0 && Whole == (declaration ?? node) ? lists.Last().GetLastToken().GetNextToken().SpanStart : whole.SpanStart;
				return TextSpan.FromBounds(Math.Min(start, whole.Span.End), whole.Span.End);
			}
		}

		/// <summary>Where a part of the element starts and ends in the text.</summary>
		internal TextSpan Span(vsCMPart part)
		{
			if(IsExternal)
				throw new COMException("The code element " + FullName + " is not in the project's source.");
			SyntaxList<AttributeListSyntax> lists = AttributeLists;
			TextSpan whole = WholeSpan;
			switch(part)
			{
				case vsCMPart.vsCMPartName:
				case vsCMPart.vsCMPartNavigate:
					return NameSpan;
				case vsCMPart.vsCMPartAttributes:
				case vsCMPart.vsCMPartAttributesWithDelimiter:
					if(declaration is AttributeListSyntax)
						return part == vsCMPart.vsCMPartAttributes ? node.Span : declaration.Span;
					return lists.Count == 0 ? new TextSpan(whole.Start, 0) : TextSpan.FromBounds(lists.First().SpanStart, lists.Last().Span.End);
				case vsCMPart.vsCMPartHeader:
				case vsCMPart.vsCMPartHeaderWithAttributes:
					int start = part == vsCMPart.vsCMPartHeader ? whole.Start : Whole.SpanStart;
					return TextSpan.FromBounds(start, OpenBrace.RawKind != 0 ? OpenBrace.SpanStart : whole.End);
				case vsCMPart.vsCMPartBody:
				case vsCMPart.vsCMPartBodyWithDelimiter:
					if(OpenBrace.RawKind == 0 || CloseBrace.RawKind == 0)
						throw new COMException("The code element " + Name + " has no body.");
					return part == vsCMPart.vsCMPartBody ? TextSpan.FromBounds(OpenBrace.Span.End, CloseBrace.SpanStart) : TextSpan.FromBounds(OpenBrace.SpanStart, CloseBrace.Span.End);
				case vsCMPart.vsCMPartWhole:
					return whole;
			}
			return Whole.Span;
		}

		public TextPoint GetStartPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes)
		{
			Live();
			return new HostTextPoint(model.Buffer, Span(Part).Start);
		}

		public TextPoint GetEndPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes)
		{
			Live();
			return new HostTextPoint(model.Buffer, Span(Part).End);
		}

		public TextPoint StartPoint { get { return GetStartPoint(vsCMPart.vsCMPartWholeWithAttributes); } }
		public TextPoint EndPoint { get { return GetEndPoint(vsCMPart.vsCMPartWholeWithAttributes); } }

		public abstract vsCMElement Kind { get; }
		public virtual bool IsCodeType { get { return false; } }
		/// <summary>
		/// Every element answers with HostDocument.CSharpLanguage, including those built from a VB
		/// file, whereas Visual Studio gives each element the language of its file (vsCMLanguageVB
		/// for Visual Basic).
		/// </summary>
		public string Language { get { return HostDocument.CSharpLanguage; } }
		public ProjectItem ProjectItem { get { return model != null ? model.Item : null; } }

		public virtual CodeElements Children { get { Live(); return children; } }

		/// <summary>The name as declared; setting it renames the declaration (not its uses).</summary>
		public string Name
		{
			get { return IsExternal ? externalName : Text(NameSpan); }
			set
			{
				Live();
				if(IsExternal)
					throw new COMException("The code element " + FullName + " is not in the project's source.");
				Edit(NameSpan, value);
			}
		}

		/// <summary>The name qualified by the namespaces and types around the element.</summary>
		public virtual string FullName
		{
			get
			{
				if(IsExternal)
					return externalFullName;
				return parent != null && (parent is HostCodeNamespace || parent is HostCodeType || parent is HostCodeProperty) ? parent.FullName + "." + Name : Name;
			}
		}

		internal string Text(TextSpan span)
		{
			return node.SyntaxTree.GetText().ToString(span);
		}

		/// <summary>Replaces a span of the text with new text (the model is parsed again on the next read).</summary>
		internal void Edit(TextSpan span, string value)
		{
			model.Buffer.Replace(span.Start, span.End, value);
		}

		public override string ToString()
		{
			return Kind.ToString().Substring("vsCMElement".Length) + " " + FullName;
		}

		#region Access, modifiers and comments
		/// <summary>The access the modifiers give, else the default of the element's place.</summary>
		public vsCMAccess Access
		{
			get
			{
				if(IsExternal)
					return vsCMAccess.vsCMAccessPublic;
				Live();
				SyntaxTokenList modifiers = Modifiers;
				bool isPublic = modifiers.Any(SyntaxKind.PublicKeyword);
				bool isPrivate = modifiers.Any(SyntaxKind.PrivateKeyword);
				bool isProtected = modifiers.Any(SyntaxKind.ProtectedKeyword);
				bool isInternal = modifiers.Any(SyntaxKind.InternalKeyword);
				if(isPublic)
					return vsCMAccess.vsCMAccessPublic;
				if(isProtected && isInternal)
					return vsCMAccess.vsCMAccessProjectOrProtected;
				if(isProtected && isPrivate)
					return vsCMAccess.vsCMAccessAssemblyOrFamily;
				if(isProtected)
					return vsCMAccess.vsCMAccessProtected;
				if(isInternal)
					return vsCMAccess.vsCMAccessProject;
				if(isPrivate)
					return vsCMAccess.vsCMAccessPrivate;
				if(parent is HostCodeInterface || parent is HostCodeEnum || this is HostCodeNamespace)
					return vsCMAccess.vsCMAccessPublic;
				if(parent is HostCodeProperty)
					return parent.Access;
				return parent is HostCodeType ? vsCMAccess.vsCMAccessPrivate : vsCMAccess.vsCMAccessProject;
			}
			set
			{
				Live();
				string words;
				switch(value)
				{
					case vsCMAccess.vsCMAccessPublic: words = "public"; break;
					case vsCMAccess.vsCMAccessPrivate: words = "private"; break;
					case vsCMAccess.vsCMAccessProject: words = "internal"; break;
					case vsCMAccess.vsCMAccessProtected: words = "protected"; break;
					case vsCMAccess.vsCMAccessProjectOrProtected: words = "protected internal"; break;
					case vsCMAccess.vsCMAccessAssemblyOrFamily: words = "private protected"; break;
					case vsCMAccess.vsCMAccessDefault: words = ""; break;
					default: throw new ArgumentException("C# has no access " + value, "value");
				}
				SyntaxToken[] access = Modifiers.Where(m => m.IsKind(SyntaxKind.PublicKeyword) || m.IsKind(SyntaxKind.PrivateKeyword) || m.IsKind(SyntaxKind.ProtectedKeyword) || m.IsKind(SyntaxKind.InternalKeyword)).ToArray();
				int at = access.Length > 0 ? access[0].SpanStart : WholeSpan.Start;
				HostTextDocument buffer = model.Buffer;
				buffer.BeginGroup();
				try
				{
					for(int index = access.Length - 1; index >= 0; index--)
						buffer.Replace(access[index].SpanStart, access[index].Span.End + access[index].TrailingTrivia.FullSpan.Length, "");
					if(words != "")
						buffer.Replace(at, at, words + " ");
				}
				finally
				{
					buffer.EndGroup();
				}
			}
		}

		internal bool HasModifier(SyntaxKind kind)
		{
			Live();
			return Modifiers.Any(kind);
		}

		/// <summary>Adds (after the other modifiers) or removes a modifier keyword.</summary>
		internal void SetModifier(SyntaxKind kind, bool on)
		{
			Live();
			SyntaxTokenList modifiers = Modifiers;
			SyntaxToken present = modifiers.FirstOrDefault(m => m.IsKind(kind));
			if(on && present.RawKind == 0)
			{
				int at = modifiers.Count > 0 ? modifiers.Last().Span.End + modifiers.Last().TrailingTrivia.FullSpan.Length : WholeSpan.Start;
				model.Buffer.Replace(at, at, SyntaxFacts.GetText(kind) + " ");
			}
			else if(!on && present.RawKind != 0)
				model.Buffer.Replace(present.SpanStart, present.Span.End + present.TrailingTrivia.FullSpan.Length, "");
		}

		IEnumerable<SyntaxTrivia> LeadingComments(bool documentation)
		{
			foreach(SyntaxTrivia trivia in Whole.GetLeadingTrivia())
			{
				if(documentation && trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia))
					yield return trivia;
				if(!documentation && trivia.IsKind(SyntaxKind.SingleLineCommentTrivia))
					yield return trivia;
			}
		}

		static string StripLines(string text, string marker)
		{
			List<string> lines = new List<string>();
			foreach(string raw in text.Replace("\r\n", "\n").Split('\n'))
			{
				string line = raw.Trim();
				if(line.StartsWith(marker))
					line = line.Substring(marker.Length);
				if(line.StartsWith(" "))
					line = line.Substring(1);
				if(line.Length > 0 || lines.Count > 0)
					lines.Add(line);
			}
			while(lines.Count > 0 && lines[lines.Count - 1].Length == 0)
				lines.RemoveAt(lines.Count - 1);
			return string.Join("\r\n", lines.ToArray());
		}

		/// <summary>The // comment just above the declaration, without the slashes.</summary>
		public virtual string Comment
		{
			get
			{
				if(IsExternal)
					return "";
				Live();
				return string.Join("\r\n", LeadingComments(false).Select(t => StripLines(t.ToString(), "//")).ToArray());
			}
			set
			{
				Live();
				ReplaceComment(LeadingComments(false).ToList(), value, "//");
			}
		}

		/// <summary>The /// documentation comment as &lt;doc&gt; XML.</summary>
		public string DocComment
		{
			get
			{
				if(IsExternal)
					return "";
				Live();
				string body = string.Join("\r\n", LeadingComments(true).Select(t => StripLines(t.ToFullString(), "///")).ToArray());
				return body.Length == 0 ? "" : "<doc>\r\n" + body + "\r\n</doc>";
			}
			set
			{
				Live();
				string body = (value ?? "").Trim();
				if(body.StartsWith("<doc>"))
					body = body.Substring("<doc>".Length);
				if(body.EndsWith("</doc>"))
					body = body.Substring(0, body.Length - "</doc>".Length);
				ReplaceComment(LeadingComments(true).ToList(), body.Trim(), "///");
			}
		}

		/// <summary>Replaces the comment lines (or puts new ones above the declaration) with the text as marker lines.</summary>
		void ReplaceComment(List<SyntaxTrivia> old, string text, string marker)
		{
			HostTextDocument buffer = model.Buffer;
			int declarationLine = buffer.LineOf(Whole.SpanStart);
			string line = buffer.LineText(declarationLine);
			string indent = line.Substring(0, line.Length - line.TrimStart(' ', '\t').Length);
			StringBuilder lines = new StringBuilder();
			if(!string.IsNullOrEmpty(text))
				foreach(string part in text.Replace("\r\n", "\n").Split('\n'))
					lines.Append(indent).Append(marker).Append(part.Length > 0 ? " " + part.Trim() : "").Append('\n');
			int start = old.Count > 0 ? buffer.LineStart(buffer.LineOf(old[0].SpanStart)) : buffer.LineStart(declarationLine);
			int end = old.Count > 0 ? buffer.LineStart(buffer.LineOf(old[old.Count - 1].Span.End - 1) + 1) : start;
			if(old.Count > 0 && end <= start)
				end = buffer.Length;
			buffer.Replace(start, end, lines.ToString());
		}
		#endregion

		#region Resolving types
		/// <summary>The element of a type: the project's own declaration where there is one, else one with its name only.</summary>
		internal HostCodeElement ElementOf(ITypeSymbol symbol, string fallbackName, bool isInterface)
		{
			string fullName = symbol != null && symbol.TypeKind != TypeKind.Error ? HostCompiler.FullName(symbol) : fallbackName;
			if(symbol != null && symbol.TypeKind != TypeKind.Error)
			{
				isInterface = symbol.TypeKind == TypeKind.Interface;
				foreach(SyntaxReference reference in symbol.DeclaringSyntaxReferences)
				{
					HostProject project = (HostProject)model.Item.ContainingProject;
					HostProjectItem declaring = project.AllItems().FirstOrDefault(i => string.Equals(i.FullPath, reference.SyntaxTree.FilePath, StringComparison.OrdinalIgnoreCase));
					HostFileCodeModel other = declaring != null ? declaring.FileCodeModel as HostFileCodeModel : null;
					HostCodeElement found = other != null ? other.FindType(fullName) : null;
					if(found != null)
						return found;
				}
			}
			string name = fullName.Contains('.') ? fullName.Substring(fullName.LastIndexOf('.') + 1) : fullName;
			return External(isInterface ? (HostCodeElement)new HostCodeInterface() : new HostCodeClass(), name, fullName);
		}

		internal ITypeSymbol SymbolOf(TypeSyntax syntax)
		{
			if(syntax == null || model == null)
				return null;
			try
			{
				SemanticModel semantic = model.Semantic;
				if(syntax.SyntaxTree != semantic.SyntaxTree)
					return null;
				return semantic.GetTypeInfo(syntax).Type;
			}
			catch(Exception)
			{
				return null;
			}
		}
		#endregion
	}

	/// <summary>A using directive or an event: an element with a name and a span.</summary>
	public class HostCodeOther : HostCodeElement
	{
		vsCMElement kind;

		internal HostCodeOther(vsCMElement kind)
		{
			this.kind = kind;
		}

		public override vsCMElement Kind { get { return kind; } }

		internal override TextSpan NameSpan
		{
			get
			{
				if(node is UsingDirectiveSyntax)
					return ((UsingDirectiveSyntax)node).Name.Span;
				if(node is VariableDeclaratorSyntax)
					return ((VariableDeclaratorSyntax)node).Identifier.Span;
				if(node is EventDeclarationSyntax)
					return ((EventDeclarationSyntax)node).Identifier.Span;
				return node.Span;
			}
		}

		internal override SyntaxToken OpenBrace { get { EventDeclarationSyntax e = node as EventDeclarationSyntax; return e != null && e.AccessorList != null ? e.AccessorList.OpenBraceToken : default(SyntaxToken); } }
		internal override SyntaxToken CloseBrace { get { EventDeclarationSyntax e = node as EventDeclarationSyntax; return e != null && e.AccessorList != null ? e.AccessorList.CloseBraceToken : default(SyntaxToken); } }

		public override string FullName { get { return node is UsingDirectiveSyntax ? Name : base.FullName; } }
	}

	public class HostCodeNamespace : HostCodeElement, CodeNamespace
	{
		NamespaceDeclarationSyntax Syntax { get { return (NamespaceDeclarationSyntax)node; } }
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementNamespace; } }
		internal override TextSpan NameSpan { get { return node is VB.Syntax.NamespaceBlockSyntax ? ((VB.Syntax.NamespaceBlockSyntax)node).NamespaceStatement.Name.Span : Syntax.Name.Span; } }
		internal override SyntaxToken OpenBrace { get { return Syntax.OpenBraceToken; } }
		internal override SyntaxToken CloseBrace { get { return Syntax.CloseBraceToken; } }

		internal override void BuildChildren()
		{
			children = new HostCodeElements(model.BuildMembers(node, this).Where(e => !(e is HostCodeOther && e.Kind == vsCMElement.vsCMElementUsingStmt)));
		}

		public CodeElements Members { get { Live(); return children; } }

		public override string FullName
		{
			get { return parent is HostCodeNamespace ? parent.FullName + "." + Name : Name; }
		}
	}

	/// <summary>Classes, structs, interfaces, enums and delegates.</summary>
	public abstract class HostCodeType : HostCodeElement
	{
		protected HostCodeElements attributes = new HostCodeElements();

		public override bool IsCodeType { get { return true; } }

		internal override TextSpan NameSpan
		{
			get
			{
				if(node is BaseTypeDeclarationSyntax)
					return ((BaseTypeDeclarationSyntax)node).Identifier.Span;
				if(node is VB.Syntax.TypeBlockSyntax)
					return ((VB.Syntax.TypeBlockSyntax)node).BlockStatement.Identifier.Span;
				return ((DelegateDeclarationSyntax)node).Identifier.Span;
			}
		}

		internal override SyntaxToken OpenBrace { get { BaseTypeDeclarationSyntax type = node as BaseTypeDeclarationSyntax; return type != null ? type.OpenBraceToken : default(SyntaxToken); } }
		internal override SyntaxToken CloseBrace { get { BaseTypeDeclarationSyntax type = node as BaseTypeDeclarationSyntax; return type != null ? type.CloseBraceToken : default(SyntaxToken); } }

		internal override void BuildChildren()
		{
			attributes = new HostCodeElements(model.BuildList(this, AttributeLists.SelectMany(l => l.Attributes), () => new HostCodeAttribute(), a => a.Parent));
			children = new HostCodeElements(node is DelegateDeclarationSyntax ? new List<CodeElement>() : model.BuildMembers(node, this));
		}

		/// <summary>The name with the type's type parameters (List&lt;T&gt;) under its namespace and outer types.</summary>
		public override string FullName
		{
			get
			{
				if(IsExternal)
					return base.FullName;
				TypeParameterListSyntax typeParameters = node is TypeDeclarationSyntax ? ((TypeDeclarationSyntax)node).TypeParameterList : (node is DelegateDeclarationSyntax ? ((DelegateDeclarationSyntax)node).TypeParameterList : null);
				string name = Name + (typeParameters != null ? typeParameters.ToString() : "");
				return parent != null ? parent.FullName + "." + name : name;
			}
		}

		public CodeElements Attributes { get { Live(); return attributes; } }
		public CodeElements Members { get { Live(); return children; } }

		public override CodeElements Children
		{
			get
			{
				Live();
				return new HostCodeElements(attributes.List.Concat(children.List));
			}
		}

		public CodeNamespace Namespace
		{
			get
			{
				HostCodeElement outer = parent;
				while(outer != null && !(outer is HostCodeNamespace))
					outer = outer.parent;
				return (CodeNamespace)outer;
			}
		}

		public bool IsAbstract
		{
			get { return this is HostCodeInterface || (!IsExternal && HasModifier(SyntaxKind.AbstractKeyword)); }
			set { SetModifier(SyntaxKind.AbstractKeyword, value); }
		}

		/// <summary>The entries of the base list with their resolved types.</summary>
		IEnumerable<KeyValuePair<TypeSyntax, ITypeSymbol>> BaseEntries
		{
			get
			{
				BaseTypeDeclarationSyntax type = node as BaseTypeDeclarationSyntax;
				if(type == null || type.BaseList == null)
					yield break;
				foreach(BaseTypeSyntax entry in type.BaseList.Types)
					yield return new KeyValuePair<TypeSyntax, ITypeSymbol>(entry.Type, SymbolOf(entry.Type));
			}
		}

		static bool LooksLikeInterface(KeyValuePair<TypeSyntax, ITypeSymbol> entry)
		{
			if(entry.Value != null && entry.Value.TypeKind != TypeKind.Error)
				return entry.Value.TypeKind == TypeKind.Interface;
			string name = entry.Key.ToString();
			name = name.Contains('.') ? name.Substring(name.LastIndexOf('.') + 1) : name;
			return name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]);
		}

		/// <summary>
		/// The types this one derives from: a class's base class (System.Object when none is named), an
		/// interface's base interfaces, System.ValueType, System.Enum or System.MulticastDelegate.
		/// </summary>
		public CodeElements Bases
		{
			get
			{
				Live();
				List<CodeElement> list = new List<CodeElement>();
				if(IsExternal)
					return new HostCodeElements(list);
				if(this is HostCodeInterface)
					list.AddRange(BaseEntries.Select(e => (CodeElement)ElementOf(e.Value, e.Key.ToString(), true)));
				else if(this is HostCodeClass)
				{
					KeyValuePair<TypeSyntax, ITypeSymbol> first = BaseEntries.FirstOrDefault();
					if(first.Key != null && !LooksLikeInterface(first))
						list.Add(ElementOf(first.Value, first.Key.ToString(), false));
					else
						list.Add(External(new HostCodeClass(), "Object", "System.Object"));
				}
				else if(this is HostCodeStruct)
					list.Add(External(new HostCodeClass(), "ValueType", "System.ValueType"));
				else if(this is HostCodeEnum)
					list.Add(External(new HostCodeClass(), "Enum", "System.Enum"));
				else
					list.Add(External(new HostCodeClass(), "MulticastDelegate", "System.MulticastDelegate"));
				return new HostCodeElements(list);
			}
		}

		/// <summary>The interfaces a class or struct names in its base list.</summary>
		public CodeElements ImplementedInterfaces
		{
			get
			{
				Live();
				if(IsExternal || !(this is HostCodeClass || this is HostCodeStruct))
					return new HostCodeElements();
				return new HostCodeElements(BaseEntries.Where(LooksLikeInterface).Select(e => (CodeElement)ElementOf(e.Value, e.Key.ToString(), true)));
			}
		}

		/// <summary>The project's types that name this one as a base.</summary>
		public CodeElements DerivedTypes
		{
			// Visual Studio's C# code model does not implement DerivedTypes and throws when it is
			// read. This one walks every project item that has a HostFileCodeModel and keeps each
			// type other than this one whose Bases or ImplementedInterfaces hold an element of
			// this full name, so reading it brings each of those files' models up to date.
			get
			{
				List<CodeElement> list = new List<CodeElement>();
				if(model == null)
					return new HostCodeElements(list);
				string fullName = FullName;
				foreach(HostProjectItem item in ((HostProject)model.Item.ContainingProject).AllItems())
				{
					HostFileCodeModel other = item.FileCodeModel as HostFileCodeModel;
					if(other == null)
						continue;
					foreach(HostCodeType type in other.AllElements.OfType<HostCodeType>().ToList())
						if(type != this && type.Bases.Cast<CodeElement>().Concat(type.ImplementedInterfaces.Cast<CodeElement>()).Any(b => b.FullName == fullName))
							list.Add(type);
				}
				return new HostCodeElements(list);
			}
		}

		/// <summary>Puts [Name(Value)] above the declaration: first, or (Position -1) after its other attributes.</summary>
		public CodeAttribute AddAttribute(string Name, string Value, object Position = null)
		{
			Live();
			HostTextDocument buffer = model.Buffer;
			SyntaxList<AttributeListSyntax> lists = AttributeLists;
			// Position is read differently from Visual Studio, where a CodeElement means right
			// after that element and a number k means after the k-th attribute. Here a
			// CodeElement, -1 or any number from the attribute count up puts the new attribute
			// last, and null, 0 or a number from 1 to count-1 puts it first. With three
			// attributes, Position 2 puts it first, not third.
			bool last = Position is CodeElement || (Position != null && (Convert.ToInt64(Position) == -1 || Convert.ToInt64(Position) >= attributes.Count));
			int line = buffer.LineOf(lists.Count > 0 && last ? lists.Last().Span.End : Whole.SpanStart);
			if(lists.Count > 0 && last)
				line++;
			string text = buffer.LineText(buffer.LineOf(WholeSpan.Start));
			string indent = text.Substring(0, text.Length - text.TrimStart(' ', '\t').Length);
			int at = buffer.LineStart(line);
			buffer.Replace(at, at, indent + "[" + Name + (string.IsNullOrEmpty(Value) ? "" : "(" + Value + ")") + "]\n");
			Live();
			return (CodeAttribute)attributes.List.Cast<HostCodeAttribute>().Where(a => a.Name == Name).OrderBy(a => last ? -a.node.SpanStart : a.node.SpanStart).FirstOrDefault();
		}

		/// <summary>Names a base type in the base list: first (Position 0) or last.</summary>
		public CodeElement AddBase(object Base, object Position = null)
		{
			Live();
			string name = Base is CodeElement ? ((CodeElement)Base).FullName : Convert.ToString(Base);
			BaseTypeDeclarationSyntax type = (BaseTypeDeclarationSyntax)node;
			// Only Position 0 puts the base first; null, a CodeElement and any other number add it
			// at the end of the base list. In Visual Studio the default 0 puts it first, a
			// CodeElement puts it after that base, and a number k puts it after the k-th. A type
			// without a base list gets " : name" after its name or type parameters, whatever the
			// Position.
			bool first = Position != null && !(Position is CodeElement) && Convert.ToInt64(Position) == 0;
			if(type.BaseList == null)
			{
				TypeDeclarationSyntax declaration = type as TypeDeclarationSyntax;
				int at = declaration != null && declaration.TypeParameterList != null ? declaration.TypeParameterList.Span.End : type.Identifier.Span.End;
				model.Buffer.Replace(at, at, " : " + name);
			}
			else if(first)
				model.Buffer.Replace(type.BaseList.Types[0].SpanStart, type.BaseList.Types[0].SpanStart, name + ", ");
			else
				model.Buffer.Replace(type.BaseList.Span.End, type.BaseList.Span.End, ", " + name);
			Live();
			string simple = name.Contains('.') ? name.Substring(name.LastIndexOf('.') + 1) : name;
			return Bases.Cast<CodeElement>().Concat(ImplementedInterfaces.Cast<CodeElement>()).FirstOrDefault(b => b.FullName == name || b.Name == simple);
		}
	}

	public class HostCodeClass : HostCodeType, CodeClass
	{
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementClass; } }
	}

	public class HostCodeStruct : HostCodeType, CodeStruct
	{
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementStruct; } }
	}

	public class HostCodeInterface : HostCodeType, CodeInterface
	{
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementInterface; } }
	}

	public class HostCodeEnum : HostCodeType, CodeEnum
	{
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementEnum; } }
	}

	public class HostCodeDelegate : HostCodeType, CodeDelegate
	{
		HostCodeElements parameters = new HostCodeElements();

		DelegateDeclarationSyntax Syntax { get { return (DelegateDeclarationSyntax)node; } }
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementDelegate; } }

		internal override void BuildChildren()
		{
			base.BuildChildren();
			parameters = new HostCodeElements(model.BuildList(this, Syntax.ParameterList.Parameters, () => new HostCodeParameter()));
		}

		public CodeClass BaseClass { get { return (CodeClass)External(new HostCodeClass(), "MulticastDelegate", "System.MulticastDelegate"); } }
		public CodeElements Parameters { get { Live(); return parameters; } }

		public override CodeElements Children
		{
			get { Live(); return new HostCodeElements(attributes.List.Concat(parameters.List)); }
		}

		public CodeTypeRef Type
		{
			get { Live(); return new HostCodeTypeRef(this, Syntax.ReturnType, null); }
			set { Live(); Edit(Syntax.ReturnType.Span, value.AsString); }
		}
	}

	/// <summary>Methods, constructors, destructors, operators and property accessors.</summary>
	public class HostCodeFunction : HostCodeElement, CodeFunction
	{
		HostCodeElements attributes = new HostCodeElements();
		HostCodeElements parameters = new HostCodeElements();

		public override vsCMElement Kind { get { return vsCMElement.vsCMElementFunction; } }

		BaseMethodDeclarationSyntax Method { get { return node as BaseMethodDeclarationSyntax; } }
		AccessorDeclarationSyntax Accessor { get { return node as AccessorDeclarationSyntax; } }

		internal override TextSpan NameSpan
		{
			get
			{
				if(node is MethodDeclarationSyntax)
					return ((MethodDeclarationSyntax)node).Identifier.Span;
				if(node is ConstructorDeclarationSyntax)
					return ((ConstructorDeclarationSyntax)node).Identifier.Span;
				if(node is DestructorDeclarationSyntax)
					return ((DestructorDeclarationSyntax)node).Identifier.Span;
				if(node is OperatorDeclarationSyntax)
					return ((OperatorDeclarationSyntax)node).OperatorToken.Span;
				if(node is ConversionOperatorDeclarationSyntax)
					return ((ConversionOperatorDeclarationSyntax)node).Type.Span;
				return Accessor.Keyword.Span;
			}
		}

		BlockSyntax Body { get { return Method != null ? Method.Body : Accessor.Body; } }
		internal override SyntaxToken OpenBrace { get { return Body != null ? Body.OpenBraceToken : default(SyntaxToken); } }
		internal override SyntaxToken CloseBrace { get { return Body != null ? Body.CloseBraceToken : default(SyntaxToken); } }

		internal override void BuildChildren()
		{
			attributes = new HostCodeElements(model.BuildList(this, AttributeLists.SelectMany(l => l.Attributes), () => new HostCodeAttribute(), a => a.Parent));
			IEnumerable<SyntaxNode> list = Method != null ? Method.ParameterList.Parameters : Enumerable.Empty<SyntaxNode>();
			parameters = new HostCodeElements(model.BuildList(this, list, () => new HostCodeParameter()));
		}

		public override CodeElements Children
		{
			get { Live(); return new HostCodeElements(attributes.List.Concat(parameters.List)); }
		}

		public CodeElements Attributes { get { Live(); return attributes; } }
		public CodeElements Parameters { get { Live(); return parameters; } }

		public vsCMFunction FunctionKind
		{
			get
			{
				if(node is ConstructorDeclarationSyntax)
					return vsCMFunction.vsCMFunctionConstructor;
				if(node is DestructorDeclarationSyntax)
					return vsCMFunction.vsCMFunctionDestructor;
				if(node is OperatorDeclarationSyntax || node is ConversionOperatorDeclarationSyntax)
					return vsCMFunction.vsCMFunctionOperator;
				if(Accessor != null)
				{
					if(Accessor.IsKind(SyntaxKind.GetAccessorDeclaration))
						return vsCMFunction.vsCMFunctionPropertyGet;
					if(Accessor.IsKind(SyntaxKind.SetAccessorDeclaration))
						return vsCMFunction.vsCMFunctionPropertySet;
					return vsCMFunction.vsCMFunctionOther;
				}
				return vsCMFunction.vsCMFunctionFunction;
			}
		}

		public bool IsShared
		{
			get { return HasModifier(SyntaxKind.StaticKeyword); }
			set { SetModifier(SyntaxKind.StaticKeyword, value); }
		}

		/// <summary>Virtual, abstract or override (and not sealed).</summary>
		public bool CanOverride
		{
			get { return !HasModifier(SyntaxKind.SealedKeyword) && (HasModifier(SyntaxKind.VirtualKeyword) || HasModifier(SyntaxKind.AbstractKeyword) || HasModifier(SyntaxKind.OverrideKeyword) || parent is HostCodeInterface); }
			set { SetModifier(SyntaxKind.VirtualKeyword, value); }
		}

		public bool MustImplement
		{
			get { return HasModifier(SyntaxKind.AbstractKeyword) || parent is HostCodeInterface; }
			set { SetModifier(SyntaxKind.AbstractKeyword, value); }
		}

		/// <summary>The functions of the same name in the same type (this one included).</summary>
		public CodeElements Overloads
		{
			get
			{
				Live();
				IEnumerable<CodeElement> siblings = parent != null ? parent.Children.Cast<CodeElement>() : model.CodeElements.Cast<CodeElement>();
				return new HostCodeElements(siblings.OfType<HostCodeFunction>().Where(f => f.Name == Name).Cast<CodeElement>());
			}
		}

		public bool IsOverloaded { get { return Overloads.Count > 1; } }

		TypeSyntax ReturnSyntax
		{
			get
			{
				if(node is MethodDeclarationSyntax)
					return ((MethodDeclarationSyntax)node).ReturnType;
				if(node is OperatorDeclarationSyntax)
					return ((OperatorDeclarationSyntax)node).ReturnType;
				if(node is ConversionOperatorDeclarationSyntax)
					return ((ConversionOperatorDeclarationSyntax)node).Type;
				if(parent is HostCodeProperty && Accessor.IsKind(SyntaxKind.GetAccessorDeclaration))
					return ((BasePropertyDeclarationSyntax)parent.node).Type;
				return null;
			}
		}

		/// <summary>The return type (void for constructors, destructors and setters).</summary>
		public CodeTypeRef Type
		{
			get { Live(); return new HostCodeTypeRef(this, ReturnSyntax, null); }
			set
			{
				Live();
				if(ReturnSyntax == null)
					throw new COMException("The function " + Name + " has no return type to set.");
				Edit(ReturnSyntax.Span, value.AsString);
			}
		}

		/// <summary>
		/// The function's signature: its name (Fullname 1 its full name, NoName 2 none, ClassName 4 with
		/// its class), the return type (Type 128), the parameters' types (8), names (16) and default values
		/// (32); UniqueSignature (64) is the full name with the parameter types.
		/// </summary>
		public string get_Prototype(int Flags = 0)
		{
			Live();
			if((Flags & 64) != 0)
				Flags |= 1 | 8;
			StringBuilder text = new StringBuilder();
			if((Flags & 128) != 0)
				text.Append(Type.AsString).Append(' ');
			if((Flags & 2) == 0)
			{
				if((Flags & 1) != 0)
					text.Append(FullName);
				else if((Flags & 4) != 0 && parent != null)
					text.Append(parent.Name).Append('.').Append(Name);
				else
					text.Append(Name);
			}
			if((Flags & (8 | 16 | 32)) != 0)
			{
				List<string> list = new List<string>();
				foreach(HostCodeParameter parameter in parameters.List)
				{
					List<string> parts = new List<string>();
					if((Flags & 8) != 0)
						parts.Add(parameter.Type.AsString);
					if((Flags & 16) != 0)
						parts.Add(parameter.Name);
					ParameterSyntax syntax = (ParameterSyntax)parameter.node;
					if((Flags & 32) != 0 && syntax.Default != null)
						parts.Add(syntax.Default.ToString());
					list.Add(string.Join(" ", parts.ToArray()));
				}
				text.Append('(').Append(string.Join(", ", list.ToArray())).Append(')');
			}
			return text.ToString().Trim();
		}
	}

	/// <summary>Properties and indexers, with their get and set accessors.</summary>
	public class HostCodeProperty : HostCodeElement, CodeProperty
	{
		HostCodeElements attributes = new HostCodeElements();
		HostCodeElements accessors = new HostCodeElements();

		BasePropertyDeclarationSyntax Syntax { get { return (BasePropertyDeclarationSyntax)node; } }
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementProperty; } }

		internal override TextSpan NameSpan
		{
			get { return node is IndexerDeclarationSyntax ? ((IndexerDeclarationSyntax)node).ThisKeyword.Span : ((PropertyDeclarationSyntax)node).Identifier.Span; }
		}

		internal override SyntaxToken OpenBrace { get { return Syntax.AccessorList != null ? Syntax.AccessorList.OpenBraceToken : default(SyntaxToken); } }
		internal override SyntaxToken CloseBrace { get { return Syntax.AccessorList != null ? Syntax.AccessorList.CloseBraceToken : default(SyntaxToken); } }

		internal override void BuildChildren()
		{
			attributes = new HostCodeElements(model.BuildList(this, AttributeLists.SelectMany(l => l.Attributes), () => new HostCodeAttribute(), a => a.Parent));
			IEnumerable<SyntaxNode> list = Syntax.AccessorList != null ? Syntax.AccessorList.Accessors : Enumerable.Empty<SyntaxNode>();
			accessors = new HostCodeElements(model.BuildList(this, list, () => new HostCodeFunction()));
			children = attributes;
		}

		public CodeElements Attributes { get { Live(); return attributes; } }

		CodeFunction Accessor(SyntaxKind kind)
		{
			Live();
			return accessors.List.Cast<HostCodeFunction>().FirstOrDefault(f => f.node.IsKind(kind));
		}

		public CodeFunction Getter
		{
			get { return Accessor(SyntaxKind.GetAccessorDeclaration); }
			set { throw new NotSupportedException("The stand-in's code model does not replace accessors."); }
		}

		public CodeFunction Setter
		{
			get { return Accessor(SyntaxKind.SetAccessorDeclaration); }
			set { throw new NotSupportedException("The stand-in's code model does not replace accessors."); }
		}

		public CodeTypeRef Type
		{
			get { Live(); return new HostCodeTypeRef(this, Syntax.Type, null); }
			set { Live(); Edit(Syntax.Type.Span, value.AsString); }
		}
	}

	/// <summary>Fields (each variable of a field declaration), constants and enum members.</summary>
	public class HostCodeVariable : HostCodeElement, CodeVariable
	{
		HostCodeElements attributes = new HostCodeElements();

		public override vsCMElement Kind { get { return vsCMElement.vsCMElementVariable; } }

		internal override TextSpan NameSpan
		{
			get { return node is EnumMemberDeclarationSyntax ? ((EnumMemberDeclarationSyntax)node).Identifier.Span : ((VariableDeclaratorSyntax)node).Identifier.Span; }
		}

		internal override void BuildChildren()
		{
			attributes = new HostCodeElements(model.BuildList(this, AttributeLists.SelectMany(l => l.Attributes), () => new HostCodeAttribute(), a => a.Parent));
			children = attributes;
		}

		public CodeElements Attributes { get { Live(); return attributes; } }

		public bool IsConstant
		{
			get { return node is EnumMemberDeclarationSyntax || HasModifier(SyntaxKind.ConstKeyword); }
			set { SetModifier(SyntaxKind.ConstKeyword, value); }
		}

		public bool IsShared
		{
			get { return IsConstant || HasModifier(SyntaxKind.StaticKeyword); }
			set { SetModifier(SyntaxKind.StaticKeyword, value); }
		}

		/// <summary>The field's type; an enum member's is its enum.</summary>
		public CodeTypeRef Type
		{
			get
			{
				Live();
				if(node is EnumMemberDeclarationSyntax)
					return new HostCodeTypeRef(this, null, parent);
				return new HostCodeTypeRef(this, ((BaseFieldDeclarationSyntax)declaration).Declaration.Type, null);
			}
			set
			{
				Live();
				if(node is EnumMemberDeclarationSyntax)
					throw new COMException("An enum member's type is its enum's.");
				Edit(((BaseFieldDeclarationSyntax)declaration).Declaration.Type.Span, value.AsString);
			}
		}
	}

	public class HostCodeParameter : HostCodeElement, CodeParameter
	{
		HostCodeElements attributes = new HostCodeElements();

		ParameterSyntax Syntax { get { return (ParameterSyntax)node; } }
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementParameter; } }
		internal override TextSpan NameSpan { get { return Syntax.Identifier.Span; } }
		public override string FullName { get { return Name; } }

		internal override void BuildChildren()
		{
			attributes = new HostCodeElements(model.BuildList(this, Syntax.AttributeLists.SelectMany(l => l.Attributes), () => new HostCodeAttribute(), a => a.Parent));
			children = attributes;
		}

		public CodeElements Attributes { get { Live(); return attributes; } }

		public CodeTypeRef Type
		{
			get { Live(); return new HostCodeTypeRef(this, Syntax.Type, null); }
			set { Live(); Edit(Syntax.Type.Span, value.AsString); }
		}

		/// <summary>The &lt;param&gt; of this parameter in its function's documentation comment.</summary>
		public new string DocComment
		{
			get
			{
				string doc = parent != null ? parent.DocComment : "";
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(doc, "<param name=\"" + System.Text.RegularExpressions.Regex.Escape(Name) + "\">(.*?)</param>", System.Text.RegularExpressions.RegexOptions.Singleline);
				return match.Success ? match.Groups[1].Value.Trim() : "";
			}
			set
			{
				string doc = parent.DocComment;
				string entry = "<param name=\"" + Name + "\">" + value + "</param>";
				System.Text.RegularExpressions.Regex existing = new System.Text.RegularExpressions.Regex("<param name=\"" + System.Text.RegularExpressions.Regex.Escape(Name) + "\">.*?</param>", System.Text.RegularExpressions.RegexOptions.Singleline);
				if(existing.IsMatch(doc))
					doc = existing.Replace(doc, entry.Replace("$", "$$"));
				else
					doc = (doc.Length > 0 ? doc.Replace("\r\n</doc>", "") + "\r\n" : "") + entry;
				parent.DocComment = doc;
			}
		}
	}

	public class HostCodeAttribute : HostCodeElement, CodeAttribute
	{
		AttributeSyntax Syntax { get { return (AttributeSyntax)node; } }
		public override vsCMElement Kind { get { return vsCMElement.vsCMElementAttribute; } }
		internal override TextSpan NameSpan { get { return Syntax.Name.Span; } }

		/// <summary>The attribute class's full name where it resolves (SerializableAttribute for [Serializable]).</summary>
		public override string FullName
		{
			get
			{
				try
				{
					ISymbol symbol = model.Semantic.GetSymbolInfo(Syntax).Symbol;
					if(symbol != null && symbol.ContainingType != null)
						return HostCompiler.FullName(symbol.ContainingType);
				}
				catch(Exception)
				{
				}
				return Name;
			}
		}

		/// <summary>The arguments as written, without the parentheses.</summary>
		public string Value
		{
			get
			{
				Live();
				AttributeArgumentListSyntax arguments = Syntax.ArgumentList;
				return arguments == null ? "" : Text(TextSpan.FromBounds(arguments.OpenParenToken.Span.End, arguments.CloseParenToken.SpanStart));
			}
			set
			{
				Live();
				AttributeArgumentListSyntax arguments = Syntax.ArgumentList;
				if(arguments == null)
					Edit(new TextSpan(Syntax.Name.Span.End, 0), "(" + value + ")");
				else
					Edit(TextSpan.FromBounds(arguments.OpenParenToken.Span.End, arguments.CloseParenToken.SpanStart), value);
			}
		}
	}

	/// <summary>The type of a member: as written, resolved over the project where it can be.</summary>
	public class HostCodeTypeRef : CodeTypeRef
	{
		HostCodeElement owner;
		TypeSyntax syntax;
		HostCodeElement codeType;
		ITypeSymbol symbol;
		bool resolved;

		internal HostCodeTypeRef(HostCodeElement owner, TypeSyntax syntax, HostCodeElement codeType)
		{
			this.owner = owner;
			this.syntax = syntax;
			this.codeType = codeType;
		}

		ITypeSymbol Symbol
		{
			get
			{
				if(!resolved)
				{
					symbol = owner.SymbolOf(syntax);
					resolved = true;
				}
				return symbol != null && symbol.TypeKind != Microsoft.CodeAnalysis.TypeKind.Error ? symbol : null;
			}
		}

		public string AsString
		{
			get
			{
				if(codeType != null)
					return codeType.FullName;
				if(syntax == null)
					return "void";
				return Symbol != null ? Symbol.ToDisplayString() : syntax.ToString();
			}
		}

		/// <summary>The CLR name: System.Int32 for int, System.String[] for string[].</summary>
		public string AsFullName
		{
			get
			{
				if(codeType != null)
					return codeType.FullName;
				if(syntax == null)
					return "System.Void";
				if(Symbol != null)
					return HostCompiler.FullName(Symbol);
				PredefinedTypeSyntax predefined = syntax as PredefinedTypeSyntax;
				if(predefined != null)
				{
					Type type = HostCompiler.PredefinedType(predefined.Keyword.Text);
					if(type != null)
						return type.FullName;
				}
				return syntax.ToString();
			}
		}

		public vsCMTypeRef TypeKind
		{
			get
			{
				if(codeType != null)
					return vsCMTypeRef.vsCMTypeRefCodeType;
				if(syntax == null)
					return vsCMTypeRef.vsCMTypeRefVoid;
				if(syntax is ArrayTypeSyntax)
					return vsCMTypeRef.vsCMTypeRefArray;
				if(syntax is PointerTypeSyntax)
					return vsCMTypeRef.vsCMTypeRefPointer;
				string name = AsFullName;
				switch(name)
				{
					case "System.Void": return vsCMTypeRef.vsCMTypeRefVoid;
					case "System.String": return vsCMTypeRef.vsCMTypeRefString;
					case "System.Object": return vsCMTypeRef.vsCMTypeRefObject;
					case "System.Byte": return vsCMTypeRef.vsCMTypeRefByte;
					case "System.Char": return vsCMTypeRef.vsCMTypeRefChar;
					case "System.Int16": return vsCMTypeRef.vsCMTypeRefShort;
					case "System.Int32": return vsCMTypeRef.vsCMTypeRefInt;
					case "System.Int64": return vsCMTypeRef.vsCMTypeRefLong;
					case "System.Single": return vsCMTypeRef.vsCMTypeRefFloat;
					case "System.Double": return vsCMTypeRef.vsCMTypeRefDouble;
					case "System.Decimal": return vsCMTypeRef.vsCMTypeRefDecimal;
					case "System.Boolean": return vsCMTypeRef.vsCMTypeRefBool;
				}
				return vsCMTypeRef.vsCMTypeRefCodeType;
			}
		}

		/// <summary>The element type of an array type; setting it rewrites the type in the text.</summary>
		public CodeTypeRef ElementType
		{
			get
			{
				ArrayTypeSyntax array = syntax as ArrayTypeSyntax;
				if(array == null)
					throw new COMException(AsString + " is not an array type.");
				return new HostCodeTypeRef(owner, array.ElementType, null);
			}
			set
			{
				ArrayTypeSyntax array = syntax as ArrayTypeSyntax;
				if(array == null)
					throw new COMException(AsString + " is not an array type.");
				owner.Edit(array.ElementType.Span, value.AsString);
			}
		}

		/// <summary>The array rank (0 for a type that is not an array); setting it rewrites the type in the text.</summary>
		public int Rank
		{
			get
			{
				ArrayTypeSyntax array = syntax as ArrayTypeSyntax;
				return array != null ? array.RankSpecifiers[0].Rank : 0;
			}
			set
			{
				if(syntax == null)
					throw new COMException("There is no type to set a rank on.");
				ArrayTypeSyntax array = syntax as ArrayTypeSyntax;
				string element = array != null ? array.ElementType.ToString() : syntax.ToString();
				owner.Edit(syntax.Span, value > 0 ? element + "[" + new string(',', value - 1) + "]" : element);
			}
		}
	}

	/// <summary>
	/// Compiles a project's C# sources with Roslyn against the framework the host runs on (and the
	/// project's references found there): the code model's semantic model, and the debugger's calls into
	/// the project's code, which are compiled in memory and loaded.
	/// </summary>
	internal static class HostCompiler
	{
		static Dictionary<string, MetadataReference> references = new Dictionary<string, MetadataReference>(StringComparer.OrdinalIgnoreCase);
		static readonly string[] framework = { "mscorlib", "System", "System.Core", "System.Data", "System.Xml", "System.Xml.Linq", "System.Drawing", "System.Windows.Forms", "System.Data.DataSetExtensions", "Microsoft.CSharp" };

		static MetadataReference Reference(string path)
		{
			MetadataReference reference;
			if(!references.TryGetValue(path, out reference))
				references[path] = reference = MetadataReference.CreateFromFile(path);
			return reference;
		}

		/// <summary>The framework assemblies and the project's references that can be found.</summary>
		internal static List<MetadataReference> References(HostProject project)
		{
			string folder = Path.GetDirectoryName(typeof(object).Assembly.Location);
			List<string> names = framework.ToList();
			List<string> paths = new List<string>();
			if(project != null)
			{
				foreach(KeyValuePair<string, string> reference in project.References())
				{
					if(reference.Value != null && File.Exists(reference.Value))
						paths.Add(reference.Value);
					else
						names.Add(reference.Key);
				}
			}
			foreach(string name in names.Distinct(StringComparer.OrdinalIgnoreCase))
			{
				string path = Path.Combine(folder, name + ".dll");
				if(File.Exists(path))
					paths.Add(path);
			}
			return paths.Distinct().Select(Reference).ToList();
		}

		/// <summary>The source text of a project item: its buffer when it is loaded, else its file.</summary>
		internal static string Source(HostProjectItem item)
		{
			HostDocument document = item.LoadedDocument;
			return document != null ? document.TextDocument.Text : File.ReadAllText(item.FullPath);
		}

		internal static IEnumerable<HostProjectItem> CSharpItems(HostProject project)
		{
			return project.AllItems().Where(i => !i.IsFolder && i.FullPath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && (i.ItemType == "Compile" || i.ItemType == null) && File.Exists(i.FullPath));
		}

		/// <summary>The project's sources (one of them as the tree given) compiled together.</summary>
		internal static CSharpCompilation Compilation(HostProject project, SyntaxTree own)
		{
			List<SyntaxTree> trees = new List<SyntaxTree> { own };
			if(project != null)
				foreach(HostProjectItem item in CSharpItems(project))
					if(!string.Equals(item.FullPath, own.FilePath, StringComparison.OrdinalIgnoreCase))
						trees.Add(CSharpSyntaxTree.ParseText(Source(item), path: item.FullPath));
			return CSharpCompilation.Create("CodeModel", trees, References(project), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
		}

		/// <summary>Compiles sources into an assembly loaded in memory; the errors are thrown.</summary>
		internal static System.Reflection.Assembly Load(string name, IEnumerable<SyntaxTree> trees, HostProject project)
		{
			CSharpCompilation compilation = CSharpCompilation.Create(name, trees, References(project), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
			using(MemoryStream image = new MemoryStream())
			{
				Microsoft.CodeAnalysis.Emit.EmitResult result = compilation.Emit(image);
				if(!result.Success)
					throw new InvalidOperationException(string.Join("\n", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString()).ToArray()));
				return System.Reflection.Assembly.Load(image.ToArray());
			}
		}

		static readonly SymbolDisplayFormat fullFormat = new SymbolDisplayFormat(
			globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
			typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
			genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);

		/// <summary>A type's name with its namespace and outer types, framework types by their CLR names.</summary>
		internal static string FullName(ITypeSymbol symbol)
		{
			return symbol.ToDisplayString(fullFormat);
		}

		/// <summary>The CLR type of a C# keyword type (int, string, ...).</summary>
		internal static Type PredefinedType(string keyword)
		{
			switch(keyword)
			{
				case "bool": return typeof(bool);
				case "byte": return typeof(byte);
				case "sbyte": return typeof(sbyte);
				case "char": return typeof(char);
				case "short": return typeof(short);
				case "ushort": return typeof(ushort);
				case "int": return typeof(int);
				case "uint": return typeof(uint);
				case "long": return typeof(long);
				case "ulong": return typeof(ulong);
				case "float": return typeof(float);
				case "double": return typeof(double);
				case "decimal": return typeof(decimal);
				case "string": return typeof(string);
				case "object": return typeof(object);
				case "void": return typeof(void);
			}
			return null;
		}
	}
}
