/*
 * Wraps an EnvDTE code-model interface so that each EnvDTE object maps to one shared wrapper, held
 * in a static table until Dispose removes it. Property getters read through to the wrapped element
 * on every call. The collection getters wrap child collections together with the parent code file.
 * CodeElementFromPoint and GetChildrenOfType walk members and attributes recursively, handing off
 * to each child's own override, to find the element under a text point or to gather every element
 * of one exact wrapper type.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	public class CodeInterface : CodeElement
	{
		/// <summary>
		/// Static cache from EnvDTE interface object to its wrapper, shared by all instances;
		/// entries stay until Dispose removes them.
		/// </summary>
		private static Hashtable instances;

		static CodeInterface() 
		{
			instances = new Hashtable();
		}

		/// <summary>
		/// The Hashtable indexer yields null for an unknown key, and that is what triggers creating
		/// and registering a new wrapper.
		/// </summary>
		internal static new CodeInterface GetInstance(EnvDTE.CodeInterface CodeInterface) 
		{
			CodeInterface instance = (CodeInterface) instances[CodeInterface];
			if (instance == null) 
			{
				instance = new CodeInterface(CodeInterface);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeInterface CodeInterface) 
		{
			// Guarded so that registering an element already in the cache keeps the first wrapper
			// and does not make Hashtable.Add throw on the duplicate key.
			if (!instances.ContainsKey(CodeInterface.element))
			{
				instances.Add(CodeInterface.element, CodeInterface);
			}
		}

		private static void RemoveInstance(CodeInterface CodeInterface) 
		{
			if (instances.ContainsKey(CodeInterface.element))
			{
				instances.Remove(CodeInterface.element);
			}
		}

		private CodeInterface() {}

		private CodeInterface(EnvDTE.CodeInterface element)
			:base ((EnvDTE.CodeElement)element) 
		{
		}

		internal new void Dispose()
		{
			if (!this.IsDisposed) 
			{
				// Unregisters before base.Dispose runs, while this wrapper still holds the element
				// it was cached under, so a later GetInstance for that object builds a fresh
				// wrapper.
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeInterface() 
		{
			Dispose();
		}

		/// <summary>
		/// Gets and sets the access of the interface.
		/// </summary>
		public ElementAccess Access 
		{
			get { return (ElementAccess)((EnvDTE.CodeInterface) element).Access; } 
			set { ((EnvDTE.CodeInterface) element).Access = (vsCMAccess)value; }
		}
		
		/// <summary>
		/// Gets a list of attributes for the interface.
		/// </summary>
		public CodeElements Attributes 
		{
			get 
			{
				try 
				{
					// A missing or empty collection comes back as null rather than an empty list,
					// so callers must null-check. Bases, DerivedTypes and Members follow the same
					// pattern.
					if (((EnvDTE.CodeInterface) element).Attributes == null || ((EnvDTE.CodeInterface) element).Attributes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeInterface) element).Attributes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					// DTE failures are reported through Globals.PublishError and turned into null,
					// so this getter does not throw.
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets a list of base interfaces for the interface.
		/// </summary>
		public CodeElements Bases 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeInterface) element).Bases == null || ((EnvDTE.CodeInterface) element).Bases.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeInterface) element).Bases, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets and sets the comment associated with the interface.
		/// </summary>
		public string Comment 
		{
			get { return ((EnvDTE.CodeInterface) element).Comment; } 
			set { ((EnvDTE.CodeInterface) element).Comment = value; }
		}
		
		/// <summary>
		/// Gets a list of types derived from the interface.
		/// </summary>
		public CodeElements DerivedTypes 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeInterface) element).DerivedTypes == null || ((EnvDTE.CodeInterface) element).DerivedTypes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeInterface) element).DerivedTypes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}

		/// <summary>
		/// Gets and sets the XML documentation comment associated with the interface.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeInterface) element).DocComment; } 
			set { ((EnvDTE.CodeInterface) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets a list of members of the interface.
		/// </summary>
		public CodeElements Members 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeInterface) element).Members == null || ((EnvDTE.CodeInterface) element).Members.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeInterface) element).Members, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets the enclosing namespace of the interface.
		/// </summary>
		public CodeNamespace Namespace 
		{
			get { return CodeNamespace.GetInstance(((EnvDTE.CodeInterface) element).Namespace); }
		}
		
		/// <summary>
		/// Search order is this element, then each member depth-first, then the attributes, and the
		/// first match wins. For example, asking for a function kind at a point inside a method
		/// body skips the interface because its kind differs, and returns what that method's own
		/// override finds.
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
				// Namespaces and classes are not searched for inside an interface, so those
				// requests end at once with an empty list.
				if (type == typeof(CodeNamespace) || type == typeof(CodeClass))
					return candidateElements;

				CodeElements elements = null;
				// For attributes, only the interface's own Attributes collection is walked; every
				// other type is searched for among the members.
				if (type == typeof(CodeAttribute))
					elements = this.Attributes;
				else
					elements = this.Members;

				if (elements != null && elements.Count > 0)
				{
					foreach (CodeElement element in elements)
					{
						// GetType equality means only the exact wrapper type matches.
						if (element.GetType() == type)
							candidateElements.Add(element);

						// Recursion also runs for members that matched, so descendants of the same
						// type follow their parent in the result.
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
