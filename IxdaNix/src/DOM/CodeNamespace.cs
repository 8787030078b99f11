/*
 * Wraps an EnvDTE namespace using the same per-object static cache as the other DOM wrappers, and
 * exposes its comments and members. CodeElementFromPoint and GetChildrenOfType recurse through the
 * members only, because this wrapper exposes no attribute collection.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	public class CodeNamespace : CodeElement
	{
		private static Hashtable instances;

		static CodeNamespace() 
		{
			instances = new Hashtable();
		}

		/// <summary>
		/// A namespace reached from another wrapper, such as an interface's Namespace property,
		/// resolves here to the single cached wrapper for that EnvDTE object.
		/// </summary>
		internal static new CodeNamespace GetInstance(EnvDTE.CodeNamespace CodeNamespace) 
		{
			CodeNamespace instance = (CodeNamespace) instances[CodeNamespace];
			if (instance == null) 
			{
				instance = new CodeNamespace(CodeNamespace);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeNamespace CodeNamespace) 
		{
			if (!instances.ContainsKey(CodeNamespace.element))
			{
				instances.Add(CodeNamespace.element, CodeNamespace);
			}
		}

		private static void RemoveInstance(CodeNamespace CodeNamespace) 
		{
			if (instances.ContainsKey(CodeNamespace.element))
			{
				instances.Remove(CodeNamespace.element);
			}
		}

		private CodeNamespace() {}

		private CodeNamespace(EnvDTE.CodeNamespace element)
			:base ((EnvDTE.CodeElement)element) 
		{
		}

		internal new void Dispose()
		{
			if (!this.IsDisposed) 
			{
				// Removing the cache entry first keeps the cache from handing out this wrapper
				// after it is disposed.
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeNamespace() 
		{
			Dispose();
		}


		/// <summary>
		/// Gets or sets the comment associated with the namespace.
		/// </summary>
		public string Comment 
		{
			get { return ((EnvDTE.CodeNamespace) element).Comment; } 
			set { ((EnvDTE.CodeNamespace) element).Comment = value; }
		}

		/// <summary>
		/// Gets and sets the XML documentation comment associated with the namespace.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeNamespace) element).DocComment; } 
			set { ((EnvDTE.CodeNamespace) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets a list of members of the namespace.
		/// </summary>
		public CodeElements Members 
		{
			get 
			{
				try 
				{
					// A namespace with no members is reported as null, not as an empty collection.
					if (((EnvDTE.CodeNamespace) element).Members == null || ((EnvDTE.CodeNamespace) element).Members.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeNamespace) element).Members, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}

		protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
			// A namespace that matches the requested kind and spans the point is returned before
			// its members are searched. With nested namespaces, the outermost one containing the
			// point therefore wins.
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

			return null;
		}

		public override CodeElements GetChildrenOfType(Type type)
		{
			CodeElements candidateElements = new CodeElements(parentCodeFile);
			try
			{
				// No type is filtered out up front. Nested namespaces, classes and everything
				// below them are all walked, and each member adds itself on an exact type match,
				// then adds its own matches.
				CodeElements elements = this.Members;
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
