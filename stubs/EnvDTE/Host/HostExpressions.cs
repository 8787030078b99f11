// Stand-in for what Visual Studio's debugger shows of a stopped program (EnvDTE.Expression, Expressions):
// the locals of a break, read from a locals file, and C# expressions evaluated over them. The evaluator
// is plain: names, member access, indexers, literals, casts, new, typeof, unary and binary operators,
// assignments and calls by reflection on the real objects; a type that the solution's sources declare
// (IxdaNixUtil.DebugViewerUtility, say) is the project's code compiled in memory with Roslyn and loaded.
// Values read as the C# debugger shows them: a string in quotes with its escapes, a char as 97 'a', null,
// true, numbers (hexadecimal in hex display mode), an object as {its ToString()}. Own code.
//
// A locals file:
//	<Locals [exception="System.InvalidOperationException" message="..." unhandled="true"]>
//		<Local name="ds" type="System.Data.DataSet">(the element DataSet.WriteXml(XmlWriteMode.WriteSchema) writes)</Local>
//		<Local name="orders" type="System.Data.DataTable" dataSet="ds" table="Orders"/>
//		<Local name="view" type="System.Data.DataView" dataSet="ds" table="Orders" rowFilter="Total &gt; 10" sort="Total"/>
//		<Local name="count" type="System.Int32">3</Local>
//		<Local name="title" type="System.String">Hello</Local>
//		<Local name="nothing" type="System.String" null="true"/>
//		<Local name="point" type="System.Drawing.Point">(the element XmlSerializer writes for the value)</Local>
//	</Locals>
// A DataTable or DataView either names a DataSet local (dataSet) or holds its own DataSet element; table
// names its table (else the first). An exception attribute makes the break the throw of that exception
// ($exception among the locals): OnExceptionThrown, or OnExceptionNotHandled where unhandled="true".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace EnvDTE.Host
{
	/// <summary>A local of the program state: its name, declared type and value.</summary>
	public class HostLocal
	{
		public HostLocal(string name, object value, Type type)
		{
			Name = name;
			Value = value;
			Type = type ?? typeof(object);
		}

		public string Name { get; private set; }
		public object Value { get; set; }
		public Type Type { get; private set; }
	}

	/// <summary>The program state a locals file describes.</summary>
	public class HostLocals
	{
		public List<HostLocal> Locals { get; private set; } = new List<HostLocal>();
		public Exception Exception { get; private set; }
		public bool Unhandled { get; private set; }

		public static HostLocals Load(string path, HostEvaluator evaluator)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(path);
			HostLocals state = new HostLocals();
			foreach(XmlElement element in xml.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Local"))
			{
				string name = element.GetAttribute("name");
				Type type = evaluator.ResolveType(element.GetAttribute("type"));
				if(type == null)
					throw new TypeLoadException("The local " + name + " has a type that is not found: " + element.GetAttribute("type"));
				state.Locals.Add(new HostLocal(name, element.GetAttribute("null") == "true" ? null : state.Read(element, type), type));
			}
			XmlElement root = xml.DocumentElement;
			if(root.HasAttribute("exception"))
			{
				Type type = evaluator.ResolveType(root.GetAttribute("exception")) ?? typeof(Exception);
				try
				{
					state.Exception = (Exception)Activator.CreateInstance(type, root.GetAttribute("message"));
				}
				catch(MissingMethodException)
				{
					state.Exception = (Exception)Activator.CreateInstance(type);
				}
				state.Unhandled = root.GetAttribute("unhandled") == "true";
			}
			return state;
		}

		object Read(XmlElement element, Type type)
		{
			if(type == typeof(DataSet))
				return ReadDataSet(element);
			if(type == typeof(DataTable) || type == typeof(DataView))
			{
				DataSet data = element.HasAttribute("dataSet") ? (DataSet)Locals.First(l => l.Name == element.GetAttribute("dataSet")).Value : ReadDataSet(element);
				DataTable table = element.HasAttribute("table") ? data.Tables[element.GetAttribute("table")] : data.Tables[0];
				if(table == null)
					throw new ArgumentException("The DataSet of " + element.GetAttribute("name") + " has no table " + element.GetAttribute("table"));
				if(type == typeof(DataTable))
					return table;
				return new DataView(table, element.GetAttribute("rowFilter"), element.GetAttribute("sort"), DataViewRowState.CurrentRows);
			}
			if(type == typeof(string))
				return element.InnerText;
			if(type.IsEnum)
				return Enum.Parse(type, element.InnerText.Trim());
			if(typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(element.InnerText.Trim(), type, CultureInfo.InvariantCulture);
			XmlElement value = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
			if(value != null)
				return new XmlSerializer(type).Deserialize(new XmlNodeReader(value));
			return Activator.CreateInstance(type);
		}

		/// <summary>A DataSet from the element inside (its schema inline, as WriteXml with the schema writes it).</summary>
		static DataSet ReadDataSet(XmlElement element)
		{
			XmlElement written = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
			DataSet data = new DataSet();
			if(written != null)
			{
				data.ReadXml(new XmlNodeReader(written), XmlReadMode.ReadSchema);
				data.DataSetName = written.LocalName;
			}
			return data;
		}
	}

	/// <summary>Evaluates C# expressions over the locals of the program state.</summary>
	public class HostEvaluator
	{
		HostDTE dte;
		Dictionary<string, Assembly> compiled = new Dictionary<string, Assembly>();

		internal HostEvaluator(HostDTE dte)
		{
			this.dte = dte;
			Locals = new List<HostLocal>();
		}

		public List<HostLocal> Locals { get; private set; }

		bool Hex { get { return dte.Debugger.HexDisplayMode; } }

		/// <summary>An expression for a text: its value, or why it has none.</summary>
		public HostExpression Expression(string text)
		{
			try
			{
				Result result = Evaluate(Parse(text));
				// An expression made from text gets no setter, so setting its Value throws
				// COMException in this stub even when the text names a local, field or property.
				// Visual Studio's debugger assigns the new value to such an expression.
				return new HostExpression(this, text, result.Value, result.Type, null, null);
			}
			catch(Exception exception)
			{
				return HostExpression.Failed(this, text, Message(exception));
			}
		}

		internal HostExpression LocalExpression(HostLocal local)
		{
			return new HostExpression(this, local.Name, local.Value, local.Type, null, delegate(object value) { local.Value = value; });
		}

		internal static string Message(Exception exception)
		{
			if(exception is TargetInvocationException && exception.InnerException != null)
				exception = exception.InnerException;
			return exception is EvaluationException ? exception.Message : "'" + exception.GetType().FullName + "': " + exception.Message;
		}

		/// <summary>Evaluates a text to a value of a type.</summary>
		public object Evaluate(string text)
		{
			return Evaluate(Parse(text)).Value;
		}

		static ExpressionSyntax Parse(string text)
		{
			ExpressionSyntax syntax = SyntaxFactory.ParseExpression(text);
			Diagnostic error = syntax.GetDiagnostics().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
			if(error != null)
				throw new EvaluationException("error " + error.Id + ": " + error.GetMessage(CultureInfo.InvariantCulture));
			return syntax;
		}

		internal class EvaluationException : Exception
		{
			public EvaluationException(string message) : base(message)
			{
			}
		}

		internal struct Result
		{
			public Result(object value, Type type)
			{
				Value = value;
				Type = type ?? (value != null ? value.GetType() : typeof(object));
			}

			public object Value;
			public Type Type;
		}

		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		Result Evaluate(ExpressionSyntax syntax)
		{
			if(syntax is ParenthesizedExpressionSyntax)
				return Evaluate(((ParenthesizedExpressionSyntax)syntax).Expression);
			if(syntax is LiteralExpressionSyntax)
			{
				object value = ((LiteralExpressionSyntax)syntax).Token.Value;
				return new Result(value, value == null ? typeof(object) : null);
			}
			if(syntax is IdentifierNameSyntax)
			{
				HostLocal local = Local(((IdentifierNameSyntax)syntax).Identifier.ValueText);
				if(local == null)
				{
					// The debugger's message for a type used as a value starts with error CS0119.
					// This stub leaves that code out here and for a nested type in Member.
					if(ResolveType(syntax.ToString()) != null)
						throw new EvaluationException("'" + syntax + "' is a type, which is not valid in the given context");
					throw new EvaluationException("error CS0103: The name '" + syntax + "' does not exist in the current context");
				}
				return new Result(local.Value, local.Type);
			}
			if(syntax is MemberAccessExpressionSyntax)
			{
				MemberAccessExpressionSyntax access = (MemberAccessExpressionSyntax)syntax;
				Type type = TypeOf(access.Expression);
				object target = type == null ? Value(access.Expression) : null;
				return Member(type ?? target.GetType(), target, access.Name.Identifier.ValueText);
			}
			if(syntax is InvocationExpressionSyntax)
			{
				InvocationExpressionSyntax call = (InvocationExpressionSyntax)syntax;
				MemberAccessExpressionSyntax access = call.Expression as MemberAccessExpressionSyntax;
				// A call on a bare name, such as Foo(), ends in this error in this stub, while
				// Visual Studio's debugger binds it to a method of the current object or type.
				if(access == null)
					throw new EvaluationException("The stand-in's evaluator calls methods of objects and types only: " + call.Expression);
				Type type = TypeOf(access.Expression);
				object target = type == null ? Value(access.Expression) : null;
				object[] arguments = call.ArgumentList.Arguments.Select(a => Evaluate(a.Expression).Value).ToArray();
				BindingFlags flags = BindingFlags.InvokeMethod | Members | (type != null ? BindingFlags.Static : BindingFlags.Instance);
				// InvokeMember finds only methods of the type and its bases. So an extension
				// method call such as list.First() fails in this stub, while the debugger binds
				// extension methods as C# does.
				object value = (type ?? target.GetType()).InvokeMember(access.Name.Identifier.ValueText, flags, null, target, arguments, CultureInfo.InvariantCulture);
				return new Result(value, null);
			}
			if(syntax is ElementAccessExpressionSyntax)
			{
				ElementAccessExpressionSyntax element = (ElementAccessExpressionSyntax)syntax;
				object target = Value(element.Expression);
				object[] arguments = element.ArgumentList.Arguments.Select(a => Evaluate(a.Expression).Value).ToArray();
				if(target is Array)
				{
					Array array = (Array)target;
					return new Result(array.GetValue(arguments.Select(a => System.Convert.ToInt32(a)).ToArray()), target.GetType().GetElementType());
				}
				return new Result(target.GetType().InvokeMember(DefaultMember(target.GetType()), BindingFlags.GetProperty | Members | BindingFlags.Instance, null, target, arguments, CultureInfo.InvariantCulture), null);
			}
			if(syntax is ObjectCreationExpressionSyntax)
			{
				ObjectCreationExpressionSyntax creation = (ObjectCreationExpressionSyntax)syntax;
				Type type = TypeOf(creation.Type);
				if(type == null)
					throw new EvaluationException("error CS0246: The type or namespace name '" + creation.Type + "' could not be found");
				object[] arguments = creation.ArgumentList != null ? creation.ArgumentList.Arguments.Select(a => Evaluate(a.Expression).Value).ToArray() : new object[0];
				return new Result(Activator.CreateInstance(type, arguments), type);
			}
			if(syntax is CastExpressionSyntax)
			{
				CastExpressionSyntax cast = (CastExpressionSyntax)syntax;
				Type type = TypeOf(cast.Type);
				if(type == null)
					throw new EvaluationException("error CS0246: The type or namespace name '" + cast.Type + "' could not be found");
				return new Result(Convert(Evaluate(cast.Expression).Value, type), type);
			}
			if(syntax is TypeOfExpressionSyntax)
			{
				Type type = TypeOf(((TypeOfExpressionSyntax)syntax).Type);
				if(type == null)
					throw new EvaluationException("error CS0246: The type or namespace name '" + ((TypeOfExpressionSyntax)syntax).Type + "' could not be found");
				return new Result(type, typeof(Type));
			}
			if(syntax is PrefixUnaryExpressionSyntax)
			{
				PrefixUnaryExpressionSyntax unary = (PrefixUnaryExpressionSyntax)syntax;
				object operand = Evaluate(unary.Operand).Value;
				// Only !, - and + are handled. ~, ++ and -- leave this switch and reach the error
				// at the end, while the debugger evaluates them (++ and -- also change the
				// variable).
				switch(unary.Kind())
				{
					case SyntaxKind.LogicalNotExpression:
						return new Result(!(bool)operand, typeof(bool));
					case SyntaxKind.UnaryMinusExpression:
						return Arithmetic("-", 0, operand);
					case SyntaxKind.UnaryPlusExpression:
						return new Result(operand, null);
				}
			}
			if(syntax is BinaryExpressionSyntax)
				return Binary((BinaryExpressionSyntax)syntax);
			if(syntax is AssignmentExpressionSyntax && syntax.IsKind(SyntaxKind.SimpleAssignmentExpression))
				return Assign((AssignmentExpressionSyntax)syntax);
			// 'this' always fails in this stub, which has no current object. In an instance method
			// the debugger gives the object the method runs on.
			if(syntax is ThisExpressionSyntax)
				throw new EvaluationException("'this' is not among the locals of the break");
			// Conditional ?: and ?. expressions, compound assignments such as +=, postfix ++ and
			// --, default(T), interpolated strings and array creation such as new int[3] all end
			// here in this stub, while Visual Studio's C# debugger evaluates them.
			throw new EvaluationException("The stand-in's evaluator does not evaluate " + syntax.Kind() + ": " + syntax);
		}

		object Value(ExpressionSyntax syntax)
		{
			object value = Evaluate(syntax).Value;
			if(value == null)
				throw new EvaluationException("'" + syntax + "' is null");
			return value;
		}

		HostLocal Local(string name)
		{
			return Locals.LastOrDefault(l => l.Name == name);
		}

		static string DefaultMember(Type type)
		{
			DefaultMemberAttribute attribute = (DefaultMemberAttribute)Attribute.GetCustomAttribute(type, typeof(DefaultMemberAttribute), true);
			return attribute != null ? attribute.MemberName : "Item";
		}

		/// <summary>A property or field of an object (or a static one of a type).</summary>
		Result Member(Type type, object target, string name)
		{
			BindingFlags flags = Members | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
			if(property != null)
				return new Result(property.GetValue(target, null), property.PropertyType);
			FieldInfo field = type.GetField(name, flags);
			if(field != null)
				return new Result(field.GetValue(target), field.FieldType);
			Type nested = type.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
			if(nested != null)
				throw new EvaluationException("'" + nested.FullName + "' is a type, which is not valid in the given context");
			throw new EvaluationException("error CS1061: '" + TypeName(type) + "' does not contain a definition for '" + name + "'");
		}

		Result Assign(AssignmentExpressionSyntax assignment)
		{
			Result value = Evaluate(assignment.Right);
			if(assignment.Left is IdentifierNameSyntax)
			{
				HostLocal local = Local(((IdentifierNameSyntax)assignment.Left).Identifier.ValueText);
				if(local == null)
					throw new EvaluationException("error CS0103: The name '" + assignment.Left + "' does not exist in the current context");
				local.Value = Convert(value.Value, local.Type);
				return new Result(local.Value, local.Type);
			}
			if(assignment.Left is MemberAccessExpressionSyntax)
			{
				MemberAccessExpressionSyntax access = (MemberAccessExpressionSyntax)assignment.Left;
				Type type = TypeOf(access.Expression);
				object target = type == null ? Value(access.Expression) : null;
				type = type ?? target.GetType();
				string name = access.Name.Identifier.ValueText;
				BindingFlags flags = Members | (target == null ? BindingFlags.Static : BindingFlags.Instance);
				PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
				if(property != null)
				{
					property.SetValue(target, Convert(value.Value, property.PropertyType), null);
					return new Result(property.GetValue(target, null), property.PropertyType);
				}
				FieldInfo field = type.GetField(name, flags);
				if(field == null)
					throw new EvaluationException("error CS1061: '" + TypeName(type) + "' does not contain a definition for '" + name + "'");
				field.SetValue(target, Convert(value.Value, field.FieldType));
				return new Result(field.GetValue(target), field.FieldType);
			}
			if(assignment.Left is ElementAccessExpressionSyntax)
			{
				ElementAccessExpressionSyntax element = (ElementAccessExpressionSyntax)assignment.Left;
				object target = Value(element.Expression);
				object[] arguments = element.ArgumentList.Arguments.Select(a => Evaluate(a.Expression).Value).ToArray();
				if(target is Array)
					((Array)target).SetValue(Convert(value.Value, target.GetType().GetElementType()), arguments.Select(a => System.Convert.ToInt32(a)).ToArray());
				else
					target.GetType().InvokeMember(DefaultMember(target.GetType()), BindingFlags.SetProperty | Members | BindingFlags.Instance, null, target, arguments.Concat(new object[] { value.Value }).ToArray(), CultureInfo.InvariantCulture);
				return value;
			}
			throw new EvaluationException("error CS0131: The left-hand side of an assignment must be a variable, property or indexer");
		}

		Result Binary(BinaryExpressionSyntax binary)
		{
			if(binary.IsKind(SyntaxKind.LogicalAndExpression))
				return new Result((bool)Evaluate(binary.Left).Value && (bool)Evaluate(binary.Right).Value, typeof(bool));
			if(binary.IsKind(SyntaxKind.LogicalOrExpression))
				return new Result((bool)Evaluate(binary.Left).Value || (bool)Evaluate(binary.Right).Value, typeof(bool));
			object left = Evaluate(binary.Left).Value;
			object right = Evaluate(binary.Right).Value;
			string op = binary.OperatorToken.Text;
			switch(op)
			{
				case "==":
					return new Result(IsNumber(left) && IsNumber(right) ? System.Convert.ToDecimal(left) == System.Convert.ToDecimal(right) : Equals(left, right), typeof(bool));
				case "!=":
					return new Result(IsNumber(left) && IsNumber(right) ? System.Convert.ToDecimal(left) != System.Convert.ToDecimal(right) : !Equals(left, right), typeof(bool));
				case "+":
					if(left is string || right is string)
						return new Result(string.Concat(left, right), typeof(string));
					break;
			}
			return Arithmetic(op, left, right);
		}

		static bool IsNumber(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal || value is char;
		}

		static Result Arithmetic(string op, object left, object right)
		{
			if(!IsNumber(left) || !IsNumber(right))
				throw new EvaluationException("error CS0019: Operator '" + op + "' cannot be applied to these operands");
			bool real = left is float || left is double || right is float || right is double;
			bool exact = left is decimal || right is decimal;
			if(real || exact)
			{
				double a = System.Convert.ToDouble(left);
				double b = System.Convert.ToDouble(right);
				switch(op)
				{
					case "+": return new Result(exact ? (object)((decimal)a + (decimal)b) : a + b, null);
					case "-": return new Result(exact ? (object)((decimal)a - (decimal)b) : a - b, null);
					case "*": return new Result(exact ? (object)((decimal)a * (decimal)b) : a * b, null);
					case "/": return new Result(exact ? (object)((decimal)a / (decimal)b) : a / b, null);
					case "%": return new Result(a % b, null);
					case "<": return new Result(a < b, null);
					case ">": return new Result(a > b, null);
					case "<=": return new Result(a <= b, null);
					case ">=": return new Result(a >= b, null);
				}
			}
			else
			{
				long a = System.Convert.ToInt64(left);
				long b = System.Convert.ToInt64(right);
				bool wide = left is long || right is long || left is ulong || right is ulong;
				switch(op)
				{
					case "+": return Integer(a + b, wide);
					case "-": return Integer(a - b, wide);
					case "*": return Integer(a * b, wide);
					case "/": return Integer(a / b, wide);
					case "%": return Integer(a % b, wide);
					case "<": return new Result(a < b, null);
					case ">": return new Result(a > b, null);
					case "<=": return new Result(a <= b, null);
					case ">=": return new Result(a >= b, null);
				}
			}
			// Bitwise and shift operators (&, |, ^, <<, >>) on two numbers match no case above and
			// end in this error in this stub, while the debugger computes them.
			throw new EvaluationException("The stand-in's evaluator has no operator " + op);
		}

		static Result Integer(long value, bool wide)
		{
			return wide ? new Result(value, null) : new Result((int)value, null);
		}

		/// <summary>A value as a type: numbers and strings converted, objects checked.</summary>
		static object Convert(object value, Type type)
		{
			if(value == null)
			{
				if(type.IsValueType && Nullable.GetUnderlyingType(type) == null)
					throw new EvaluationException("Cannot convert null to '" + TypeName(type) + "' because it is a non-nullable value type");
				return null;
			}
			if(type.IsInstanceOfType(value))
				return value;
			if(type.IsEnum)
				return Enum.ToObject(type, value);
			if(value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			throw new EvaluationException("Cannot convert type '" + TypeName(value.GetType()) + "' to '" + TypeName(type) + "'");
		}

		/// <summary>The type a name (or type syntax) stands for when it is not a local; else null.</summary>
		Type TypeOf(ExpressionSyntax syntax)
		{
			if(syntax is PredefinedTypeSyntax)
				return HostCompiler.PredefinedType(((PredefinedTypeSyntax)syntax).Keyword.Text);
			if(syntax is ArrayTypeSyntax)
			{
				Type element = TypeOf(((ArrayTypeSyntax)syntax).ElementType);
				return element != null ? element.MakeArrayType() : null;
			}
			string dotted = DottedName(syntax);
			if(dotted == null || Local(dotted.Split('.')[0]) != null)
				return null;
			return ResolveType(dotted);
		}

		static string DottedName(ExpressionSyntax syntax)
		{
			if(syntax is IdentifierNameSyntax)
				return ((IdentifierNameSyntax)syntax).Identifier.ValueText;
			if(syntax is QualifiedNameSyntax)
			{
				string left = DottedName(((QualifiedNameSyntax)syntax).Left);
				return left != null ? left + "." + ((QualifiedNameSyntax)syntax).Right.Identifier.ValueText : null;
			}
			if(syntax is MemberAccessExpressionSyntax)
			{
				string left = DottedName(((MemberAccessExpressionSyntax)syntax).Expression);
				return left != null ? left + "." + ((MemberAccessExpressionSyntax)syntax).Name.Identifier.ValueText : null;
			}
			if(syntax is AliasQualifiedNameSyntax)
				return DottedName(((AliasQualifiedNameSyntax)syntax).Name);
			return null;
		}

		/// <summary>
		/// A type by its full name (or C# keyword): declared in the solution's sources (the project that
		/// declares it compiled in memory), else among the loaded assemblies, else in the framework.
		/// </summary>
		public Type ResolveType(string name)
		{
			if(string.IsNullOrEmpty(name))
				return null;
			Type type = HostCompiler.PredefinedType(name);
			if(type != null)
				return type;
			if(name.EndsWith("[]"))
			{
				Type element = ResolveType(name.Substring(0, name.Length - 2));
				return element != null ? element.MakeArrayType() : null;
			}
			type = FromSources(name);
			if(type != null)
				return type;
			foreach(string candidate in ReflectionNames(name))
			{
				foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = assembly.GetType(candidate);
					if(type != null)
						return type;
				}
			}
			for(int dot = name.LastIndexOf('.'); dot > 0; dot = name.LastIndexOf('.', dot - 1))
			{
				Assembly assembly;
				try
				{
#pragma warning disable 618
					assembly = Assembly.LoadWithPartialName(name.Substring(0, dot));
#pragma warning restore 618
				}
				catch(Exception)
				{
					continue;
				}
				if(assembly != null)
					foreach(string candidate in ReflectionNames(name))
					{
						type = assembly.GetType(candidate);
						if(type != null)
							return type;
					}
			}
			return null;
		}

		/// <summary>A C# name as reflection names it: A.B.C, then A.B+C and so on for nested types.</summary>
		static IEnumerable<string> ReflectionNames(string name)
		{
			yield return name;
			string candidate = name;
			for(int dot = candidate.LastIndexOf('.'); dot > 0; dot = candidate.LastIndexOf('.'))
			{
				candidate = candidate.Substring(0, dot) + "+" + candidate.Substring(dot + 1);
				yield return candidate;
			}
		}

		/// <summary>A type the solution's C# sources declare: its project compiled in memory (else its file alone).</summary>
		Type FromSources(string name)
		{
			foreach(HostProject project in ((HostSolution)dte.Solution).ProjectList)
			{
				List<HostProjectItem> items = HostCompiler.CSharpItems(project).ToList();
				Dictionary<HostProjectItem, SyntaxTree> trees = items.ToDictionary(i => i, i => CSharpSyntaxTree.ParseText(HostCompiler.Source(i), path: i.FullPath));
				HostProjectItem declaring = items.FirstOrDefault(i => Declares(trees[i].GetRoot(), name));
				if(declaring == null)
					continue;
				string reflectionName = ReflectionName(trees[declaring].GetRoot(), name);
				Exception failure = null;
				foreach(IEnumerable<HostProjectItem> part in new IEnumerable<HostProjectItem>[] { items, new[] { declaring } })
				{
					try
					{
						return Compiled(project, part.Select(i => trees[i]).ToList()).GetType(reflectionName, true);
					}
					catch(Exception exception)
					{
						failure = failure ?? exception;
					}
				}
				throw new EvaluationException("The source of " + name + " in " + project.Name + " does not compile: " + failure.Message);
			}
			return null;
		}

		Assembly Compiled(HostProject project, List<SyntaxTree> trees)
		{
			string key = project.FullName + "\n" + string.Join("\n", trees.Select(t => t.FilePath + "\n" + t.GetText().ToString().GetHashCode()).ToArray());
			Assembly assembly;
			if(!compiled.TryGetValue(key, out assembly))
				compiled[key] = assembly = HostCompiler.Load(project.Name + ".Debug" + compiled.Count, trees, project);
			return assembly;
		}

		/// <summary>The full C# names (A.B.Outer.Inner) of the types a file declares, with their reflection names.</summary>
		static IEnumerable<KeyValuePair<string, string>> DeclaredTypes(SyntaxNode root)
		{
			foreach(SyntaxNode node in root.DescendantNodes().Where(n => n is BaseTypeDeclarationSyntax || n is DelegateDeclarationSyntax))
			{
				string name = node is BaseTypeDeclarationSyntax ? ((BaseTypeDeclarationSyntax)node).Identifier.ValueText : ((DelegateDeclarationSyntax)node).Identifier.ValueText;
				string csharp = name;
				string reflection = name;
				foreach(SyntaxNode outer in node.Ancestors())
				{
					if(outer is BaseTypeDeclarationSyntax)
					{
						csharp = ((BaseTypeDeclarationSyntax)outer).Identifier.ValueText + "." + csharp;
						reflection = ((BaseTypeDeclarationSyntax)outer).Identifier.ValueText + "+" + reflection;
					}
					else if(outer is NamespaceDeclarationSyntax)
					{
						csharp = ((NamespaceDeclarationSyntax)outer).Name + "." + csharp;
						reflection = ((NamespaceDeclarationSyntax)outer).Name + "." + reflection;
					}
				}
				yield return new KeyValuePair<string, string>(csharp.Replace(" ", ""), reflection.Replace(" ", ""));
			}
		}

		static bool Declares(SyntaxNode root, string name)
		{
			return DeclaredTypes(root).Any(t => t.Key == name);
		}

		static string ReflectionName(SyntaxNode root, string name)
		{
			return DeclaredTypes(root).First(t => t.Key == name).Value;
		}

		#region Showing values
		/// <summary>A type's name as the C# debugger shows it (int, string, System.Data.DataSet, int[]).</summary>
		public static string TypeName(Type type)
		{
			if(type == null)
				return "object";
			if(type.IsArray)
				return TypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
			if(Nullable.GetUnderlyingType(type) != null)
				return TypeName(Nullable.GetUnderlyingType(type)) + "?";
			foreach(string keyword in new[] { "bool", "byte", "sbyte", "char", "short", "ushort", "int", "uint", "long", "ulong", "float", "double", "decimal", "string", "object", "void" })
				if(HostCompiler.PredefinedType(keyword) == type)
					return keyword;
			if(type.IsGenericType)
			{
				string name = type.GetGenericTypeDefinition().FullName;
				name = name.Substring(0, name.IndexOf('`'));
				return name.Replace('+', '.') + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName).ToArray()) + ">";
			}
			return (type.FullName ?? type.Name).Replace('+', '.');
		}

		/// <summary>A string in quotes with C#'s escapes.</summary>
		public static string Quote(string text, char quote = '"')
		{
			StringBuilder result = new StringBuilder();
			result.Append(quote);
			foreach(char c in text)
			{
				switch(c)
				{
					case '\\': result.Append("\\\\"); break;
					case '\0': result.Append("\\0"); break;
					case '\a': result.Append("\\a"); break;
					case '\b': result.Append("\\b"); break;
					case '\f': result.Append("\\f"); break;
					case '\n': result.Append("\\n"); break;
					case '\r': result.Append("\\r"); break;
					case '\t': result.Append("\\t"); break;
					case '\v': result.Append("\\v"); break;
					default:
						if(c == quote)
							result.Append('\\');
						result.Append(c);
						break;
				}
			}
			return result.Append(quote).ToString();
		}

		/// <summary>A value as the C# debugger shows it.</summary>
		public string Format(object value)
		{
			if(value == null)
				return "null";
			if(value is string)
				return Quote((string)value);
			// A char shows its code in decimal even in hex display mode in this stub. Visual
			// Studio's debugger shows it in hexadecimal there, as 0x0061 'a'.
			if(value is char)
				return ((int)(char)value).ToString(CultureInfo.InvariantCulture) + " " + Quote(value.ToString(), '\'');
			if(value is bool)
				return (bool)value ? "true" : "false";
			if(value is Enum)
				return value.ToString().Replace(", ", " | ");
			if(value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
			{
				if(Hex)
					return "0x" + ((IFormattable)value).ToString("x" + (System.Runtime.InteropServices.Marshal.SizeOf(value) * 2), CultureInfo.InvariantCulture);
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			}
			if(value is float || value is double || value is decimal)
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			if(value is Array)
				return "{" + TypeName(value.GetType().GetElementType()) + "[" + ((Array)value).Length + "]}";
			return "{" + value + "}";
		}
		#endregion
	}

	/// <summary>An expression of the break: its value, type and members, or why it has no value.</summary>
	public class HostExpression : Expression
	{
		HostEvaluator evaluator;
		object value;
		Type type;
		string error;
		Action<object> assign;

		internal HostExpression(HostEvaluator evaluator, string name, object value, Type type, string error, Action<object> assign)
		{
			this.evaluator = evaluator;
			Name = name;
			this.value = value;
			this.type = type ?? (value != null ? value.GetType() : typeof(object));
			this.error = error;
			this.assign = assign;
		}

		internal static HostExpression Failed(HostEvaluator evaluator, string name, string error)
		{
			return new HostExpression(evaluator, name, null, null, error, null);
		}

		/// <summary>The value itself (null for an invalid expression).</summary>
		public object Object { get { return value; } }

		public string Name { get; private set; }
		public bool IsValidValue { get { return error == null; } }

		/// <summary>The declared type, and the object's own type in braces where that differs.</summary>
		public string Type
		{
			get
			{
				if(error != null)
					return "";
				string declared = HostEvaluator.TypeName(type);
				// A nullable value type with a value boxes to its underlying type, so an int?
				// holding 3 shows as int? {int} in this stub, where the debugger's Type reads just
				// int?.
				return value != null && value.GetType() != type ? declared + " {" + HostEvaluator.TypeName(value.GetType()) + "}" : declared;
			}
		}

		/// <summary>
		/// The value as the C# debugger shows it (a string in quotes with its escapes), or the error;
		/// setting it evaluates the text given and stores it in the local, field or property.
		/// </summary>
		public string Value
		{
			get { return error ?? evaluator.Format(value); }
			set
			{
				if(assign == null)
					throw new COMException("The expression " + Name + " can't be assigned to.");
				object newValue = evaluator.Evaluate(value);
				if(newValue != null && !type.IsInstanceOfType(newValue))
					newValue = System.Convert.ChangeType(newValue, type, CultureInfo.InvariantCulture);
				assign(newValue);
				this.value = newValue;
			}
		}

		/// <summary>The members of the value: an array's elements, else the object's fields and properties.</summary>
		public Expressions DataMembers
		{
			get
			{
				List<HostExpression> members = new List<HostExpression>();
				if(error != null || value == null || value is string || value.GetType().IsPrimitive || value is Enum || value is decimal)
					return new HostExpressions(members);
				if(value is Array)
				{
					Array array = (Array)value;
					// The loop stops at once for an array of rank above one, so such an array
					// lists no elements in this stub. The debugger lists each element by its
					// indices, as [0, 1].
					for(int index = 0; index < array.Length && array.Rank == 1; index++)
					{
						int at = index;
						members.Add(new HostExpression(evaluator, "[" + index + "]", array.GetValue(index), array.GetType().GetElementType(), null, delegate(object v) { array.SetValue(v, at); }));
					}
					return new HostExpressions(members);
				}
				BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				foreach(PropertyInfo property in value.GetType().GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead).OrderBy(p => p.Name))
				{
					if(members.Any(m => m.Name == property.Name))
						continue;
					try
					{
						PropertyInfo member = property;
						members.Add(new HostExpression(evaluator, property.Name, property.GetValue(value, null), property.PropertyType, null, property.CanWrite ? (Action<object>)delegate(object v) { member.SetValue(value, v, null); } : null));
					}
					catch(Exception exception)
					{
						members.Add(Failed(evaluator, property.Name, HostEvaluator.Message(exception)));
					}
				}
				foreach(FieldInfo info in value.GetType().GetFields(flags).Where(f => !f.Name.Contains("<")).OrderBy(f => f.Name))
				{
					if(members.Any(m => m.Name == info.Name))
						continue;
					FieldInfo member = info;
					members.Add(new HostExpression(evaluator, info.Name, info.GetValue(value), info.FieldType, null, delegate(object v) { member.SetValue(value, v); }));
				}
				return new HostExpressions(members);
			}
		}

		public override string ToString()
		{
			return Name + " = " + Value;
		}
	}

	public class HostExpressions : Expressions
	{
		List<HostExpression> list;

		internal HostExpressions(IEnumerable<HostExpression> expressions)
		{
			list = expressions.ToList();
		}

		public List<HostExpression> List { get { return list; } }
		public int Count { get { return list.Count; } }

		/// <summary>An expression by 1-based index or by name.</summary>
		public Expression Item(object index)
		{
			if(index is string)
				return list.First(e => e.Name == (string)index);
			return list[System.Convert.ToInt32(index) - 1];
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}
	}
}
