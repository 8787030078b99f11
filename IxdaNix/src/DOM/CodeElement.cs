using System;
using EnvDTE;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// This is the base class for all code elements which are available in the IDE.
	/// Great care has been given to ensure that objects of this type are instantiated
	/// once for a given actual ide object.
	/// </summary>
	public class CodeElement : IComparable
	{
		private static Hashtable instances;

		protected internal EnvDTE.CodeElement element;
		protected internal CodeFile parentCodeFile;

		//static constructor is required to properly initialize the instances table 
		static CodeElement() 
		{
			instances = new Hashtable();
		}
		//This static factory is the preferred method for instantiating a new CodeElement
		internal static CodeElement GetInstance(EnvDTE.CodeElement CodeElement)
		{
			CodeElement instance = instances[CodeElement] as CodeElement;
			if(instance == null){
				instance = new CodeElement(CodeElement);
				TrackInstance(instance);
			}
			return instance;
		}
		//This routine is called by GetInstance to track unique instances of objects
		private static void TrackInstance(CodeElement CodeElement)
		{
			if(!instances.ContainsKey(CodeElement.element)){
				instances.Add(CodeElement.element, CodeElement);
			}
		}
		//This routine removes the identifier from the hashtable
		private static void RemoveInstance(CodeElement CodeElement)
		{
			if(instances.ContainsKey(CodeElement.element)){
				instances.Remove(CodeElement.element);
			}
		}

		/// <summary>
		/// A protected/internal constructor is required by derived classes for use with
		/// the static GetInstance routine.
		/// </summary>
		protected internal CodeElement() {}

		/// <summary>
		/// Constructor for a CodeElement with an ide code element as its parameter
		/// </summary>
		/// <param name="element"></param>
		protected CodeElement(EnvDTE.CodeElement element)
		{
			this.element = element;
		}

		protected internal bool IsDisposed
		{
			get {
				return (element == null);
			}
		}

		internal void Dispose()
		{
			if(!IsDisposed) {
				element = null;
			}
		}
		~CodeElement()
		{
			Dispose();
		}
		#region public read-only properties
		/// <summary>
		/// Get a new collection with all the children of this code element
		/// </summary>
		public CodeElements Children
		{
			get {
				try{
					if(element.Children != null){
						return new CodeElements(element.Children, parentCodeFile);
					}
				}catch(NotImplementedException){
				}catch(Exception e){
					Globals.PublishError(e);
				}
				return null;
			}
		}
		/// <summary>
		/// Get the first parent CodeFile which contains the element
		/// </summary>
		public CodeFile CodeFile
		{
			get {
				return parentCodeFile;
			}
		}
		/// <summary>
		/// Get the underlying raw CodeElement object
		/// </summary>
		public object Object
		{
			get {
				return element;
			}
		}
		public TextPoint EndPoint
		{	//the end point is in the IDE and is inclusive of the
			//closing braces.
			get {
				return TextPoint.GetInstance(element.EndPoint);
			}
		}
		public FileSpan FileSpan
		{	//a file span encompasses all the code for this item, including comments and attributions
			get {
				return new FileSpan(this);
			}
		}
		/// <summary>
		/// Get the access qualified name of the item.
		/// </summary>
		public string FullName
		{
			get {
				return element.FullName;
			}
		}
		public bool IsCodeType
		{
			get {
				return element.IsCodeType;
			}
		}
		/// <summary>
		/// Get the kind of code element this is (class, enum, property, parameter, etc.)
		/// </summary>
		public ElementKind Kind
		{
			get {
				return (ElementKind)element.Kind;
			}
		}
		/// <summary>
		/// Get the development language in which this element is defined
		/// </summary>
		public CodeLanguage Language
		{
			get {
				return Solution.ConvertLanguageFromGUID(element.Language);
			}
		}
		/// <summary>
		/// Get the name of the element (not including namespace)
		/// </summary>
		public string Name
		{
			get {
				return element.Name;
			}
			set {
				element.Name = value;
			}
		}
		/// <summary>
		/// Get the project item which is parent to this code element
		/// </summary>
		public ProjectItem ProjectItem
		{
			get {
				return DOM.ProjectItem.GetInstance(element.ProjectItem);
			}
		}
		public TextPoint StartPoint
		{	//the start point is in the IDE and is inclusive of the
			//first comment line or opening of the first attribute
			get {
				return TextPoint.GetInstance(element.StartPoint);
			}
		}
		/// <summary>
		/// Get the full namespace name
		/// </summary>
		public string TypeName
		{
			get {
				string typeName = FullName;
				// Strips ".Name" from the end of FullName. For example, "A.B.C" with Name "C"
				// gives "A.B". A top-level name equal to FullName is returned unchanged.
				if(typeName.EndsWith(Name) && typeName != Name) {
					typeName = typeName.Substring(0, typeName.Length - Name.Length - 1);
				}
				return typeName;
			}
		}
		#endregion

		#region public methods and routines
		/// <summary>
		/// Returns null if the IDE cannot supply this part for the element. The error is published
		/// rather than thrown.
		/// </summary>
		internal FileSpan SpanOfPart(ElementPart part)
		{
			try{
				EnvDTE.TextPoint startPoint = element.GetStartPoint((vsCMPart)part);
				EnvDTE.TextPoint endPoint = element.GetEndPoint((vsCMPart)part);
				return new FileSpan(startPoint, endPoint);
			}catch(Exception e){
				Globals.PublishError(e);
				return null;
			}
		}

		/// <summary>
		/// Depth-first search. An element of the requested kind that contains the point wins over
		/// its children, so the outermost match is returned.
		/// </summary>
		protected internal virtual CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
			CodeElement found;
			if(Kind == kind && FileSpan.Contains(point)) {
				return this;
			}
			if(Children != null && Children.Count > 0) {
				foreach(CodeElement child in Children) {
					found = child.CodeElementFromPoint(kind, point);
					if(found != null) {
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Matches the exact runtime type only, not subclasses. It searches the whole subtree, and
		/// the result is left unsorted, in traversal order.
		/// </summary>
		public virtual CodeElements GetChildrenOfType(Type type)
		{
			CodeElements found = new CodeElements(parentCodeFile);
			try {
				if(Children != null && Children.Count > 0) {
					foreach(CodeElement child in Children) {
						if(child.GetType() == type) {
							found.Add(child);
						}
						found.AppendFrom(child.GetChildrenOfType(type));
					}
				}
			}catch(Exception e) {
				Globals.PublishError(e);
			}
			return found;
		}

		/// <summary>
		/// This private utility routine adds to the name a string
		/// that encodes the kind of object, but which is constructed so
		/// a simple string comparsion will give the desired ordering from
		/// namespaces first, down to attributes and parameters.
		/// </summary>
		/// <returns></returns>
		private string CompareKey()
		{
			string [] prefixOrder = new string[] {
				"Namespace","Enum","Struct","Interface","Class","Variable","Delegate",
				"Property","Function","Attribute","Parameter"};
			string preKey = new string('z',99);  //default to very last
			for(int i=0; i<prefixOrder.Length;i++) {
				if(prefixOrder[i].ToLower() == this.Kind.ToString().ToLower()) {
					preKey = new string('z',i);
					break;
				}
			}
			preKey += Name;
			return preKey;
		}
		#endregion

		#region IComparable interface
		//This allows the collection of code items to sort into an order that makes sense.
		public int CompareTo(object obj)
		{
			string thisKey = this.CompareKey();
			string thatKey = ((CodeElement)obj).CompareKey();
			return thisKey.CompareTo(thatKey);
		}
		#endregion

	}
}
