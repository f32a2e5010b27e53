using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Runtime.Serialization;

namespace Kernel.Message
{
	/// <summary>
	/// The base values within a message.  Holds key-value pairs and 
	/// provides serialization and xml conversion.
	/// </summary>
	[Serializable]
	public class Properties : ISerializable, ICloneable, IEnumerable
	{
		private Hashtable _properties = new Hashtable();
		
		/// <summary>
		/// Creates a new instance of the Properties class.
		/// </summary>
		public Properties(){}

		/// <summary>
		/// Creates a new instance of the Properties class from an exisiting instance.
		/// </summary>
		/// <param name="properties">The instance to convert.</param>
		public Properties(Properties properties)
		{
			// The clone is shallow: the table is new, but the values are shared with the source
			// instance.
			_properties = (Hashtable)properties._properties.Clone();
		}

		/// <summary>
		/// Creates a new instance of the Properties class from a serialized instance.
		/// </summary>
		/// <param name="info">The serialization information.</param>
		/// <param name="context">The streaming context.</param>
		public Properties(SerializationInfo info, StreamingContext context)
		{
			_properties = (Hashtable)info.GetValue("properties", typeof(Hashtable));
		}

		/// <summary>
		/// Gets or sets a property value given it's key.
		/// </summary>
		public object this[string key]
		{
			get
			{
				return _properties.ContainsKey(key) ? _properties[key] : null;
			}
			set
			{
				// Null or empty keys and null values are refused, so the serializers never meet a
				// null value set through this indexer.
				if( key == null  || key == String.Empty)
				{throw new ArgumentException("Key can't be empty or nothing.");}
				if(value == null)
				{throw new ArgumentException("Parameters can't be nothing.");}
				// Called only to validate: a type with no transmission type is expected to throw
				// here, before it is stored.
				Transform.TransmisionType(value.GetType());
				_properties[key] = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if the property collection is thread safe.
		/// (Always returns false)
		/// </summary>
		public bool IsSynchronized
		{
			get{return _properties.IsSynchronized;}
		}

		/// <summary>
		/// Gets the number of properties in the property collection.
		/// </summary>
		public int Count
		{
			get{return _properties.Count;}
		}

		/// <summary>
		/// Gets the SyncRoot for the collection (used to lock the collection for thread safety).
		/// </summary>
		public object SyncRoot
		{
			get{return _properties.SyncRoot;}
		}

		/// <summary>
		/// Gets the keys of the property collection.
		/// </summary>
		/// <returns></returns>
		public ICollection Keys
		{
			get{return _properties.Keys;}
		}

		/// <summary>
		/// Clears all properties.
		/// </summary>
		public void Clear()
		{
			_properties.Clear();
		}

		/// <summary>
		/// Serializes the properties for the specified serialization info and streaming context.
		/// </summary>
		/// <param name="info">The serialization information.</param>
		/// <param name="context">The streaming context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("properties", _properties);
		}
		
		/// <summary>
		/// Serializes the properties to a stream
		/// </summary>
		/// <param name="stream">The stream to serialize to.</param>
		public void Serialize(Stream stream)
		{
			//version number
			byte version = 0;

			BinaryDataWriter writer = new BinaryDataWriter(stream);

			// The layout is: version byte, entry count, then for each entry the key, a type byte
			// and the value. Unserialize reads this same order.
			writer.BinaryWriter.Write(version); //write serialization version
			
			// Null values, which Add lets in, are left out as in the XML form.
			int count = 0;
			foreach(DictionaryEntry propertyLine in _properties)
			{
				if(propertyLine.Value != null)
				{count++;}
			}
			writer.BinaryWriter.Write(count);
			
			foreach(DictionaryEntry propertyLine in _properties)
			{
				if(propertyLine.Value == null)
				{continue;}
				writer.BinaryWriter.Write((string)propertyLine.Key);

				DataType transmissionType = Transform.TransmisionType(propertyLine.Value.GetType());

				writer.BinaryWriter.Write((byte)transmissionType);

				writer.Write(propertyLine.Value, transmissionType);
			}
		}

		/// <summary>
		/// Unserializes the properties from a stream.
		/// </summary>
		/// <param name="stream">The stream to unserialize from.</param>
		public void Unserialize(Stream stream)
		{
			BinaryDataReader reader = new BinaryDataReader(stream);

			byte version = reader.BinaryReader.ReadByte();

			switch(version)
			{
				case 0:
					int count = reader.BinaryReader.ReadInt32();
					for(int i = 0; i < count; i++)
					{
						string key = reader.BinaryReader.ReadString();
						DataType transmissionType = (DataType)reader.BinaryReader.ReadByte();
						object propValue = reader.Read(transmissionType);
							
						// Add throws on a key that is already present. Entries merge into the
						// existing contents, since the table is not cleared first.
						_properties.Add(key, propValue);
					}
					break;
				default:
					throw new NotImplementedException("Error unserializing properties, version " + version + " is not supported.");
			}
		}

		/// <summary>
		/// Serializes the properties into an XmlTextWriter.
		/// </summary>
		/// <param name="writer">The writer used to serialize the properties.</param>
		public void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("properties");
			foreach(DictionaryEntry property in _properties)
			{
				// Null values are skipped in the XML. Values stored through Add bypass the
				// indexer's null check.
				if(property.Value != null)
				{
					writer.WriteStartElement("property");
					writer.WriteAttributeString("name", (string)property.Key);
					writer.WriteAttributeString("type", 
						Enum.GetName(typeof(DataType), Transform.TransmisionType(property.Value.GetType())));
					
					writer.WriteAttributeString("data", Transform.ToXml(property.Value));

					writer.WriteEndElement(); //end property
				}
			}
			writer.WriteEndElement(); //end properties
		}

		/// <summary>
		/// Reads the properties from an xml reader.
		/// </summary>
		/// <param name="reader">The reader to read the properties from.</param>
		public void UnserializeFromXml(XmlTextReader reader)
		{
			_properties.Clear();

			// Reading starts from the element after the current one; the loop stops at the first
			// node that is not a start element. An empty properties element is left where it is.
			bool continueRead = !reader.IsEmptyElement && reader.Read();

			reader.MoveToContent();
			while(continueRead)
			{
				if(reader.IsStartElement())
				{
					if(reader.Name == "property")
					{
						string name = reader.GetAttribute("name");
						string type = reader.GetAttribute("type");
						string xmlValue = reader.GetAttribute("data");

						if(name != null && name != String.Empty && type != null 
							&& type != String.Empty && xmlValue != null)
						{
							DataType valueType = (DataType)Enum.Parse(typeof(DataType), type);

							// An empty data attribute is kept only for String values. Empty values
							// of other types are dropped silently.
							if(xmlValue != String.Empty || 
								(xmlValue == String.Empty && valueType == DataType.String))
							{
								_properties.Add(name, Transform.FromXml(xmlValue, valueType));
							}
						}
						
						continueRead = reader.Read();
						reader.MoveToContent();
					}
					else
					{
						throw new ApplicationException("Expected a property element.");
					}
				}
				else
				{
					continueRead = false;
				}
			}

			reader.MoveToContent();
		}

		/// <summary>
		/// Copies the object to an existing array.
		/// </summary>
		/// <param name="array">The existing array.</param>
		/// <param name="index">The index to start copying to.</param>
		public void CopyTo(Array array, int index)
		{
			_properties.CopyTo(array, index);
		}
		
		/// <summary>
		/// Copies the contents of the property collection to the specified dictionary.
		/// </summary>
		/// <param name="dictionary">The IDictionary to copy to.</param>
		public void CopyToDictionary(IDictionary dictionary)
		{
			foreach(DictionaryEntry prop in _properties)
			{
				if(dictionary.Contains(prop.Key))
				{
					dictionary[prop.Key] = prop.Value;
				}
				else
				{
					dictionary.Add(prop.Key, prop.Value);
				}
			}
		}

		/// <summary>
		/// Clones the object.
		/// </summary>
		/// <returns>A clone of this object.</returns>
		public object Clone()
		{
			return new Properties(this);
		}

		/// <summary>
		/// Copies the contents of the properties instance to a new properties instance.
		/// </summary>
		/// <returns>A copy of the properties.</returns>
		public Properties Copy()
		{
			// Unlike Clone, this makes a deep copy by a binary round trip, so every value must
			// have a transmission type.
			MemoryStream ms = new MemoryStream();
			
			Serialize(ms);
			
			ms.Position = 0;
			
			Properties newProperties = new Properties();
			
			newProperties.Unserialize(ms);

			return newProperties;
		}

		/// <summary>
		/// Gets an enumerator over the properties.
		/// </summary>
		/// <returns>An enumerator.</returns>
		public IEnumerator GetEnumerator()
		{
			return _properties.GetEnumerator();
		}
		
		/// <summary>
		/// Removes the specified key and value.
		/// </summary>
		/// <param name="key">The key to remove.</param>
		public void Remove(string key)
		{
			_properties.Remove(key);
		}
		
		/// <summary>
		/// Is there a key value already in the collection
		/// </summary>
		/// <param name="key">The key to check for.</param>
		public bool ContainsKey(string key)
		{
			return _properties.ContainsKey(key);
		}

		/// <summary>
		/// Adds a key and value to the collection
		/// </summary>
		/// <param name="key">key</param>
		/// <param name="dataValue">data value</param>
		public void Add(string key, object dataValue)
		{			
			_properties.Add(key, dataValue);
		}
	}
}
