/*
 * Wraps a Visual Studio code-model enum, caching one wrapper per DTE object. Attribute, base,
 * derived-type and member collections come back as CodeElements, or as null when they are empty or
 * the read fails. CodeElementFromPoint searches members before attributes. GetChildrenOfType
 * searches attributes only for CodeAttribute requests and members for every other type. Access,
 * Comment and DocComment let DTE exceptions reach the caller.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wrapper for EnvDTE.CodeEnum
	/// </summary>
	public class CodeEnum : CodeElement
	{
		/// <summary>
		/// Keyed by the wrapped DTE enum; GetInstance adds entries and Dispose removes them.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		/// <summary>
		/// Returns the tracked wrapper if there is one, otherwise creates and tracks a new one; a
		/// null argument makes the Hashtable lookup throw.
		/// </summary>
		internal static CodeEnum GetInstance(EnvDTE.CodeEnum CodeEnum)
		{
			CodeEnum instance = (CodeEnum)instances[CodeEnum];
			if(instance==null)
			{
				instance = new CodeEnum(CodeEnum);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeEnum CodeEnum)
		{
			if (!instances.ContainsKey(CodeEnum.element))
			{
				instances.Add(CodeEnum.element, CodeEnum);
			}
		}

		private static void RemoveInstance(CodeEnum CodeEnum)
		{
			if (instances.ContainsKey(CodeEnum.element))
			{
				instances.Remove(CodeEnum.element);
			}
		}

		private CodeEnum(){}

		private CodeEnum(EnvDTE.CodeEnum element) : base((EnvDTE.CodeElement)element)
		{
		}
		
		/// <summary>
		/// The guard makes repeated calls do nothing; the table entry goes before the base cleanup.
		/// </summary>
		internal void Dispose()
		{
			if (!this.IsDisposed)
			{
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeEnum()
		{
			Dispose();
		}

		/// <summary>
		/// Numeric casts in both directions, so ElementAccess must keep the same values as
		/// vsCMAccess.
		/// </summary>
		public ElementAccess Access
		{
			get
			{
				return (ElementAccess)((EnvDTE.CodeEnum)element).Access;
			}
			set
			{
				((EnvDTE.CodeEnum)element).Access = (vsCMAccess)value;
			}
		}

		public CodeElements Attributes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeEnum)element).Attributes == null ||
						((EnvDTE.CodeEnum)element).Attributes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeEnum)element).Attributes, parentCodeFile);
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
					if (((EnvDTE.CodeEnum)element).Bases == null ||
						((EnvDTE.CodeEnum)element).Bases.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeEnum)element).Bases, parentCodeFile);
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
				return ((EnvDTE.CodeEnum)element).Comment;
			}
			set
			{
				((EnvDTE.CodeEnum)element).Comment = value;
			}
		}
		
		public CodeElements DerivedTypes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeEnum)element).DerivedTypes == null ||
						((EnvDTE.CodeEnum)element).DerivedTypes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeEnum)element).DerivedTypes, parentCodeFile);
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
				return ((EnvDTE.CodeEnum)element).DocComment;
			}
			set
			{
				((EnvDTE.CodeEnum)element).DocComment = value;
			}
		}

		/// <summary>
		/// Null when the enum has no members, which both CodeElementFromPoint and GetChildrenOfType
		/// check before iterating.
		/// </summary>
		public CodeElements Members
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeEnum)element).Members == null ||
						((EnvDTE.CodeEnum)element).Members.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeEnum)element).Members, parentCodeFile);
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
				return CodeNamespace.GetInstance(((EnvDTE.CodeEnum)element).Namespace);
			}
		}

        /// <summary>
        /// The enum itself is returned as soon as it matches, without searching inside it.
        /// Otherwise members are tried before attributes, so if both hold a match, the member wins.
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

            if (this.Attributes != null && Attributes.Count > 0)
            {
                foreach (CodeElement child in this.Attributes)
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
		/// Requests for the types listed below return an empty collection without reading DTE. For
		/// example, a CodeVariable request walks Members, adds each member whose runtime type is
		/// exactly CodeVariable, and appends the matches from that member's own children.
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

				if (type == typeof(CodeAttribute))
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
