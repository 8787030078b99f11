using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Cached wrapper for an EnvDTE.CodeStruct; one instance per element.
	/// </summary>
	public class CodeStruct : CodeElement
	{
		private static Hashtable instances;

		static CodeStruct() 
		{
			instances = new Hashtable();
		}

		internal static new CodeStruct GetInstance(EnvDTE.CodeStruct CodeStruct) 
		{
			CodeStruct instance = (CodeStruct) instances[CodeStruct];
			if (instance == null) 
			{
				instance = new CodeStruct(CodeStruct);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeStruct CodeStruct) 
		{
			if (!instances.ContainsKey(CodeStruct.element))
			{
				instances.Add(CodeStruct.element, CodeStruct);
			}
		}

		private static void RemoveInstance(CodeStruct CodeStruct) 
		{
			if (instances.ContainsKey(CodeStruct.element))
			{
				instances.Remove(CodeStruct.element);
			}
		}

		private CodeStruct() {}

		private CodeStruct(EnvDTE.CodeStruct element)
			:base ((EnvDTE.CodeElement)element) 
		{
		}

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

		~CodeStruct()
		{
			this.Dispose();
		}

		/// <summary>
		/// Gets and sets the access of the struct.
		/// </summary>
		public ElementAccess Access 
		{
			get { return (ElementAccess)((EnvDTE.CodeStruct) element).Access; } 
			set { ((EnvDTE.CodeStruct) element).Access = (vsCMAccess)value; }
		}
		
		/// <summary>
		/// Gets a list of attributes for the struct.
		/// </summary>
		public CodeElements Attributes 
		{
			get 
			{
				try 
				{
					// The Attributes property of the EnvDTE element is read up to three times. An
					// empty collection maps to null.
					if (((EnvDTE.CodeStruct) element).Attributes == null || ((EnvDTE.CodeStruct) element).Attributes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeStruct) element).Attributes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets a list of base interfaces for the struct.
		/// </summary>
		public CodeElements Bases 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeStruct) element).Bases == null || ((EnvDTE.CodeStruct) element).Bases.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeStruct) element).Bases, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets and sets the comment associated with the struct.
		/// </summary>
		public string Comment 
		{
			get { return ((EnvDTE.CodeStruct) element).Comment; } 
			set { ((EnvDTE.CodeStruct) element).Comment = value; }
		}
		
		/// <summary>
		/// Gets a list of types derived from the struct.
		/// </summary>
		public CodeElements DerivedTypes 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeStruct) element).DerivedTypes == null || ((EnvDTE.CodeStruct) element).DerivedTypes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeStruct) element).DerivedTypes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}

		/// <summary>
		/// Gets and sets the XML documentation comment associated with the struct.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeStruct) element).DocComment; } 
			set { ((EnvDTE.CodeStruct) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets a list of interfaces implemented by the struct.
		/// </summary>
		public CodeElements ImplementedInterfaces 
		{
			get 
			{
				try 
				{
					// An empty or failed list of implemented interfaces is reported as null.
					if (((EnvDTE.CodeStruct) element).ImplementedInterfaces == null || ((EnvDTE.CodeStruct) element).ImplementedInterfaces.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeStruct) element).ImplementedInterfaces, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets and sets whether or not the struct is abstract.
		/// </summary>
		public bool IsAbstract 
		{
			get { return ((EnvDTE.CodeStruct) element).IsAbstract; } 
			set { ((EnvDTE.CodeStruct) element).IsAbstract = value; }
		}
		
		/// <summary>
		/// Gets a list of members of the struct.
		/// </summary>
		public CodeElements Members 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeStruct) element).Members == null || ((EnvDTE.CodeStruct) element).Members.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeStruct) element).Members, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets the enclosing namespace of the struct.
		/// </summary>
		public CodeNamespace Namespace 
		{
			get { return CodeNamespace.GetInstance(((EnvDTE.CodeStruct) element).Namespace); }
		}

		/// <summary>
		/// Members are searched before attributes. The struct itself is returned first if it
		/// matches, so the outermost match wins.
		/// </summary>
		protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
			if (this.Kind == kind && this.FileSpan.Contains(point))
				return this;

			if (this.Members != null && this.Members.Count > 0)
			{
				foreach (CodeElement element in this.Members)
				{
					CodeElement codeElement = element.CodeElementFromPoint(kind, point);
					if (codeElement != null)
						return codeElement;
				}
			}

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
				// Namespaces are absent inside a struct; nested classes are among the members.
				if (type == typeof(CodeNamespace))
					return candidateElements;

				// The struct's own attributes are in their own DTE collection.
				if (type == typeof(CodeAttribute) && this.Attributes != null)
					candidateElements.AppendFrom(this.Attributes);

				CodeElements elements = this.Members;
				if (elements != null && elements.Count > 0)
				{
					foreach (CodeElement element in elements)
					{
						// Exact runtime type match only; the search then recurses into each
						// member.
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
