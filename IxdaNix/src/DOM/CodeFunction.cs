/*
 * Wraps a Visual Studio code-model function, caching one wrapper per DTE object, and adds
 * text-span helpers on top of the pass-through properties. Body and Declaration turn DTE start and
 * end points into FileSpan values. Declaration trims trailing whitespace and the opening brace off
 * the header. CodeElementFromPoint looks only at parameters and attributes. GetChildrenOfType
 * searches parameters, attributes or the base Children list depending on the requested type.
 */
using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wrapper for EnvDTE.CodeFunction
	/// </summary>
	public class CodeFunction : CodeElement
	{
		/// <summary>
		/// Keyed by the wrapped DTE function; GetInstance adds entries and Dispose removes them.
		/// </summary>
		private static Hashtable instances = new Hashtable();

		/// <summary>
		/// A table hit returns the existing wrapper, so lookups of one DTE function share a single
		/// object until it is disposed.
		/// </summary>
		internal static CodeFunction GetInstance(EnvDTE.CodeFunction CodeFunction)
		{
			CodeFunction instance = (CodeFunction)instances[CodeFunction];
			if(instance==null)
			{
				instance = new CodeFunction(CodeFunction);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeFunction CodeFunction)
		{
			if (!instances.ContainsKey(CodeFunction.element))
			{
				instances.Add(CodeFunction.element, CodeFunction);
			}
		}

		private static void RemoveInstance(CodeFunction CodeFunction)
		{
			if (instances.ContainsKey(CodeFunction.element))
			{
				instances.Remove(CodeFunction.element);
			}
		}

		private CodeFunction(){}

		private CodeFunction(EnvDTE.CodeFunction element) : base((EnvDTE.CodeElement)element){}
		
		internal void Dispose()
		{
			if (!this.IsDisposed)
			{
				RemoveInstance(this);
				base.Dispose();
			}
		}

		~CodeFunction()
		{
			Dispose();
		}

		public ElementAccess Access
		{
			get
			{
				return (ElementAccess)((EnvDTE.CodeFunction)element).Access;
			}
			set
			{
				((EnvDTE.CodeFunction)element).Access = (vsCMAccess)value;
			}
		}

		public CodeElements Attributes
		{
			get
			{
				try
				{
					if (((EnvDTE.CodeFunction)element).Attributes == null ||
						((EnvDTE.CodeFunction)element).Attributes.Count == 0)
					{
						return null;
					}
					return new CodeElements(((EnvDTE.CodeFunction)element).Attributes, parentCodeFile);
				}
				catch(Exception exception)
				{
					Globals.PublishError(exception);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Spans the body part from its start point to its end point, with both points wrapped
		/// through TextPoint's cache.
		/// </summary>
		public FileSpan Body
		{
			get
			{
				TextPoint bodyStart = this.GetStartPoint(ElementPart.Body);
				TextPoint bodyEnd = this.GetEndPoint(ElementPart.Body);
				return new FileSpan(bodyStart, bodyEnd);
			}
		}
		
		public bool CanOverride
		{
			get
			{
				return ((EnvDTE.CodeFunction)element).CanOverride;
			}
			set
			{
				((EnvDTE.CodeFunction)element).CanOverride = value;
			}
		}

		// use Prototype for XmlDocumentation
		public string Comment
		{
			get
			{
				// In the DTE, the UI CodeType CodeElement.StartPoint is the point just after the UI CodeDocComment Element. 
				StartPoint.CreateEditPoint();
				return "";
			}
			set
			{
				try
				{
					((EnvDTE.CodeFunction)element).Comment = value;
				}
				catch {}
			}
		}

		// recalculate this value from StartPoint
		public FileSpan Declaration
		{
			get
			{
				EditPoint declarationStart = this.StartPoint.CreateEditPoint();
				EnvDTE.TextPoint UIHeaderEndPoint = element.GetStartPoint(vsCMPart.vsCMPartBody);
				EnvDTE.EditPoint CursorPoint = UIHeaderEndPoint.CreateEditPoint();
				// In the DTE, the UI function header includes whitespace
				if ("\r\n\t {".IndexOf(CursorPoint.GetText(1))!=-1)
				{
					// Starting at the body start point, the cursor steps left while the next
					// character is a line break, tab, space or '{'. For example, with F()\r\n{ and
					// the cursor before '{', it steps left three times to stand before ')', and
					// the step right below then ends the span just after ')'.
					while("\r\n\t {".IndexOf(CursorPoint.GetText(1))!=-1)
					{
						CursorPoint.CharLeft(1);
					}
					// Only taken when the loop ran. Without the outer check, a cursor that never
					// moved would be pushed one character past the body start.
					CursorPoint.CharRight(1);
				}
				return new FileSpan(declarationStart, 
					TextPoint.GetInstance(CursorPoint));
			}
		}
		
		/// <summary>
		/// Returns an empty string when DTE throws; a failed write is ignored.
		/// </summary>
		public string DocComment
		{
			get
			{
				try
				{
					return ((EnvDTE.CodeFunction)element).DocComment;
				}
				catch
				{
					return "";
				}
			}
			set
			{
				try
				{
					((EnvDTE.CodeFunction)element).DocComment = value;
				}
				catch {}
			}
		}

		/// <summary>
		/// Numeric cast, so FunctionKind values must match vsCMFunction.
		/// </summary>
		public FunctionKind FunctionKind
		{
			get
			{
				return (FunctionKind)((EnvDTE.CodeFunction)element).FunctionKind;
			}
		}

		public bool IsOverloaded
		{
			get
			{
				return ((EnvDTE.CodeFunction)element).IsOverloaded;
			}
		}

		public bool IsShared
		{
			get
			{
				return ((EnvDTE.CodeFunction)element).IsShared;
			}
			set
			{
				((EnvDTE.CodeFunction)element).IsShared = value;
			}
		}

		public bool MustImplement
		{
			get
			{
				return ((EnvDTE.CodeFunction)element).MustImplement;
			}
			set
			{
				((EnvDTE.CodeFunction)element).MustImplement = value;
			}
		}

		/// <summary>
		/// Wrapped without a null check, and a fresh collection is built on every read.
		/// </summary>
		public CodeElements Overloads
		{
			get
			{
				return new CodeElements(((EnvDTE.CodeFunction)element).Overloads, parentCodeFile);
			}
		}

		public CodeElements Parameters
		{
			get
			{
				return new CodeElements(((EnvDTE.CodeFunction)element).Parameters, parentCodeFile);
			}
		}
		
		public CodeTypeRef Type
		{
			get
			{
				return new CodeTypeRef(((EnvDTE.CodeFunction)element).Type);
			}
			set
			{
				((EnvDTE.CodeFunction)element).Type = (EnvDTE.CodeTypeRef)value.Object;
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
		/// Used by Body. The part is cast numerically to vsCMPart, so ElementPart values must match
		/// DTE's, and the point is wrapped through TextPoint's cache.
		/// </summary>
		internal TextPoint GetStartPoint(ElementPart part)
		{
			return TextPoint.GetInstance(element.GetStartPoint((vsCMPart)part));
		}

		internal TextPoint GetEndPoint(ElementPart part)
		{
			return TextPoint.GetInstance(element.GetEndPoint((vsCMPart)part));
		}

		/// <summary>
		/// The flags go to DTE unchanged and decide which parts the returned prototype string
		/// contains.
		/// </summary>
		public string Prototype(int PrototypeFlags)
		{
			return ((EnvDTE.CodeFunction)element).get_Prototype(PrototypeFlags);
		}

		#endregion

        /// <summary>
        /// Returns the function itself when it matches. Otherwise it searches parameters, then
        /// attributes, and not the other children, returning null when none of those covers the
        /// point.
        /// </summary>
        protected internal override CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
        {
            if (this.Kind == kind && FileSpan.Contains(point))
            {
                return this;
            }

            if (this.Parameters != null && Parameters.Count > 0)
            {
                foreach (CodeElement child in this.Parameters)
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
		/// Namespace, class, function and property requests return an empty collection at once.
		/// Variables therefore asks for CodeVariable and is served from Children, recursing into
		/// each child.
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
					members = this.Children;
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
