using System;

namespace IxdaNix
{
	/// <summary>
	/// Used with <see cref="PropertyChanged">PropertyChanged</see> events.
	/// </summary>
	public class PropertyEventArgs : EventArgs
	{
		private IProperties		properties;
		private string			key;
		private object			newValue;
		private object			oldValue;

		/// <summary>
		/// Returns the properties object for a <see cref="PropertyChanged">PropertyChanged</see> event.
		/// </summary>
		public IProperties Properties
		{
			get
			{
				return properties;
			}
		}


		/// <summary>
		/// Returns the key for a <see cref="PropertyChanged">PropertyChanged</see> event.
		/// </summary>
		public string Key
		{
			get
			{
				return key;
			}
		}


		/// <summary>
		/// Returns the new value for a <see cref="PropertyChanged">PropertyChanged</see> event.
		/// </summary>
		public object NewValue
		{
			get
			{
				return newValue;
			}
		}


		/// <summary>
		/// Returns the old value for a <see cref="PropertyChanged">PropertyChanged</see> event.
		/// </summary>
		public object OldValue
		{
			get
			{
				return oldValue;
			}
		}


		/// <summary>
		/// The old value comes before the new value in the parameter list. The order differs from
		/// the property declarations, so mixing them up is easy.
		/// </summary>
		public PropertyEventArgs(IProperties properties, string key, object oldValue, object newValue)
		{
			this.properties = properties;
			this.key = key;
			this.oldValue = oldValue;
			this.newValue = newValue;

		}
	}
}
