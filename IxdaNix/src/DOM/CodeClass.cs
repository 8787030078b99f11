/*
 * Wraps a Visual Studio code-model class so the rest of the DOM can read and edit it through local
 * types. GetInstance keeps one wrapper per DTE class in a static table, and Dispose removes it, so
 * a disposed wrapper is replaced by a new one on the next request. Some collection properties wrap
 * the DTE collection directly and return null when it is missing, empty or fails. Others walk the
 * member tree through GetChildrenOfType and return an empty collection instead.
 * CodeElementFromPoint and GetChildrenOfType both recurse depth-first through Members, calling the
 * same method on each child wrapper.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wrapper for EnvDTE.CodeClass
	/// </summary>
	public class CodeClass : CodeElement
	{
		/// <summary>
		/// Maps each wrapped DTE class to its wrapper and is shared by all CodeClass instances; it
		/// changes only through TrackInstance and RemoveInstance.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		/// <summary>
		/// Hashtable gives null for a missing key, so a miss builds and tracks a new wrapper.
		/// Repeated calls for the same DTE class therefore return the same object until it is
		/// disposed. A null argument makes the lookup throw ArgumentNullException.
		/// </summary>
		internal static CodeClass GetInstance(EnvDTE.CodeClass CodeClass)
		{
			CodeClass instance = (CodeClass)instances[CodeClass];
			if(instance==null)
			{
				instance = new CodeClass(CodeClass);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeClass CodeClass)
		{
			// The check keeps Hashtable.Add from throwing on a duplicate key.
			if (!instances.ContainsKey(CodeClass.element))
			{
				instances.Add(CodeClass.element, CodeClass);
			}
		}

		private static void RemoveInstance(CodeClass CodeClass)
		{
			if (instances.ContainsKey(CodeClass.element))
			{
				instances.Remove(CodeClass.element);
			}
		}

		private CodeClass(){}

		private CodeClass(EnvDTE.CodeClass element) : base((EnvDTE.CodeElement)element)
		{
		}
		
		/// <summary>
		/// RemoveInstance runs before base.Dispose so that element is read as the table key before
		/// the base does its own cleanup. The IsDisposed guard makes a repeated call skip the table
		/// entirely.
		/// </summary>
		internal void Dispose()
		{
			if (!this.IsDisposed)
			{
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeClass()
		{
			Dispose();
		}

		/// <summary>
		/// A failed read falls back to Private and a failed write is ignored, so callers never see
		/// an error here. Both casts are numeric, so ElementAccess values must line up with
		/// vsCMAccess.
		/// </summary>
		public ElementAccess Access
		{
			get
			{
				try
				{
					return (ElementAccess)((EnvDTE.CodeClass)element).Access;
				}
				catch {}
				return ElementAccess.Private;
			}
			set
			{
				try
				{
					((EnvDTE.CodeClass)element).Access = (vsCMAccess)value;
				}
				catch {}
			}
		}

		/// <summary>
		/// Returns null when the DTE list is missing or has zero items, and again after publishing
		/// any error, so callers must check for null. Bases, DerivedTypes, ImplementedInterfaces
		/// and Members follow the same pattern.
		/// </summary>
		public CodeElements Attributes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeClass)element).Attributes == null ||
						((EnvDTE.CodeClass)element).Attributes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeClass)element).Attributes, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}

		public CodeElements Bases
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeClass)element).Bases == null ||
						((EnvDTE.CodeClass)element).Bases.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeClass)element).Bases, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}

		/// <summary>
		/// Built by a recursive walk, so classes nested at any depth are included, and the result
		/// is empty rather than null when there are none. Enumerations, Functions, Properties,
		/// Structures and Variables work the same way.
		/// </summary>
		public CodeElements Classes
		{
			get
			{
				return GetChildrenOfType(typeof(CodeClass));
			}
		}

		public string Comment
		{
			get
			{
				return ((EnvDTE.CodeClass)element).Comment;
			}
			set
			{
				((EnvDTE.CodeClass)element).Comment = value;
			}
		}
		
		public CodeElements DerivedTypes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeClass)element).DerivedTypes == null ||
						((EnvDTE.CodeClass)element).DerivedTypes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeClass)element).DerivedTypes, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		/// <summary>
		/// A failed read yields an empty string and a failed write is dropped silently.
		/// </summary>
		public string DocComment
		{
			get
			{
				try
				{
					return ((EnvDTE.CodeClass)element).DocComment;
				}
				catch{}
				return "";
			}
			set
			{
				try
				{
					((EnvDTE.CodeClass)element).DocComment = value;
				}
				catch{}
			}
		}

		public CodeElements Enumerations
		{
			get
			{
				return GetChildrenOfType(typeof(CodeEnum));
			}
		}

		public CodeElements Functions
		{
			get
			{
				return GetChildrenOfType(typeof(CodeFunction));
			}
		}

		public CodeElements ImplementedInterfaces
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeClass)element).ImplementedInterfaces == null ||
						((EnvDTE.CodeClass)element).ImplementedInterfaces.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeClass)element).ImplementedInterfaces, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		public bool IsAbstract 
		{ 
			get
			{
				return ((EnvDTE.CodeClass)element).IsAbstract;
			}
			set
			{
				((EnvDTE.CodeClass)element).IsAbstract = value;
			}
		}

		public CodeElements Members
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeClass)element).Members == null ||
						((EnvDTE.CodeClass)element).Members.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeClass)element).Members, parentCodeFile);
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
				return CodeNamespace.GetInstance(((EnvDTE.CodeClass)element).Namespace);
			}
		}
		
		public CodeElements Properties
		{
			get
			{
				return GetChildrenOfType(typeof(CodeProperty));
			}
		}

		public CodeElements Structures
		{
			get
			{
				return GetChildrenOfType(typeof(CodeStruct));
			}
		}

		public CodeElements Variables
		{
			get
			{
				return GetChildrenOfType(typeof(CodeVariable));
			}
		}
		
		#region Methods

		/// <summary>
		/// The element overload unwraps Position through its Object property. In both overloads the
		/// new DTE attribute is wrapped through CodeAttribute's cache.
		/// </summary>
		public CodeAttribute AddAttribute(string Name, string Value, long Position)
		{
			return CodeAttribute.GetInstance(((EnvDTE.CodeClass)element).AddAttribute(Name, Value, Position));
		}

		public CodeAttribute AddAttribute(string Name, string Value, CodeElement Position)
		{
			return CodeAttribute.GetInstance(((EnvDTE.CodeClass)element).AddAttribute(Name, Value, Position.Object));
		}

		// DTE CodeClass.AddBase() can return vsCMParanthesisedNameExpression or vsCMNameExpression
		public CodeElement AddBase(CodeClass Base, long Position)
		{
			return CodeElement.GetInstance(((EnvDTE.CodeClass)element).AddBase(Base.Object,Position));
		}

		public CodeElement AddBase(CodeClass Base, CodeElement Position)
		{
			return CodeElement.GetInstance(((EnvDTE.CodeClass)element).AddBase(Base.Object,Position.Object));
		}

		public CodeElement AddBase(string Base, long Position)
		{
			return CodeElement.GetInstance(((EnvDTE.CodeClass)element).AddBase(Base,Position));
		}

		public CodeElement AddBase(string Base, CodeElement Position)
		{
			return CodeElement.GetInstance(((EnvDTE.CodeClass)element).AddBase(Base,Position.Object));
		}
		#endregion

        /// <summary>
        /// Returns this class when its kind matches and its span contains the point; otherwise it
        /// returns the first member that reports a match. For example, asking for the class kind at
        /// a point inside a nested class returns the outer class, because it matches first and its
        /// members are never searched. Null means nothing of that kind covers the point.
        /// </summary>
        protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
		{
            if (this.Kind == kind && FileSpan.Contains(point))
            {
                return this;
            }

            if (this.Members != null && Members.Count > 0)
            {
                foreach (CodeElement child in this.Members)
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
		/// Collects every element below this class whose runtime type equals type exactly, so
		/// subclass instances are left out. Namespace requests end at once with an empty
		/// collection. An error is published, and whatever was collected before it is still
		/// returned.
		/// </summary>
		public override CodeElements GetChildrenOfType(System.Type type)
		{
			CodeElements codeElements = new CodeElements(this.parentCodeFile);

			try
			{
				System.Type[] aParentTypes = new System.Type[]
					{
						typeof(CodeNamespace)
					};
				foreach(System.Type aType in aParentTypes)
				{
					if (aType == type)
					{
						return codeElements;
					}
				}

				if (this.Members != null &&
					this.Members.Count > 0)
				{
					foreach (CodeElement member in this.Members)
					{
						if (member.GetType() == type)
						{
							codeElements.Add(member);
						}
						// Recursion also runs for matching members, so a nested class is added
						// before the classes nested inside it.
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
