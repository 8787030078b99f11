/*
 * Wraps a Visual Studio code-model delegate, using the same per-object wrapper cache, collection
 * wrapping and error publishing as the other DOM wrappers. GetChildrenOfType searches Parameters,
 * Attributes or Members depending on the requested type. CodeElementFromPoint instead walks the
 * base Children collection. Access, Comment and DocComment let DTE exceptions reach the caller.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wrapper for EnvDTE.CodeDelegate
	/// </summary>
	public class CodeDelegate : CodeElement
	{
		/// <summary>
		/// Keyed by the wrapped DTE delegate; GetInstance adds entries and Dispose removes them.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		/// <summary>
		/// A table hit returns the existing wrapper, so two lookups of the same delegate give the
		/// same object until it is disposed.
		/// </summary>
		internal static CodeDelegate GetInstance(EnvDTE.CodeDelegate CodeDelegate)
		{
			CodeDelegate instance = (CodeDelegate)instances[CodeDelegate];
			if(instance==null)
			{
				instance = new CodeDelegate(CodeDelegate);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeDelegate CodeDelegate)
		{
			if (!instances.ContainsKey(CodeDelegate.element))
			{
				instances.Add(CodeDelegate.element, CodeDelegate);
			}
		}

		private static void RemoveInstance(CodeDelegate CodeDelegate)
		{
			if (instances.ContainsKey(CodeDelegate.element))
			{
				instances.Remove(CodeDelegate.element);
			}
		}

		private CodeDelegate(){}

		private CodeDelegate(EnvDTE.CodeDelegate element) : base((EnvDTE.CodeElement)element){}
		
		/// <summary>
		/// Removes the table entry before the base cleanup, and does nothing if the wrapper is
		/// already disposed.
		/// </summary>
		internal void Dispose()
		{
			if (!this.IsDisposed)
			{
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeDelegate()
		{
			Dispose();
		}

		public ElementAccess Access
		{
			get
			{
				return (ElementAccess)((EnvDTE.CodeDelegate)element).Access;
			}
			set
			{
				((EnvDTE.CodeDelegate)element).Access = (vsCMAccess)value;
			}
		}

		public CodeElements Attributes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeDelegate)element).Attributes == null ||
						((EnvDTE.CodeDelegate)element).Attributes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeDelegate)element).Attributes, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}

		/// <summary>
		/// Goes through CodeClass.GetInstance, so the returned wrapper is shared with any other
		/// lookup of that DTE class.
		/// </summary>
		public CodeClass BaseClass
		{
			get
			{
				return CodeClass.GetInstance(((EnvDTE.CodeDelegate)element).BaseClass);
			}
		}

		public CodeElements Bases
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeDelegate)element).Bases == null ||
						((EnvDTE.CodeDelegate)element).Bases.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeDelegate)element).Bases, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		public string Comment
		{
			get
			{
				return ((EnvDTE.CodeDelegate)element).Comment;
			}
			set
			{
				((EnvDTE.CodeDelegate)element).Comment = value;
			}
		}
		
		public CodeElements DerivedTypes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeDelegate)element).DerivedTypes == null ||
						((EnvDTE.CodeDelegate)element).DerivedTypes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeDelegate)element).DerivedTypes, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		public string DocComment
		{
			get
			{
				return ((EnvDTE.CodeDelegate)element).DocComment;
			}
			set
			{
				((EnvDTE.CodeDelegate)element).DocComment = value;
			}
		}

		public CodeElements Members
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeDelegate)element).Members == null ||
						((EnvDTE.CodeDelegate)element).Members.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeDelegate)element).Members, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		public CodeNamespace Namespace
		{
			get
			{
				return CodeNamespace.GetInstance(((EnvDTE.CodeDelegate)element).Namespace);
			}
		}
		
		/// <summary>
		/// Unlike Members, this skips the null-or-empty check, so a parameterless delegate still
		/// yields a collection object rather than null. DTE exceptions propagate to the caller.
		/// </summary>
		public CodeElements Parameters
		{
			get
			{
				return new CodeElements(((EnvDTE.CodeDelegate)element).Parameters, parentCodeFile);
			}
		}
		
		/// <summary>
		/// Each read builds a new CodeTypeRef. The setter unwraps the value through Object, so a
		/// null value throws before reaching DTE.
		/// </summary>
		public CodeTypeRef Type
		{
			get
			{
				return new CodeTypeRef(((EnvDTE.CodeDelegate)element).Type);
			}
			set
			{
				((EnvDTE.CodeDelegate)element).Type = (EnvDTE.CodeTypeRef)value.Object;
			}
		}

        /// <summary>
        /// Returns this delegate when its kind matches and the point lies in its span; otherwise it
        /// returns the first child that reports a match. Returns null when nothing covers the
        /// point.
        /// </summary>
        protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
            if (this.Kind == kind && FileSpan.Contains(point))
            {
                return this;
            }

            if (this.Children != null && Children.Count > 0)
            {
                foreach (CodeElement child in this.Children)
                {
                    CodeElement ret = child.CodeElementFromPoint(kind, point);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
		}

		/// <summary>
		/// Requests for namespaces, classes, functions or properties return an empty collection at
		/// once. For other types, parameters and attributes come from their own lists and
		/// everything else comes from Members. Each candidate is added only on an exact
		/// runtime-type match and is always searched recursively. For example, a CodeParameter
		/// request walks Parameters and also each parameter's own children.
		/// </summary>
		public override CodeElements GetChildrenOfType(System.Type type)
		{
			CodeElements codeElements = new CodeElements(this.parentCodeFile);
			CodeElements members;
			try
			{
				System.Type[] aParentTypes = new System.Type[]
					{
						typeof(CodeNamespace),
						typeof(CodeClass),
						typeof(CodeFunction),
						typeof(CodeProperty)
					};
				foreach(System.Type aType in aParentTypes)
				{
					if (aType == type)
					{
						return codeElements;
					}
				}

				if (type == typeof(CodeParameter))
				{
					members = this.Parameters;
				}
				else if (type == typeof(CodeAttribute))
				{
					members = this.Attributes;
				}
				else
				{
					members = this.Members;
				}
				if (members != null &&
					members.Count > 0)
				{
					foreach (CodeElement member in members)
					{
						if (member.GetType() == type)
						{
							codeElements.Add(member);
						}
						codeElements.AppendFrom(member.GetChildrenOfType(type));
					}
				}						
			}
			catch (Exception exception)
			{
				Globals.PublishError(exception);
			}
			return codeElements;
		}
	}
}
