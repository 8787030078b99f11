using EnvDTE;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Attributes are available for applying metadata to the other code
	/// elements.  Usage of this feature has proliferated rapidly, especially
	/// in the area of Web Services, but also in the Interop areas and areas
	/// where persistence engines are heavily used.
	/// </summary>
	public class CodeAttribute : CodeElement
	{
		private static Hashtable instances;

		//static constructor is required to properly initialize the instances table 
		static CodeAttribute() 
		{
			instances = new Hashtable();
		}
		//This static factory is the preferred method for instantiating a new CodeAttribute
		internal static CodeAttribute GetInstance(EnvDTE.CodeAttribute CodeAttribute)
		{
			CodeAttribute instance = instances[CodeAttribute] as CodeAttribute;
			if(instance == null){
				instance = new CodeAttribute(CodeAttribute);
				TrackInstance(instance);
			}
			return instance;
		}
		//This routine is called by GetInstance to track unique instances of objects
		private static void TrackInstance(CodeAttribute CodeAttribute)
		{
			if(!instances.ContainsKey(CodeAttribute.element)){
				instances.Add(CodeAttribute.element, CodeAttribute);
			}
		}
		//The destructor calls this routine to remove the identifier from the hashtable
		private static void RemoveInstance(CodeAttribute CodeAttribute)
		{
			if(instances.ContainsKey(CodeAttribute.element)){
				instances.Remove(CodeAttribute.element);
			}
		}

		/// <summary>
		/// A private parameterless constructor prevents instantiation
		/// other than through the static GetInstance routine.
		/// </summary>
		private CodeAttribute() : base() {}

		/// <summary>
		/// Constructor with an underlying object as a parameter
		/// </summary>
		/// <param name="element"></param>
		private CodeAttribute(EnvDTE.CodeAttribute element) : base((EnvDTE.CodeElement)element){}

		/// <summary>
		/// Removes the entry from this class's table, then clears the base element reference.
		/// </summary>
		~CodeAttribute()
		{
			RemoveInstance(this);
			Dispose();
		}

		/// <summary>
		/// The actual value of an attribute is read/write
		/// </summary>
		public string Value
		{
			get {
				return ((EnvDTE.CodeAttribute)element).Value;
			}
			set {
				((EnvDTE.CodeAttribute)element).Value = value;
			}
		}

	}
}
