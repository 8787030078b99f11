using System;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Cached wrapper for an EnvDTE.CodeProperty; one instance per element.
	/// </summary>
	public class CodeProperty : CodeElement
	{
		private static Hashtable instances;

		static CodeProperty() 
		{
			instances = new Hashtable();
		}

		internal static new CodeProperty GetInstance(EnvDTE.CodeProperty CodeProperty) 
		{
			CodeProperty instance = (CodeProperty) instances[CodeProperty];
			if (instance == null) 
			{
				instance = new CodeProperty(CodeProperty);
				TrackInstance(instance);
			}
			return instance;
		}

		private static void TrackInstance(CodeProperty CodeProperty) 
		{
			if (!instances.ContainsKey(CodeProperty.element))
			{
				instances.Add(CodeProperty.element, CodeProperty);
			}
		}

		private static void RemoveInstance(CodeProperty CodeProperty) 
		{
			if (instances.ContainsKey(CodeProperty.element))
			{
				instances.Remove(CodeProperty.element);
			}
		}

		private CodeProperty() {}

		private CodeProperty(EnvDTE.CodeProperty element)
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

		~CodeProperty() 
		{
			this.Dispose();
		}

		/// <summary>
		/// Gets and sets the access of the property.
		/// </summary>
		public ElementAccess Access 
		{
			get { return (ElementAccess)((EnvDTE.CodeProperty) element).Access; } 
			set { ((EnvDTE.CodeProperty) element).Access = (vsCMAccess)value; }
		}
		
		/// <summary>
		/// Gets a list of attributes of the property.
		/// </summary>
		public CodeElements Attributes 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeProperty) element).Attributes == null || ((EnvDTE.CodeProperty) element).Attributes.Count == 0)
						return null;
					else
						return new CodeElements(((EnvDTE.CodeProperty) element).Attributes, parentCodeFile);
				} 
				catch (Exception e) 
				{
					Globals.PublishError(e);
					return null;
				}
			}
		}
		
		/// <summary>
		/// Gets and sets the comment associated with the property.
		/// </summary>
		public string Comment 
		{
			get { return ((EnvDTE.CodeProperty) element).Comment; } 
			set { ((EnvDTE.CodeProperty) element).Comment = value; }
		}

		/// <summary>
		/// Gets and sets the XML documentation comment associated with the property.
		/// </summary>
		public string DocComment 
		{
			get { return ((EnvDTE.CodeProperty) element).DocComment; } 
			set { ((EnvDTE.CodeProperty) element).DocComment = value; }
		}
		
		/// <summary>
		/// Gets and sets the member function that is called to get the value of the property.
		/// </summary>
		public CodeFunction Getter 
		{
			get 
			{
				try 
				{
					// Errors here are swallowed without publishing, so a failing accessor looks
					// the same as a missing one.
					if (((EnvDTE.CodeProperty) element).Getter != null)
						return CodeFunction.GetInstance(((EnvDTE.CodeProperty) element).Getter);
				} 
				catch {}

				return null;
			}
			// value must not be null, because its Object is cast to EnvDTE.CodeFunction.
			set { ((EnvDTE.CodeProperty) element).Getter = (EnvDTE.CodeFunction) value.Object; }
		}
		
		/// <summary>
		/// Gets and sets the member function that is called to set the value of the property.
		/// </summary>
		public CodeFunction Setter 
		{
			get 
			{
				try 
				{
					if (((EnvDTE.CodeProperty) element).Setter != null)
						return CodeFunction.GetInstance(((EnvDTE.CodeProperty) element).Setter);
				} 
				catch {}
				return null;
			}
			set { ((EnvDTE.CodeProperty) element).Setter = (EnvDTE.CodeFunction) value.Object; }
		}

		/// <summary>
		/// Gets and sets the return type of the property.
		/// </summary>
		public CodeTypeRef Type 
		{
			get { return new CodeTypeRef(((EnvDTE.CodeProperty) element).Type); } 
			set { ((EnvDTE.CodeProperty) element).Type = (EnvDTE.CodeTypeRef) value.Object; }
		}

		/// <summary>
		/// The property itself is checked first, then its attributes, then the getter and setter.
		/// The accessors are matched only directly, not searched inside.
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

			//Getter and Setter are not among the attributes, and therefore will not be picked up by the recursion done above
			if (this.Getter != null)
			{
				if (this.Getter.Kind == kind && this.Getter.FileSpan.Contains(point))
					return this.Getter;
			}

			if (this.Setter != null)
			{
				if (this.Setter.Kind == kind && this.Setter.FileSpan.Contains(point))
					return this.Setter;
			}

			return null;
		}

		public override CodeElements GetChildrenOfType(Type type)
		{
			CodeElements candidateElements = new CodeElements(parentCodeFile);
			try
			{
				if (type == typeof(CodeNamespace) || type == typeof(CodeClass) || type == typeof(CodeProperty))
					return candidateElements;

				// The property's own attributes are in their own DTE collection.
				if (type == typeof(CodeAttribute) && this.Attributes != null)
					candidateElements.AppendFrom(this.Attributes);

				// Each call to Getter goes back to EnvDTE and the function cache.
				if (this.Getter != null)
				{
					if (type == typeof(CodeFunction))
						candidateElements.Add(this.Getter);
					else
						candidateElements.AppendFrom(this.Getter.GetChildrenOfType(type));
				}
				
				if (this.Setter != null)
				{
					if (type == typeof(CodeFunction))
						candidateElements.Add(this.Setter);
					else
						candidateElements.AppendFrom(this.Setter.GetChildrenOfType(type));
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
