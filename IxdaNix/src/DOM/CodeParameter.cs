/*
 * Wraps an EnvDTE parameter behind the shared static cache, reading the doc comment and type
 * through to the wrapped element. The only children searched for a parameter are its attributes,
 * so both point lookup and type search stop at that collection.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	public class CodeParameter : CodeElement
	{
		private static Hashtable instances;

		static CodeParameter() 
		{
			instances = new Hashtable();
		}

		internal static new CodeParameter GetInstance(EnvDTE.CodeParameter CodeParameter) 
		{
			// Keyed by the EnvDTE parameter object; a miss builds a new wrapper and registers it.
			CodeParameter instance = (CodeParameter) instances[CodeParameter];
			if (instance == null) 
			{
				instance = new CodeParameter(CodeParameter);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeParameter CodeParameter) 
		{
			if (!instances.ContainsKey(CodeParameter.element))
			{
				instances.Add(CodeParameter.element, CodeParameter);
			}
		}

		private static void RemoveInstance(CodeParameter CodeParameter) 
		{
			if (instances.ContainsKey(CodeParameter.element))
			{
				instances.Remove(CodeParameter.element);
			}
		}

		private CodeParameter() {}

		private CodeParameter(EnvDTE.CodeParameter element)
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

		~CodeParameter() 
		{
			this.Dispose();
		}

		/// <summary>
		/// Gets a list of attributes of the parameter.
		/// </summary>
		public CodeElements Attributes 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeParameter) element).Attributes == null || ((EnvDTE.CodeParameter) element).Attributes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeParameter) element).Attributes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}

		/// <summary>
		/// Gets and sets the XML documentation comment associated with the parameter.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeParameter) element).DocComment; } 
			set { ((EnvDTE.CodeParameter) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets and sets the type of the parameter.
		/// </summary>
		public CodeTypeRef Type 
		{
			// Each read builds a new CodeTypeRef around the current DTE type, so two reads return
			// different wrapper objects.
			get { return new CodeTypeRef(((EnvDTE.CodeParameter) element).Type); }
			// The setter unwraps the given CodeTypeRef to its underlying EnvDTE object through
			// Object.
			set { ((EnvDTE.CodeParameter) element).Type = (EnvDTE.CodeTypeRef) value.Object; } 
		}

		/// <summary>
		/// Checks the parameter itself first, then each attribute in turn, and returns null when
		/// neither matches the kind and point.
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
				// Namespaces, classes, functions and properties cannot occur inside a parameter,
				// so those requests return an empty list at once.
				if (type == typeof(CodeNamespace) || type == typeof(CodeClass) || type == typeof(CodeFunction) || type == typeof(CodeProperty))
					return candidateElements;

				CodeElements elements = null;
				// Attributes are the only child collection searched. Any other requested type,
				// such as CodeParameter, also yields an empty list.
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
