/*
 * Wraps a DTE type reference without caching, so every property that returns one builds a fresh
 * wrapper. Object exposes the raw reference for setters that hand it back to DTE.
 */
using System;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wrapper for EnvDTE.CodeTypeRef
	/// </summary>
	public class CodeTypeRef
	{
		private EnvDTE.CodeTypeRef typeRef;
		
		private CodeTypeRef(){}

		internal CodeTypeRef(EnvDTE.CodeTypeRef typeRef)
		{
			this.typeRef = typeRef;
		}

		/// <summary>
		/// Dispose only clears the reference, after which the other properties throw
		/// NullReferenceException.
		/// </summary>
		internal bool IsDisposed
		{
			get
			{
				return typeRef == null;
			}
		}

		internal void Dispose()
		{
			if (!IsDisposed)
			{
				typeRef = null;
			}
		}

		~CodeTypeRef()
		{
			Dispose();
		}

		public object Object
		{
			get
			{
				return typeRef;
			}
		}

		public string AsFullName
		{
			get
			{
				return typeRef.AsFullName;
			}
		}

		public string AsString
		{
			get
			{
				return typeRef.AsString;
			}
		}
		
		public CodeTypeRef ElementType
		{
			get
			{
				return new CodeTypeRef(typeRef.ElementType);
			}
			set
			{
				typeRef.ElementType = (EnvDTE.CodeTypeRef)value.Object;
			}
		}
		
		public int Rank
		{
			get
			{
				return typeRef.Rank;
			}
			set
			{
				typeRef.Rank = value;
			}
		}

		public DataType DataType
		{
			get
			{
				// Numeric cast, so DataType must match the DTE TypeKind values.
				return (DataType)typeRef.TypeKind;
			}
		}
	}
}
