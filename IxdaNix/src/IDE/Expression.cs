using System;

namespace IxdaNix.IDE
{
	/// <summary>
	/// An expression containing Locals
	/// </summary>
	public class Expression : IComparable
	{
		private EnvDTE.Expression						expression;

		#region Constructors
		private Expression()
		{
		}

		/// <summary>
		/// Holds the wrapped debugger expression; every property reads through to it live.
		/// </summary>
		internal Expression(EnvDTE.Expression expression)
		{
			this.expression = expression;
		}
		#endregion

		#region Dispose and Destructor
		internal bool IsDisposed
		{
			get
			{
				return (expression == null);
			}
		}

		/// <summary>
		/// After this call, the property getters throw because the wrapped expression is null.
		/// </summary>
		internal void Dispose()
		{
			if (!IsDisposed)
			{
				expression = null;
			}
		}


		~Expression()
		{
			Dispose();
		}
		#endregion

		#region Properties

		/// <summary>
		/// A list object containing the subitems of this item.
		/// </summary>
		public Expressions DataMembers
		{
			// Builds a new wrapper on every read. Returns null when there are no members or the
			// read throws.
			get
			{
				try
				{
					if (expression.DataMembers != null)
					{
						return new Expressions(expression.DataMembers);
					}
				}
				catch {}
				return null;
			}
		}

		/// <summary>
		/// <B>True</B> if this is a valid expression.
		/// </summary>
		public bool IsValidValue
		{
			get
			{
				return expression.IsValidValue;
			}
		}

		/// <summary>
		/// The name of this expression.
		/// </summary>
		public string Name
		{
			get
			{
				return expression.Name;
			}
		}

		/// <summary>
		/// The type of this expression.
		/// </summary>
		public string Type
		{
			get
			{
				return expression.Type;
			}
		}

		/// <summary>
		/// The value of this expression.
		/// </summary>
		public string Value
		{
			set
			{
				expression.Value = value;
			}
			get
			{
				return expression.Value;
			}
		}
		#endregion

		/// <summary>
		/// Orders by Name. A non-Expression argument, or a null, makes the method return 0 (equal)
		/// instead of throwing.
		/// </summary>
		public int CompareTo (object obj)
		{
			try
			{
				Expression expression = (Expression)obj;

				return Name.CompareTo(expression.Name);
			}
			catch {}

			return 0;
		}

	}
}
