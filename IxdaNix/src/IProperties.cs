using System;

namespace IxdaNix {
	/// <summary>
	/// Summary description for IProperties.
	/// </summary>
	public interface IProperties : IXmlPersistable {
		/// <summary>Gets an IXmlPersistable value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns an IXmlPersistable containing the value of the requested key.</returns>
		IXmlPersistable GetProperty(string key, IXmlPersistable defaultValue);
		/// <summary>Gets a byte value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns a Byte containing the value of the requested key.</returns>
		byte GetProperty(string key, byte defaultValue);
		/// <summary>Gets a short value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns a Short containing the value of the requested key.</returns>
		short GetProperty(string key, short defaultValue);
		/// <summary>Gets an integer value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns an Int32 containing the value of the requested key.</returns>
		int GetProperty(string key, int defaultValue);
		/// <summary>Gets a long value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns a Long containing the value of the requested key.</returns>
		long GetProperty(string key, long defaultValue);
		/// <summary>Gets a boolean value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns a Boolean containing the value of the requested key.</returns>
		bool GetProperty(string key, bool defaultValue);
		/// <summary>Gets a string value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns a String containing the value of the requested key.</returns>
		string GetProperty(string key, string defaultValue);
		/// <summary>Gets an enum value from the listed key.</summary>
		/// <param name="key">Name of the key to get.</param>
		/// <param name="defaultValue">The default value to be inserted if the key does not exist.</param>
		/// <returns>Returns an Enum containing the value of the requested key.</returns>
		System.Enum GetProperty(string key, System.Enum defaultValue);
		/// <summary>Defines a key to be created of type IXmlPersistable and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, IXmlPersistable defaultValue);
		/// <summary>Defines a key to be created of type Byte and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, byte defaultValue);
		/// <summary>Defines a key to be created of type Short and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, short defaultValue);
		/// <summary>Defines a key to be created of type Int32 and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, int defaultValue);
		/// <summary>Defines a key to be created of type Long and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, long defaultValue);
		/// <summary>Defines a key to be created of type Boolean and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, bool defaultValue);
		/// <summary>Defines a key to be created of type String and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, string defaultValue);
		/// <summary>Defines a key to be created of type Enum and containing a value of defaultValue.</summary>
		/// <param name="key">Name of the key to create.</param>
		/// <param name="defaultValue">The default value of this key.</param>
		void SetProperty(string key, System.Enum defaultValue);
		
		/// <summary>This event is raised when data in the properties store has been modified.</summary>
		event PropertyEventHandler PropertyChanged;
		
		/// <summary>Clears the contents of the properties store</summary>
		void Clear();
	}
	
	/// <summary>
	/// Handler type for the PropertyChanged event of IProperties.
	/// </summary>
	public delegate void PropertyEventHandler(object sender, PropertyEventArgs e);
}
