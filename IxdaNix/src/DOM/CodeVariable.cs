using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Cached wrapper for an EnvDTE.CodeVariable; one instance per element.
	/// </summary>
	public class CodeVariable : CodeElement
	{
		private static Hashtable instances;

		static CodeVariable() 
		{
			instances = new Hashtable();
		}

		internal static new CodeVariable GetInstance(EnvDTE.CodeVariable CodeVariable) 
		{
			CodeVariable instance = (CodeVariable) instances[CodeVariable];
			if (instance == null) 
			{
				instance = new CodeVariable(CodeVariable);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeVariable CodeVariable) 
		{
			if (!instances.ContainsKey(CodeVariable.element))
			{
				instances.Add(CodeVariable.element, CodeVariable);
			}
		}

		private static void RemoveInstance(CodeVariable CodeVariable) 
		{
			if (instances.ContainsKey(CodeVariable.element))
			{
				instances.Remove(CodeVariable.element);
			}
		}

		private CodeVariable() {}

		private CodeVariable(EnvDTE.CodeVariable element)
			:base ((EnvDTE.CodeElement)element) 
		{}

		/// <summary>
		/// Removes the cache entry before the base Dispose clears the element key, so a later
		/// GetInstance builds a new wrapper.
		/// </summary>
		internal new void Dispose()
		{
			if (!this.IsDisposed)
			{
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeVariable() 
		{
			this.Dispose();
		}

		/// <summary>
		/// Gets and sets the access of the member variable.
		/// </summary>
		public ElementAccess Access 
		{
			get { return (ElementAccess)((EnvDTE.CodeVariable) element).Access; } 
			set { ((EnvDTE.CodeVariable) element).Access = (vsCMAccess)value; }
		}
		
		/// <summary>
		/// Gets a list of attributes of the member variable.
		/// </summary>
		public CodeElements Attributes 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeVariable) element).Attributes == null || ((EnvDTE.CodeVariable) element).Attributes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeVariable) element).Attributes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets and sets the comment associated with the member variable.
		/// </summary>
		public string Comment 
		{
			get { return ((EnvDTE.CodeVariable) element).Comment; } 
			set { ((EnvDTE.CodeVariable) element).Comment = value; }
		}
		
		/// <summary>
		/// Gets and sets the XML documentation comment associated with the member variable.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeVariable) element).DocComment; } 
			set { ((EnvDTE.CodeVariable) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets and sets whether or not the member variable is a constant.
		/// </summary>
		public bool IsConstant 
		{
			get { return ((EnvDTE.CodeVariable) element).IsConstant; } 
			set { ((EnvDTE.CodeVariable) element).IsConstant = value; }
		}
		
		/// <summary>
		/// Gets and sets whether or not the member variable is static (known as Shared in VB .NET).
		/// </summary>
		public bool IsShared 
		{
			get { return ((EnvDTE.CodeVariable) element).IsShared; } 
			set { ((EnvDTE.CodeVariable) element).IsShared = value; }
		}
		
		/// <summary>
		/// Gets and sets the data type of the item.
		/// </summary>
		public CodeTypeRef Type 
		{
			// A new CodeTypeRef is made on every read.
			get { return new CodeTypeRef(((EnvDTE.CodeVariable) element).Type); } 
			set { ((EnvDTE.CodeVariable) element).Type = (EnvDTE.CodeTypeRef) value.Object; }
		}

		/// <summary>
		/// A variable holds no members, so only its attributes are searched after the variable
		/// itself.
		/// </summary>
		protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
			if (this.Kind == kind && this.FileSpan.Contains(point))
				return this;

			if (this.Attributes != null && this.Attributes.Count > 0)
			{
				foreach (CodeElement element in this.Attributes)
				{
					CodeElement codeElement = element.CodeElementFromPoint(kind, point);
					if (codeElement != null)
						return codeElement;
				}
			}

			return null;
		}

		public override CodeElements GetChildrenOfType(Type type)
		{
			CodeElements candidateElements = new CodeElements(parentCodeFile);
			try
			{
				// These element types cannot occur inside a variable, so the result is empty.
				if (type == typeof(CodeNamespace) || type == typeof(CodeClass) || type == typeof(CodeFunction) || type == typeof(CodeProperty) || type == typeof(CodeStruct) || type == typeof(CodeEnum))
					return candidateElements;

				CodeElements elements = null;
				// Only a request for attributes walks anything; all other types return empty.
				if (type == typeof(CodeAttribute))
					elements = this.Attributes;
				else
					return candidateElements;

				if (elements != null && elements.Count > 0)
				{
					foreach (CodeElement element in elements)
					{
						if (element.GetType() == type)
							candidateElements.Add(element);

						candidateElements.AppendFrom(element.GetChildrenOfType(type));
					}
				}
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}

			return candidateElements;
		}
	}
}
