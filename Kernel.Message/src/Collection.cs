using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Kernel.Message
{
	/// <summary>
	/// This is a collection of key-value objects that can be serialized and transmitted
	/// on message switching. Its used to store a collection of operations and responses,
	/// serialize as messages, transmits it over stream, reconstructs the collection and
	/// gives back the results.
	/// The main purpose of this collection is to be inter operable with a variety of platforms
	/// and to cooperate with the message switching of key-value collections.
	/// </summary>
	[Serializable]
	public sealed class Collection : FrameBase, ISerializable, IEnumerable
	{
		/// <summary>
		/// One Bag instance is held in both _arrayList and _hashtable. A value set through the
		/// index or through the key is therefore visible through the other. Key must not change
		/// while the bag is stored, because the hashtable stays keyed on the old name.
		/// </summary>
		[Serializable]
		private class Bag
		{
			string _key;
			Type _type;
			object _object;

			public Bag(string key ,Type type)
			{
				this._key = key;
				this._type = type;
			}

			public Bag(string key, Type type, object data)
			{
				this._key = key;
				this._type = type;
				this._object = data;
			}
	
			public string Key
			{
				get { return this._key; }
				set { this._key = value; }
			}

			public Type Type
			{
				get { return this._type; }
				set { this._type = value;  }
			}

			public Object Object
			{
				get { return this._object; }
				set { this._object = value; }
			}
		} 

		/// <summary>
		/// Every add, insert, remove and clear updates both stores. The list gives the position
		/// order used by serialization, ToString and enumeration. The hashtable only gives lookup
		/// by name.
		/// </summary>
		ArrayList           _arrayList  = new ArrayList();
		Hashtable           _hashtable  = new Hashtable();
		Properties          _properties = new Properties();

		/// <summary>
		/// Gets or sets the value at a given position, converting it to the element type.
		/// </summary>
		/// <param name="index">Position at the arraylist.</param>
		public object this[int index]
		{
			get { return ((Bag)_arrayList[index]).Object; }
			set
			{
				Bag bag = (Bag)_arrayList[index];
				bag.Object = ConvertType(bag.Type, value);
			}
		}

		/// <summary>
		/// The name of the collection, stored in the properties.
		/// </summary>
		public string Name
		{
			get
			{
				if(_properties.ContainsKey("Name"))
					return (string)_properties["Name"];
				return string.Empty;
			}
			set
			{
				// A null name is ignored, so the name can be replaced but never removed this way.
				if(value != null)
					_properties["Name"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the value by key. Setting an unknown key adds it to the collection.
		/// </summary>
		/// <param name="name">The key of the value.</param>
		public object this[string name]
		{
			get
			{
				// Unlike the setter, reading an unknown key throws rather than adding it.
				if(!_hashtable.ContainsKey(name))
					throw(new ArgumentException("The key does not exist in the collection"));
				return ((Bag)_hashtable[name]).Object;
			}
			set
			{
				if(_hashtable.ContainsKey(name))
				{
					Bag bag = (Bag)_hashtable[name];
					bag.Object = ConvertType(bag.Type, value);
					return;
				}
				// This adds with the type taken from the value and no conversion. A null value for
				// an unknown key throws, because no type can be inferred.
				Add(name, value);
			}
		}

		/// <summary>
		/// The number of elements in the collection.
		/// </summary>
		public int Count
		{
			get { return _arrayList.Count; }
		}

		public bool IsSynchronized
		{
			get { return _arrayList.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return _arrayList.SyncRoot; }
		}

		/// <summary>
		/// The keys of the collection.
		/// </summary>
		public ICollection Keys
		{
			// Hashtable order, which is not the position order of the collection.
			get { return _hashtable.Keys; }
		}

		/// <summary>
		/// The properties of the collection.
		/// </summary>
		public override Properties Properties
		{
			get { return _properties; }
			set
			{
				// Properties are never null, so the serializers can always call them.
				if(value == null)
					throw(new ArgumentException("Properties cant be nothing."));
				_properties = value;
			}
		}

		/// <summary>
		/// Gets the column set describing the collection, or redefines the
		/// collection from a column set.
		/// </summary>
		public ColumnSet Columns
		{
			get
			{
				ColumnSet columns = new ColumnSet();
				foreach(Bag bag in _arrayList)
					columns.Add(bag.Key, bag.Type);
				return columns;
			}
			set
			{
				// Clear drops all elements but keeps the properties. A null column set throws from
				// foreach.
				if(Count > 0)
					Clear();
				foreach(Column column in value)
					Add(column);
			}
		}

		/// <summary>
		/// Overloaded constructor, instanciates a collection.
		/// </summary>
		public Collection() : base("COLL") {}

		/// <summary>
		/// Copy constructor, creates a deep copy.
		/// </summary>
		/// <param name="collection">The collection to copy.</param>
		public Collection(Collection collection): this()
		{
			// ArrayList.Clone and Hashtable.Clone are shallow, so the copy shares the same Bag
			// objects. A value set in one collection shows in the other, while Add and Remove
			// affect only one of them. Copy gives independent elements instead.
			this._arrayList  = (ArrayList )collection._arrayList.Clone();
			this._hashtable  = (Hashtable )collection._hashtable.Clone();
			this._properties = (Properties)collection._properties.Clone();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name of the collection</param>
		public Collection(string name): this()
		{
			Name = name;
		}

		/// <summary>
		/// Constructor passing a ColumnSet to create the inner structure of the collection.
		/// </summary>
		/// <param name="columns"></param>
		public Collection(ColumnSet columns): this()
		{
			foreach(Column column in columns)
				Add(column.Name, column.Type);
		}

		/// <summary>
		/// Constructor for the serialization on remoting.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public Collection(SerializationInfo info, StreamingContext context) : this()
		{
			// Replaces the empty stores created by this(). The names must match GetObjectData.
			this._arrayList  = (System.Collections.ArrayList )info.GetValue("arraylist" , typeof(System.Collections.ArrayList ));
			this._hashtable  = (System.Collections.Hashtable )info.GetValue("hashtable" , typeof(System.Collections.Hashtable ));
			this._properties = (Properties)info.GetValue("properties", typeof(Properties));
		} 

		/// <summary>
		/// This should be called after the values are loaded in the collection before sending
		/// it to a remote server or client.
		/// In case any data is nothing, it will change it to empty in order not to inflate
		/// the serialization.
		/// </summary>
		public void SetToDefault()
		{
			// Only null values are replaced; values already set are kept.
			foreach(Bag bag in _arrayList)
				if(bag.Object == null)
					bag.Object = Transform.GetDefault(bag.Type);
		}
		/// <summary>
		/// Adds an object on the collection with an especific type and data
		/// </summary>
		/// <param name="name">The name that identifies the value</param>
		/// <param name="type">The type of values supported</param>
		/// <param name="data">The data of the value</param>
		public void Add(string name, Type type, object data)
		{
			//Check the key
			if(name == null)
				throw(new ArgumentNullException("Seek key canot be nothing.", "name"));

			//Check if already exists
			if(_hashtable.ContainsKey(name))
				throw(new ArgumentException("Variable already defined.", "name"));

			//Add the value
			Bag bag = new Bag(name, type, data);

			//Check if the type is nothing
			if(bag.Type == null)
				//If the data is also nothing cant infer the type
				if(data != null)
					bag.Type = data.GetType();
				else
					throw(new ArgumentNullException("Type canot be nothing if data is nothing, The type cannot be infered.", "type"));

			//Convert the type
			bag.Object = ConvertType(bag.Type, data);

			//Add to the hashtable and arraylist
			_hashtable.Add(name, bag);
			// Both stores are written only after the checks and the conversion. A throw above
			// leaves the collection unchanged.
			_arrayList.Add(bag);
		}

		/// <summary>
		/// Adds an object on the collection with an the name and type defined in a kernel.message.column class.
		/// The column class is used to describe the data to be stored.
		/// </summary>
		/// <param name="column">The column class that defines tha name and the type.</param>
		public void Add(Column column)
		{
			Add(column.Name, column.Type);
		}

		/// <summary>
		/// Adds an set of objects on the collection with an the name and type defined in a kernel.message.column class.
		/// The column class is used to describe the data to be stored.
		/// </summary>
		/// <param name="columns">The column set to add.</param>
		public void Add(ColumnSet columns)
		{
			foreach(Column column in columns)
				Add(column.Name, column.Type);
		}

		/// <summary>
		/// Adds an object on the collection with an especific type and no data.
		/// </summary>
		/// <param name="name">The name that identifies the value</param>
		/// <param name="type">The type of values supported</param>
		public void Add(string name, Type type)
		{
			//Check the type
			if(type == null)
				throw(new ArgumentNullException("Type canot be nothing, the type cannot be infered.", "type"));

			//Check the key
			if(name == null)
				throw(new ArgumentNullException("Seek key canot be nothing.", "name"));

			//Check if already exists
			if(_hashtable.ContainsKey(name))
				throw(new ArgumentException("Variable already defined.", "name"));

			//Add the value
			Bag bag = new Bag(name, type);

			//Add to the collections
			_hashtable.Add(name, bag);
			// The value stays null until set. Serialize writes it as a null entry and
			// SerializeToXml omits its data attribute.
			_arrayList.Add(bag);
		}

		/// <summary>
		/// Adds an object on a defined position in the collection with be name 
		/// and an explicit data.
		/// </summary>
		/// <param name="name">The name that identifies the value</param>
		/// <param name="data">The data of the value. The type is infered.</param>
		public void Add(string name, object data)
		{
			//Check the key
			if(name == null)
				throw(new ArgumentNullException("Seek key canot be nothing.", "name"));

			//Check if already exists
			if(_hashtable.ContainsKey(name))
				throw(new ArgumentException("Variable already defined.", "name"));

			//Check if its nothing
			if(data == null)
				throw(new ArgumentNullException("Type cant be infered.", "data"));

			//Add the value
			Bag bag = new Bag(name, data.GetType(), data);

			//Add to the hashtable and arraylist
			_hashtable.Add(name, bag);
			_arrayList.Add(bag);
		}

		/// <summary>
		/// Inserts an element to the collection in a specif position.
		/// </summary>
		/// <param name="index">The index of the position to insert. The subsequent will come after and therefore will shift.</param>
		/// <param name="column">The column that defines the new element in the collection.</param>
		public void Insert(int index, Column column)
		{
			Insert(index, column.Name, column.Type);
		}

		/// <summary>
		/// Inserst an object in the collection at the very specific index using the
		/// type to create a null element.
		/// </summary>
		/// <param name="index">Position at the arraylist, consdiering that it won't follow the
		/// natural sorting provided by the hashtable.</param>
		/// <param name="key">The key to store the value.</param>
		/// <param name="type">The type of data to store.</param>
		public void Insert(int index, string key, Type type)
		{
			//Check the name
			if(key == null)
				throw(new ArgumentNullException("Name is used as hash key.", "key"));

			//If it already exists, throw exception
			if(_hashtable.ContainsKey(key))
				throw(new ArgumentException("Variable already defined.", "name"));

			//Check the type
			if(type == null)
				throw(new ArgumentNullException("Type cant be infered.", "type"));

			//Adds a node in the hashtable
			Bag bag = new Bag(key, type);

			//Insert the node in the array list first, so a bad index leaves the hashtable as it was.
			// Index may be 0 to Count inclusive; Count appends at the end.
			_arrayList.Insert(index, bag);
			_hashtable.Add(key, bag);
		}

		/// <summary>
		/// Inserts an object in the specific position in the collection to the name and
		/// the data and infering the type.
		/// </summary>
		/// <param name="index">Position at the arraylist</param>
		/// <param name="key">The key to acess the data on the collection</param>
		/// <param name="data">The data to be inserted. The type of this data will be
		/// the type infered for the data.</param>
		public void Insert(int index, string key, object data)
		{
			//Check the data
			if(data == null)
				throw(new ArgumentNullException("Type cant be infered.", "type"));

			//Check the name
			if(key == null)
				throw(new ArgumentNullException("Name is used as hash key.", "key"));

			//If it already exists, throw exception
			if(_hashtable.ContainsKey(key))
				throw(new ArgumentException("Variable already defined.", "name"));

			//Adds a node in the hashtable
			Bag bag = new Bag(key, data.GetType(), data);

			//Insert the node in the array list first, so a bad index leaves the hashtable as it was.
			_arrayList.Insert(index,bag);
			_hashtable.Add(key, bag);
		}

		/// <summary>
		/// Removes an element from the collection by a key.
		/// If the key is not present it will throw an exeption for programing debugging.
		/// </summary>
		/// <param name="key">The key of the element to be removed.</param>
		public void Remove(string key)
		{
			if(!_hashtable.ContainsKey(key))
				throw(new ArgumentException("Variable is not defined"));
			Bag node = (Bag)_hashtable[key];
			// Bag does not override Equals, so this finds the exact instance by reference,
			// scanning the list.
			_arrayList.Remove(node);
			_hashtable.Remove(key);
		}

		/// <summary>
		/// Removes an object from the collection given the index.
		/// </summary>
		/// <param name="index">Position at the arraylist</param>
		public void RemoveAt(int index)
		{
			// An out-of-range index throws here, before either store is touched.
			Bag node = (Bag)_arrayList[index];
			_arrayList.RemoveAt(index); 
			_hashtable.Remove(node.Key);
		}

		/// <summary>
		/// Used to identify if the collection has a certain key and
		/// avoid an exception.
		/// </summary>
		/// <param name="key">The key to search for.</param>
		/// <returns>Return true if the key exists.</returns>
		public bool ContainsKey(string key)
		{
			return _hashtable.ContainsKey(key);
		}

		/// <summary>
		/// Clear the collection and releases the resources.
		/// </summary>
		public void Clear()
		{
			_arrayList.Clear();
			_hashtable.Clear();
		}

		public int IndexOf(string key)
		{
			// An unknown key gives -1: the hashtable returns null and the list holds no null
			// entries. A null key throws from the hashtable.
			Bag node = (Bag)_hashtable[key];
			return _arrayList.IndexOf(node);
		}

		public void CopyTo(Array array, Int32 index)
		{
			int i = 0; Object [] objs = new Object[_arrayList.Count];
			foreach (Object obj in _arrayList)
			{
				objs[i] = obj;
				i++;
			}
		}

		public void CopyToDictionary(IDictionary dictionary)
		{
			// Keys already in the target are overwritten with this collection's values. Order
			// follows the hashtable.
			foreach(DictionaryEntry entry in _hashtable)
				if(!dictionary.Contains(entry.Key))
					dictionary.Add(entry.Key, ((Bag)entry.Value).Object);
				else
					dictionary[entry.Key] = ((Bag)entry.Value).Object;
		}

		/// <summary>
		/// Converts the type from the given type to the local type using the inner type of the runtime.
		/// This method is used to convert numeric and other types using the .NET framefork
		/// </summary>
		/// <param name="type">The type to be imposed to the data. It can not be computed.</param>
		/// <param name="data">The data to convert.</param>
		/// <returns></returns>
		internal object ConvertType(Type type, object data)
		{
			//Check for nothing
			if (data == null) 
				return null;
	
			// An exact type match returns the same instance. Anything else goes through
			// Convert.ChangeType. That needs IConvertible and throws for text it cannot parse or
			// out-of-range numbers: 300 into a Byte throws OverflowException. It also rounds to
			// even: 2.5 into an Int32 gives 2.
			if(type != data.GetType())
				return ( Convert.ChangeType( data, type ) );
			else
				return data;
		}

		/// <summary>
		/// Converts the collection to a string representation.
		/// </summary>
		/// <returns>A string representation of the collection.</returns>
		public override string ToString()
		{
			//Define a new string builder:
			StringBuilder builder = new StringBuilder();

			// Two lines: names, then values. A null first value prints nothing, and later nulls
			// print ", " so the columns still line up. Keys A, B, C with 1, null, 3 give "A, B,
			// C\n1, , 3\n". An empty collection gives "\n\n".
			bool isFirst = true;

			//The first line is the key values:
			foreach(Bag bag in _arrayList)
			{
				if(isFirst)
				{
					builder.AppendFormat("{0}", bag.Key);
					isFirst = false;
				}
				else
					builder.AppendFormat(", {0}", bag.Key);
			}

			builder.Append("\n");

			//The second line is the data
			isFirst = true;

			for (int i = 0; i<_arrayList.Count;i++)
			{
				object obj = ((Bag)_arrayList[i]).Object;

				if (isFirst)
				{
					if (obj != null)
						builder.AppendFormat("{0}", obj.ToString());

					isFirst = false;
				}
				else
				{
					if (obj != null)
						builder.AppendFormat(", {0}", obj.ToString());
					else
						builder.Append(", ");
				}
			}

			builder.AppendFormat("\n");

			//Return the string:
			return builder.ToString();
		}

		/// <summary>
		/// Serialize the collection of key-values in a given stream.
		/// </summary>
		/// <param name="stream">The stream to serialize the collection.</param>
		public override void Serialize(System.IO.Stream stream)
		{
			//Initializes the writer:
			BinaryDataWriter writer = new BinaryDataWriter(stream);

			//Serializes the properties:
			_properties.Serialize(stream);

			//Writes the collection size:
			writer.BinaryWriter.Write((ushort)this.Count);

			//For each element - write type, name and value:
			foreach(Bag bag in _arrayList)
			{
				//Convert and write the type:
				writer.BinaryWriter.Write((byte)Transform.TransmisionType(bag.Type));

				//Writes the key:
				writer.BinaryWriter.Write(bag.Key);
			}

			//Create a sortedList for defining those zeros:
			SortedList arrayTable = new SortedList();

			// Nulls are written as gaps, not positions. Each entry holds the distance from the
			// previous null, or from the start for the first one. nCount is reset to 0 at a null
			// and then incremented, so it counts the elements since that null. For example, nulls
			// at positions 2 and 5 are written as 2 and 3. Unserialize rebuilds the positions by
			// summing, so both sides must keep this scheme.
			int nCount = 0; int i = 0;

			// iterate through it to verify if some values are null:
			for (i = 0; i < _arrayList.Count; i++)
			{
				//Takes the value:
				if (((Bag)_arrayList[i]).Object == null)
				{
					//Adds it to the sorted list of indeces of nulls:
					arrayTable.Add(i, nCount);

					//Restart the counter:
					nCount = 0;
				}

				//Increments the counter:
				nCount++;
			}

			//Serializes the size:
			writer.Write7BitEncodedInt(arrayTable.Count);

			//For each null, serializes the index:
			for (i = 0; i < arrayTable.Count; i++)
				writer.Write7BitEncodedInt((int)arrayTable.GetByIndex(i));

			//Iterates though the collection and wirtes the data in the proper format:
			for(i = 0; i<_arrayList.Count; i++)
				//If the index is null, continue:
				if(!arrayTable.ContainsKey(i))
					writer.Write(((Bag)_arrayList[i]).Object);

		}

		/// <summary>
		/// Unserializes a collection from a stream.
		/// </summary>
		/// <param name="stream">The stream to read from.</param>
		public override void Unserialize(System.IO.Stream stream)
		{
			//Validate the version:
			if(this.Header.Version != 0)
				throw new Exceptions.InvalidMessageException("Tag version " + this.Header.Version + " is not supported.");

			//Unserializes the values:
			_properties.Unserialize(stream);

			//Initializes the reader:
			BinaryDataReader reader = new BinaryDataReader(stream);

			//Reads the size of the element:
			int nCount = reader.BinaryReader.ReadUInt16();

			//Reads the column set:
			Type localType; string sName;
			// The header order must match Serialize exactly: properties, a 16-bit count, then one
			// type byte and name per element, then the null gaps, then the non-null values. Add
			// rejects a name already present, and the loops below index from the start of the
			// list, so this is read into an empty collection, as Copy does.
			for (int i = 0; i < nCount; i++)
			{
				//Reads the data:
				localType = Transform.LocalType((DataType)reader.BinaryReader.ReadByte());

				//Reads the name:
				sName = reader.BinaryReader.ReadString();

				//Adds on the column set:
				this.Add(sName, localType);
			}

			//Create a sortedList for defining those zeros:
			SortedList arrayTable = new SortedList();

			//Reads the size of the element:
			int iCount = reader.Read7BitEncodedInt(); int iPos = 0;
			for (int k = 0; k < iCount; k++)
			{
				int pos = reader.Read7BitEncodedInt();
				// This is the running sum that undoes the gap encoding of Serialize. Gaps 2 and 3
				// give null positions 2 and 5. The stored value (the gap) is not used; only the
				// key matters.
				iPos += pos;
				arrayTable.Add(iPos, pos);
			}

			//Itearets though the frame deserializing according to the type:
			for(int i = 0; i<_arrayList.Count; i++)
				if(arrayTable.ContainsKey(i))
					((Bag)_arrayList[i]).Object = null;
				else
					((Bag)_arrayList[i]).Object = reader.Read(Transform.TransmisionType(((Bag)_arrayList[i]).Type));
		}

		/// <summary>
		/// This method serializes a collection to a readable xml form.
		/// </summary>
		/// <param name="writer">The xmltextreader, xmldocument or another writer
		/// that will serialize the package in general.</param>
		public override void SerializeToXml(XmlTextWriter writer)
		{
			//The root element is collection:
			writer.WriteStartElement("collection");

			//If there is any property, serializes all
			if(_properties.Count>0)
			{
				_properties.SerializeToXml(writer);
			}

			// Empty properties and empty values are left out. UnserializeFromXml accepts a
			// collection element with either one missing.
			if(_arrayList.Count>0)
			{
				//Start the values:
				writer.WriteStartElement("values");

				//Iterates through the collection:
				foreach(Bag bag in _arrayList)
				{
					writer.WriteStartElement("value");

					//Write the name:
					writer.WriteAttributeString("name", bag.Key);

					//Write the type tag:
					writer.WriteAttributeString("type", Enum.GetName(typeof(DataType), Transform.TransmisionType(bag.Type)));

					//Write the data tag:
					if(bag.Object!=null)
						writer.WriteAttributeString("data", Transform.ToXml(bag.Object));

					writer.WriteEndElement();
				}

				//Close the values:
				writer.WriteEndElement();
			}
			//Close the collection element:
			writer.WriteEndElement();

			//Finish writing the xml file:
			writer.Flush();
		}

		/// <summary>
		/// Unserializes a collection from a xml file.
		/// </summary>
		/// <param name="reader"></param>
		public override void UnserializeFromXml(XmlTextReader reader)
		{
			//Move to content:
			reader.MoveToContent();

			//Checks the current element:
			if(reader.Name != "collection")
				throw(new System.ApplicationException("Expected a collection element."));

			//If it is empty, returns:
			if(reader.IsEmptyElement)
			{
				// An empty <collection/> is consumed entirely, leaving the collection unchanged.
				reader.Read();
				reader.MoveToContent();
				return;
			}
			//Starts parsing the xml file:
			bool successful = reader.Read(); reader.MoveToContent();

			while(successful)
			{
				//If it stars a element, distinguishes between properties and values
				if(reader.IsStartElement())
				{
					//Switch the elements:
					switch(reader.Name)
					{
						// Parse the properties if the element starts a properties element:
						case "properties":
							//If its empty, continues
							if(!reader.IsEmptyElement)
								_properties.UnserializeFromXml(reader);

							//Continues
							successful = reader.Read(); reader.MoveToContent();
							// The reader is on the end of the properties element or on the
							// self-closing one. This Read steps past it.
							break;

						//Parse the inner values if it starts a values element:
						case "values":
							//If its empty, continues:
							if(!reader.IsEmptyElement)
								this.ParseValues(reader);

							//Continues
							successful = reader.Read(); reader.MoveToContent();
							// ParseValues returns on </values>, or the element was self-closing.
							// Either way, this Read moves past the values element.
							break;

						//If the element is different than this two throws an exception:
						default:
							// Only properties and values may appear inside collection. Any other
							// child stops the parse with an exception.
							throw(new System.ApplicationException("Expected a values or a property element."));
					}
				}
				else
				{
					//If it ends a element, breaks the func:
					successful = false; 
					// Consumes </collection>, so the caller continues after this element.
					reader.MoveToContent(); 
					reader.ReadEndElement();
				}
			}
		}

		/// <summary>
		/// Parses the inner data of the value element.
		/// </summary>
		/// <param name="reader"></param>
		internal void ParseValues(XmlTextReader reader)
		{
			//Starts parsing the xml file:
			bool successful = reader.Read(); reader.MoveToContent();

			// Each value element is expected to be self-closing. One Read moves to the next
			// sibling, and the first end tag (</values>) stops the loop, leaving the reader on it.
			// A repeated name throws from Add.
			while(successful)
			{
				//If it stars a element, distinguishes between properties and values
				if(reader.IsStartElement())
				{
					//Switch the elements:
					if(reader.Name == "value")
					{
						//Try to parsed and add to the collection the element:
						string name = reader.GetAttribute("name");
						string typename = reader.GetAttribute("type");
						string data = reader.GetAttribute("data");

						// A value element needs a name, a type and a data attribute.
						// SerializeToXml omits data for null values, so those elements are skipped
						// here and do not come back. Empty data is kept only for String. Any other
						// type with empty data is skipped too.
						if(name!= null && name!= string.Empty && typename!= null && typename != string.Empty && data != null)
						{
							// Enum.Parse is case sensitive and throws ArgumentException for a type
							// name that is not a DataType member.
							DataType type = (DataType)Enum.Parse(typeof(DataType), typename);

							//If data is empty and the type is string, sets an empty string
							if(data != string.Empty || (data==string.Empty && type == DataType.String))
								this.Add(name, Transform.FromXml(data, type));
						}

						//Continues
						successful = reader.Read(); reader.MoveToContent();
					}
					else
						throw(new System.ApplicationException("Expected a value element."));
				}
				else
					successful = false; 
			}

			//Make sure to return to the last element readed.
			reader.MoveToContent();
		}

		/// <summary>
		/// Custom serializer for the remoting framework.
		/// It will serialize some lists and not the keys, so this may be handeled carefully.
		/// Duplicate keys are not supported in the current version but this
		/// will be eventualy supported.
		/// </summary>
		/// <param name="info">The info to store the values in the stream.</param>
		/// <param name="context">The context of the serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			// These names must match the ones read back in the serialization constructor.
			info.AddValue("arraylist", _arrayList,  typeof(System.Collections.ArrayList ));
			info.AddValue("hashtable", _hashtable,  typeof(System.Collections.Hashtable ));
			info.AddValue("properties", _properties, typeof(Properties));
		}
		#region IEnumerable

		/// <summary>
		/// This is a dictionary inner class to allow enumeration on the
		/// collection. This iterator will always use a foreach to 
		/// enumerate on the collection, using the inner logic to find
		/// the values of each element.
		/// </summary>
		public class DictionaryIterator : IDictionaryEnumerator
		{
			/// <summary>
			/// Walks the list in position order, yielding name and value as a DictionaryEntry.
			/// Changing the collection during a walk makes the ArrayList enumerator throw on
			/// MoveNext.
			/// </summary>
			Collection	    _collection;
			IEnumerator		_enumerator;

			public DictionaryIterator(Collection c) 
			{
				_collection = c;
				Reset();
			}

			public void Reset() 
			{
				// Takes a fresh list enumerator, so a reset walk sees the current elements.
				_enumerator = _collection._arrayList.GetEnumerator();
			}
		
			public object Current 
			{
				get 
				{
					Bag bag = (Bag) _enumerator.Current;
					return new DictionaryEntry(bag.Key, bag.Object);
				}
			}
		
			public bool MoveNext() 
			{
				return _enumerator.MoveNext();
			}
		
			public object Key 
			{
				get 
				{
					return ((Bag)_enumerator.Current).Key;
				}
			}
		
			public object Value 
			{
				get 
				{ 
					return ((Bag)_enumerator.Current).Object;
				}
			}
		
			public DictionaryEntry Entry 
			{
				get 
				{
					return new DictionaryEntry(((Bag)_enumerator.Current).Key, ((Bag)_enumerator.Current).Object);
				}
			}
		}

		/// <summary>
		/// Returns an enumerator based which iterates on the inner interface.
		/// </summary>
		/// <returns>The enumerator instance.</returns>
		public IEnumerator GetEnumerator()
		{
			return new DictionaryIterator(this);
		}
		#endregion

		#region FrameBase Mebers Overload
		/// <summary>
		/// The round trip through the binary form creates new Bag objects and new values. The
		/// result shares nothing with this collection, unlike Clone. Every value must be writable
		/// by Serialize.
		/// </summary>
		public override FrameBase Copy()
		{
			//Initializes the stream at the position
			System.IO.MemoryStream s = new System.IO.MemoryStream();

			//Serializes the message with the known format:
			this.Serialize(s);

			//Resets the position:
			s.Position = 0;

			//Creates the clone
			Collection clone = new Collection();

			//Unserialize the stream on the clone
			clone.Unserialize(s);

			//Returns the new object as a clone:
			return clone;
		}

		#endregion

		#region ICloneable Members
		/// <summary>
		/// Goes through the copy constructor, so the Bag objects are shared with this collection.
		/// </summary>
		public object Clone()
		{
			return new Collection(this);
		}
		#endregion

		/// <summary>
		/// Filter a collection given a column set.
		/// Membership filtering is based on columns and all extra data will be
		/// removed.
		/// </summary>
		/// <param name="columns">The columns defining the filter. Any new column added will be filtered.</param>
		/// <returns>Returns a new collection as the result of the filter.</returns>
		public Collection Filter(ColumnSet columns)
		{
			// The result has the columns' names and types in the column set's order. Matching
			// values are converted to the column type through the indexer. Names not in the set
			// are dropped, and columns without a match stay null.
			Collection filter = new Collection();
			filter._properties = (Properties)this._properties.Clone();

			//Fill the collection with empty ones and the desired type.
			filter.Add(columns);

			//Iterates and copies the data into the new
			//filtered collection
			foreach(DictionaryEntry node in this)
				if(filter.ContainsKey((string)node.Key))
					filter[(string)node.Key] = node.Value;

			return filter;
		}

		/// <summary>
		/// Filter a collection given a column set.
		/// Membership filtering is based on columns and all extra data will be
		/// removed.
		/// </summary>
		/// <param name="source">The source collection to be filtered.</param>
		/// <param name="columns">The columns defining the filter. Any new column added will be filtered.</param>
		/// <returns>Returns a new collection as the result of the filter.</returns>
		public static Collection Filter(Collection source, ColumnSet columns)
		{
			return source.Filter(columns);
		}

		/// <summary>
		/// Joins a collection of collections given that the user use
		/// a sort of order.
		/// </summary>
		/// <param name="sources">The sources to join, on the same order.</param>
		/// <returns>Returns the collection joined.</returns>
		public static Collection Join(Collection[] sources)
		{
			if(sources==null)
				throw(new ArgumentNullException("sources", "Can't join an empty source."));
			if(sources.Length<=0)
				throw(new ArgumentException("sources", "There must be at least one element in the source."));

			Collection joined = new Collection();

			//Fill the column set:
			foreach(Collection source in sources)
			{
				if(source==null)
					throw(new ArgumentNullException("sources", "Can't join an empty element in source."));

				// Names must be unique across all sources; a repeated one makes Add throw and no
				// result is returned. Types match, so ConvertType passes each value through as the
				// same instance.
				foreach(Bag bag in source._arrayList)
					joined.Add(bag.Key, bag.Type, bag.Object);
			}

			//Takes the properties from the first element as a reference
			//to build the new collection
			joined.Properties = sources[0].Properties.Copy();

			// Only the first source's properties are kept.
			return joined;
		}

		/// <summary>
		/// Wraps up the collection into an object array.
		/// </summary>
		/// <returns>The object array.</returns>
		public object[] ToArray()
		{
			// An empty collection gives null, not an empty array.
			if(_arrayList.Count == 0)
				return null;

			object[] data = new object[_arrayList.Count];

			for(int i = 0; i<_arrayList.Count; i++)
				data[i] = ((Bag)_arrayList[i]).Object;

			return data;
		}

		/// <summary>
		/// Fills the collection with the data provided in an array.
		/// </summary>
		/// <param name="data"></param>
		public void FromArray(object[] data)
		{
			// The array must match Count exactly. Each item is converted to its element's type, so
			// a failed conversion can leave earlier items already replaced.
			if(data.Length!=_arrayList.Count)
				throw(new ArgumentException("The size of the collection defined differs form the data provided"));

			for(int i = 0; i<_arrayList.Count; i++)
				((Bag)_arrayList[i]).Object = ConvertType(((Bag)_arrayList[i]).Type, data[i]);
		}
		#region Conversions

		/// <summary>
		/// Wraps up a table to a collection, the data is propaggated since the type
		/// can be propaggate directly.
		/// </summary>
		/// <param name="table">The table to wrap up.</param>
		/// <returns>Returns a collection result of the converted table.</returns>
		public static explicit operator Collection(Table table)
		{
			//If the data is not nothing, the type can be desumed
			DataLine dataLine = table[0];

			// Only the first row of the table is taken. The table's properties are cloned, so they
			// are not shared.
			Collection collection = new Collection();
			collection.Properties = (Properties)table.Properties.Clone();

			foreach(Column column in dataLine.Columns)
				collection.Add(column.Name, column.Type, dataLine[column.Name]);

			return collection;
		}

		/// <summary>
		/// Explicit operator to convert a collection to a table.
		/// </summary>
		/// <param name="collection">The collection to wrap up.</param>
		/// <returns>Return a wrapped table</returns>
		public static explicit operator Table(Collection collection)
		{
			// The result is a table with this collection as its single row.
			Table table = new Table();
			
			//Change the properties:
			table.Properties = (Properties)collection.Properties.Clone();

			//Gets the columns:
			ColumnSet columns = new ColumnSet();

			foreach(Bag bag in collection._arrayList)
				columns.Add(bag.Key, bag.Type);

			//Changes the columns:
			table.Columns = columns;

			//Adds a new data line:
			DataLine line = new DataLine();
			line.Columns = columns;

			//Copy the data using the dictionary enumarable:
			foreach(DictionaryEntry entry in collection)
				line[(string)entry.Key] = entry.Value;

			//Add the data to the table:
			table.Add(line);

			return table;
		}

		/// <summary>
		/// Explicit operator to convert a collection to a dataline.
		/// </summary>
		/// <param name="collection">The collection to convert.</param>
		/// <returns>The datalin as result of the convertion.</returns>
		public static explicit operator DataLine(Collection collection)
		{
			//Gets the columns:
			ColumnSet columns = new ColumnSet();

			foreach(Bag bag in collection._arrayList)
				columns.Add(bag.Key, bag.Type);

			//Adds a new data line:
			DataLine line = new DataLine();
			line.Columns = columns;

			//Copy the data using the dictionary enumarable:
			foreach(DictionaryEntry entry in collection)
				line[(string)entry.Key] = entry.Value;

			return line;
		}

		/// <summary>
		/// Explicit operator to convert a dataline to a collection.
		/// </summary>
		/// <param name="dataLine">The data to covert.</param>
		/// <returns>The collection as result of the convertion.</returns>
		public static explicit operator Collection(DataLine dataLine)
		{
			//Creats the collection:
			Collection collection = new Collection();

			// A data line carries no properties, so the collection starts with none.
			foreach(Column column in dataLine.Columns)
				collection.Add(column.Name, column.Type, dataLine[column.Name]);

			return collection;
		}

		#endregion
	}
}
