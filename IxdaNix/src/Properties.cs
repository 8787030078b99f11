using System;
using System.Collections;
using System.Xml;

namespace IxdaNix
{
	/// <summary>
	/// Implementation of <see cref="IProperties">IProperties</see>.
	/// </summary>
	public class Properties : IProperties, IXmlPersistable
	{
		/// <summary>
		/// Values are either plain objects set in code, strings read from a simple Value node, or
		/// raw XmlElements read from a complex node. Those elements stay raw until a typed
		/// GetProperty converts them.
		/// </summary>
		private Hashtable			properties;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Properties()
		{
			properties = new Hashtable();
		}


		
		/// <summary>
		/// Removes all entries from the list.
		/// </summary>
		public void Clear()
		{
			properties.Clear();
		}



		#region PropertyChanged
		/// <summary>
		/// Event that is fired when a property changes.
		/// </summary>
		public event PropertyEventHandler PropertyChanged;

		private void OnPropertyChanged(string key, object oldValue, object newValue)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyEventArgs(this, key, oldValue, newValue));
			}
		}
		#endregion


		/// <summary>
		/// Determines if the list contains a specific key.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return properties.ContainsKey(key);
		}



		#region Get Property
		private object GetProperty(string key, object defaultValue)
		{
			XmlElement element;

			try
			{
				// When the key is missing, a non-null default is stored, and the store raises
				// PropertyChanged. A null default is returned without being stored.
				if (!properties.ContainsKey(key))
				{
					if (defaultValue != null)
					{
						SetProperty(key, defaultValue);
					}
      
					return defaultValue;
				}
    
				object storedProperty = properties[key];

				// A complex value is still a raw XmlElement after loading. The default value acts
				// as a factory to build the real object, and the result replaces the element in
				// the table so the conversion runs only once.
				if (storedProperty is XmlElement && defaultValue is IXmlPersistable)
				{
					element = (XmlElement)storedProperty;
					storedProperty = ((IXmlPersistable)defaultValue).CreateFromXml(element);
					properties[key] = storedProperty;
				}

				return storedProperty;
			}
			catch (Exception e)
			{
				// Failures are reported and passed on to the caller.
				Globals.PublishError(e, "Error reading application setting");
				throw;
			}
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		///  The default value to insert into the list, if the property does not exist.
		/// </param>
		public IXmlPersistable GetProperty(string key, IXmlPersistable defaultValue)
		{
			return (IXmlPersistable)GetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		///  The default value to insert into the list, if the property does not exist.
		/// </param>
		public byte GetProperty(string key, byte defaultValue)
		{
			// Values round-trip through strings because loaded values are strings. For example, a
			// stored "7" or an int 7 both parse to byte 7, and "300" throws OverflowException.
			return Byte.Parse(GetProperty(key, (object)defaultValue).ToString());
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">The default value to insert into the list, if the property does not exist.</param>
		public short GetProperty(string key, short defaultValue)
		{
			return Int16.Parse(GetProperty(key, (object)defaultValue).ToString());
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		/// The default value to insert into the list, if the property does not exist.
		/// </param>
		public int GetProperty(string key, int defaultValue)
		{
			return Int32.Parse(GetProperty(key, (object)defaultValue).ToString());
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		/// The default value to insert into the list, if the property does not exist.
		/// </param>
		public long GetProperty(string key, long defaultValue)
		{
			return Int64.Parse(GetProperty(key, (object)defaultValue).ToString());
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		///  The default value to insert into the list, if the property does not exist.
		/// </param>
		public bool GetProperty(string key, bool defaultValue)
		{
			// Boolean.Parse accepts only "True" or "False" in any case, which matches what
			// bool.ToString writes.
			return Boolean.Parse(GetProperty(key, (object)defaultValue).ToString());
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		/// The default value to insert into the list, if the property does not exist.
		/// </param>
		public string GetProperty(string key, string defaultValue)
		{
			return GetProperty(key, (object)defaultValue).ToString();
		}

		/// <summary>
		/// Returns a property from the list.
		/// </summary>
		/// <param name="key">The property to return.</param>
		/// <param name="defaultValue">
		/// The default value to insert into the list, if the property does not exist.
		/// </param>
		public Enum GetProperty(string key, Enum defaultValue)
		{
			// The stored text is parsed as a member name of the default's enum type. A value that
			// isn't a member name of that type throws.
			return (Enum)Enum.Parse(defaultValue.GetType(), GetProperty(key, (object)defaultValue).ToString());
		}
		#endregion


		#region Set Property
		private void SetProperty(string key, object value)
		{
			// Missing keys read as null, so a first set of a non-null value always fires the
			// event. The event fires before the table is updated.
			object oldValue = properties[key];

			if (oldValue == null)
			{
				if (value != null)
				{
					OnPropertyChanged(key, oldValue, value);
				}
			}
			else
			{
				// Equals compares by type as well as value. A loaded string "5" compared with an
				// int 5 counts as a change.
				if (!oldValue.Equals(value))
				{
					OnPropertyChanged(key, oldValue, value);
				}
			}

			properties[key] = value;
		}


		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, IXmlPersistable defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}
		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, byte defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, short defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, int defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, long defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, bool defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, string defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}

		/// <summary>
		/// Adds or modifies an entry in the lists.
		/// </summary>
		/// <param name="key">The key to insert.</param>
		/// <param name="defaultValue">The new value of the key.</param>
		/// <remarks>Raises the <see cref="PropertyChanged">PropertyChanged</see> event.</remarks>
		public void SetProperty(string key, Enum defaultValue)
		{
			SetProperty(key, (object)defaultValue);
		}
		#endregion
		

		#region Serialize Lists
		protected void ReadXmlProperties(XmlElement Element)
		{
			string key;
			bool isComplex;
			XmlNode value;
			// Comments and text nodes among the children are passed over. Later duplicate keys
			// overwrite earlier ones.
			foreach (XmlNode child in Element.ChildNodes)
			{
				if (child.Name == "Property")
				{
					key = child.Attributes["Key"].InnerText;
	
					isComplex = Boolean.Parse(child.Attributes["IsComplex"].InnerText);
					if (!isComplex)
					{
						value = child.SelectSingleNode("Value");
						properties[key] = value.InnerText;
					}
					else
					{
						// Only the first child element is kept. The writer appends the complex node
						// first, so this matches what WriteToXml produces.
						properties[key] =  child.SelectSingleNode("*");
					}
				}
			}
		}
	
		/// <summary>
		/// Create an instance from an xml node.
		/// </summary>
		/// <param name="Element"></param>
		/// <returns></returns>
		public virtual IXmlPersistable CreateFromXml(XmlElement Element)
		{
			Properties properties = new Properties();
			properties.ReadXmlProperties(Element);
			return properties;
		}
	

		/// <summary>
		/// Writes the list to an xml document.
		/// </summary>
		/// <param name="Document"></param>
		/// <returns></returns>
		public virtual XmlElement WriteToXml(XmlDocument Document)
		{
			XmlElement newNode = Document.CreateElement("Properties");

			// Null values are skipped, so they are not written to the file and read back as
			// missing keys.
			foreach (DictionaryEntry prop in properties)
			{
				if (prop.Value != null)
				{
					try 
					{
						bool isComplex = false;
						XmlElement propertyNode = Document.CreateElement("Property");
				
						XmlAttribute keyNode = Document.CreateAttribute("Key");
						keyNode.InnerText = prop.Key.ToString();
						propertyNode.Attributes.Append(keyNode);

						XmlElement valueNode = null;

						// For a raw XmlElement that is not IXmlPersistable, the imported node is
						// appended and then a Value node is appended as well. The reader keeps
						// only the first child.
						if (prop.Value is System.Xml.XmlElement)
						{
							isComplex = true;
							propertyNode.AppendChild(Document.ImportNode((XmlElement)prop.Value, true));
						}

						if (prop.Value is IXmlPersistable)
						{
							isComplex = true;
							valueNode = ((IXmlPersistable)(prop.Value)).WriteToXml(Document);
						}
						else
						{
							valueNode = Document.CreateElement("Value");
							valueNode.InnerText = prop.Value.ToString();  
						}

						if (valueNode != null)
						{
							propertyNode.AppendChild(valueNode);
						}

						// The IsComplex attribute is written as "True" or "False" so that
						// Boolean.Parse can read it back.
						XmlAttribute isComplexValue = Document.CreateAttribute("IsComplex");
						isComplexValue.InnerText = isComplex.ToString();
						propertyNode.Attributes.Append(isComplexValue);

						newNode.AppendChild(propertyNode);
					}
					catch (Exception e)
					{
						// One bad property is reported and skipped; the rest are still written.
						Globals.PublishError(e);
					}	
				}
			}

			return newNode;
		}
		#endregion
	}
}
