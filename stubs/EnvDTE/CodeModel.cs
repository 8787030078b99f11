// Stand-in for Visual Studio's automation model (EnvDTE): the code model of a source file
// (FileCodeModel, CodeElement and the kinds of element). Written from the IxdaNix callers; members are
// only those the project uses. As in COM, the kinds are separate interfaces: one object implements
// CodeElement and its kind (CodeClass, CodeFunction, ...), so the callers cast between them.
using System;
using System.Collections;

namespace EnvDTE
{
	public interface FileCodeModel
	{
		CodeElements CodeElements { get; }
	}

	public interface CodeElements : IEnumerable
	{
		int Count { get; }
		CodeElement Item(object index);
	}

	public interface CodeElement
	{
		CodeElements Children { get; }
		TextPoint EndPoint { get; }
		string FullName { get; }
		bool IsCodeType { get; }
		vsCMElement Kind { get; }
		string Language { get; }
		string Name { get; set; }
		ProjectItem ProjectItem { get; }
		TextPoint StartPoint { get; }
		TextPoint GetEndPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes);
		TextPoint GetStartPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes);
	}

	public interface CodeNamespace
	{
		string Comment { get; set; }
		string DocComment { get; set; }
		CodeElements Members { get; }
	}

	/// <summary>
	/// Unlike EnvDTE's CodeClass, which carries CodeElement members such as Name, FullName, Kind
	/// and StartPoint itself, this stub has none of them, so a caller holding only a CodeClass must
	/// reach them through a CodeElement.
	/// </summary>
	public interface CodeClass
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		CodeElements Bases { get; }
		string Comment { get; set; }
		CodeElements DerivedTypes { get; }
		string DocComment { get; set; }
		CodeElements ImplementedInterfaces { get; }
		bool IsAbstract { get; set; }
		CodeElements Members { get; }
		CodeNamespace Namespace { get; }
		CodeAttribute AddAttribute(string Name, string Value, object Position = null);
		CodeElement AddBase(object Base, object Position = null);
	}

	public interface CodeStruct
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		CodeElements Bases { get; }
		string Comment { get; set; }
		CodeElements DerivedTypes { get; }
		string DocComment { get; set; }
		CodeElements ImplementedInterfaces { get; }
		bool IsAbstract { get; set; }
		CodeElements Members { get; }
		CodeNamespace Namespace { get; }
	}

	public interface CodeInterface
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		CodeElements Bases { get; }
		string Comment { get; set; }
		CodeElements DerivedTypes { get; }
		string DocComment { get; set; }
		CodeElements Members { get; }
		CodeNamespace Namespace { get; }
	}

	public interface CodeEnum
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		CodeElements Bases { get; }
		string Comment { get; set; }
		CodeElements DerivedTypes { get; }
		string DocComment { get; set; }
		CodeElements Members { get; }
		CodeNamespace Namespace { get; }
	}

	public interface CodeDelegate
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		CodeClass BaseClass { get; }
		CodeElements Bases { get; }
		string Comment { get; set; }
		CodeElements DerivedTypes { get; }
		string DocComment { get; set; }
		CodeElements Members { get; }
		CodeNamespace Namespace { get; }
		CodeElements Parameters { get; }
		CodeTypeRef Type { get; set; }
	}

	public interface CodeFunction
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		bool CanOverride { get; set; }
		string Comment { get; set; }
		string DocComment { get; set; }
		vsCMFunction FunctionKind { get; }
		bool IsOverloaded { get; }
		bool IsShared { get; set; }
		bool MustImplement { get; set; }
		CodeElements Overloads { get; }
		CodeElements Parameters { get; }
		CodeTypeRef Type { get; set; }
		string get_Prototype(int Flags = 0);
	}

	public interface CodeProperty
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		string Comment { get; set; }
		string DocComment { get; set; }
		CodeFunction Getter { get; set; }
		CodeFunction Setter { get; set; }
		CodeTypeRef Type { get; set; }
	}

	public interface CodeVariable
	{
		vsCMAccess Access { get; set; }
		CodeElements Attributes { get; }
		string Comment { get; set; }
		string DocComment { get; set; }
		bool IsConstant { get; set; }
		bool IsShared { get; set; }
		CodeTypeRef Type { get; set; }
	}

	public interface CodeParameter
	{
		CodeElements Attributes { get; }
		string DocComment { get; set; }
		CodeTypeRef Type { get; set; }
	}

	public interface CodeAttribute
	{
		string Value { get; set; }
	}

	public interface CodeTypeRef
	{
		string AsFullName { get; }
		string AsString { get; }
		CodeTypeRef ElementType { get; set; }
		int Rank { get; set; }
		vsCMTypeRef TypeKind { get; }
	}

	/// <summary>Kinds of code element (numbers as IxdaNix.DOM.ElementKind).</summary>
	public enum vsCMElement
	{
		vsCMElementOther = 0,
		vsCMElementClass = 1,
		vsCMElementFunction = 2,
		vsCMElementVariable = 3,
		vsCMElementProperty = 4,
		vsCMElementNamespace = 5,
		vsCMElementParameter = 6,
		vsCMElementAttribute = 7,
		vsCMElementInterface = 8,
		vsCMElementDelegate = 9,
		vsCMElementEnum = 10,
		vsCMElementStruct = 11,
		vsCMElementUsingStmt = 28,
		vsCMElementEvent = 38
	}

	/// <summary>Access flags (numbers as IxdaNix.DOM.ElementAccess).</summary>
	[Flags]
	public enum vsCMAccess
	{
		vsCMAccessPublic = 1,
		vsCMAccessPrivate = 2,
		vsCMAccessProject = 4,
		vsCMAccessProtected = 8,
		vsCMAccessProjectOrProtected = 12,
		vsCMAccessDefault = 32,
		vsCMAccessAssemblyOrFamily = 64,
		vsCMAccessWithEvents = 128
	}

	/// <summary>Parts of an element (numbers as IxdaNix.DOM.ElementPart).</summary>
	public enum vsCMPart
	{
		vsCMPartName = 1,
		vsCMPartAttributes = 2,
		vsCMPartHeader = 4,
		vsCMPartWhole = 8,
		vsCMPartBody = 16,
		vsCMPartNavigate = 32,
		vsCMPartAttributesWithDelimiter = 68,
		vsCMPartBodyWithDelimiter = 80,
		vsCMPartHeaderWithAttributes = 6,
		vsCMPartWholeWithAttributes = 10
	}

	/// <summary>Function kinds (numbers as IxdaNix.DOM.FunctionKind).</summary>
	[Flags]
	public enum vsCMFunction
	{
		vsCMFunctionOther = 0,
		vsCMFunctionConstructor = 1,
		vsCMFunctionPropertyGet = 2,
		vsCMFunctionPropertyLet = 4,
		vsCMFunctionPropertySet = 8,
		vsCMFunctionPutRef = 16,
		vsCMFunctionPropertyAssign = 32,
		vsCMFunctionSub = 64,
		vsCMFunctionFunction = 128,
		vsCMFunctionTopLevel = 256,
		vsCMFunctionDestructor = 512,
		vsCMFunctionOperator = 1024,
		vsCMFunctionVirtual = 2048,
		vsCMFunctionPure = 4096,
		vsCMFunctionConstant = 8192,
		vsCMFunctionShared = 16384,
		vsCMFunctionInline = 32768
	}

	/// <summary>Type kinds (numbers as IxdaNix.DOM.DataType).</summary>
	public enum vsCMTypeRef
	{
		vsCMTypeRefOther = 0,
		vsCMTypeRefCodeType = 1,
		vsCMTypeRefArray = 2,
		vsCMTypeRefVoid = 3,
		vsCMTypeRefPointer = 4,
		vsCMTypeRefString = 5,
		vsCMTypeRefObject = 6,
		vsCMTypeRefByte = 7,
		vsCMTypeRefChar = 8,
		vsCMTypeRefShort = 9,
		vsCMTypeRefInt = 10,
		vsCMTypeRefLong = 11,
		vsCMTypeRefFloat = 12,
		vsCMTypeRefDouble = 13,
		vsCMTypeRefDecimal = 14,
		vsCMTypeRefBool = 15,
		vsCMTypeRefVariant = 16
	}
}
