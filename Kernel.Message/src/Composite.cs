/*
 * Holds an ordered sequence of child frames, each optionally under a unique string key, plus a
 * Properties bag that carries the Name. It converts the whole tree to and from a binary stream,
 * XML and .NET serialization. Each child sits in a private Bag: _frames keeps every Bag in order,
 * while _hash maps keys to the same Bag objects, so an update through a key is seen by position
 * too. Binary reading uses each child's header tag name to have FrameFactory build the right frame
 * type before filling it. ItemIterator walks all frames in order; DictionaryIterator walks only
 * the keyed ones.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Runtime.Serialization;
using Kernel.Message.Exceptions;

namespace Kernel.Message
{
	[Serializable]
	public sealed class Composite : FrameBase, ISerializable, ICloneable, ICollection
	{
		/// <summary>
		/// Every child in insertion order, keyed or not.
		/// </summary>
		ArrayList _frames = new ArrayList();
		/// <summary>
		/// Key to Bag for keyed children only; these are the same Bag objects held in _frames.
		/// </summary>
		Hashtable _hash = new Hashtable();
		Properties _properties = new Properties();

		public Composite() : base("CPST")
		{
		}

		public Composite(string name) : this()
		{
			this.Properties["Name"] = name;
		}

		public Composite(Composite composite) : this()
		{
			// Shallow: both composites share the Bag objects, so replacing a frame through either
			// one's indexer replaces it in the other as well. Copy gives independent frames.
			_frames = (ArrayList) composite._frames.Clone();
			_hash = (Hashtable) composite._hash.Clone();
			_properties = (Properties) composite._properties.Clone();
		}

		public Composite(SerializationInfo info, StreamingContext context) : this()
		{
			_frames = (ArrayList) info.GetValue("frames", typeof(ArrayList));
			_hash = (Hashtable) info.GetValue("hashtable", typeof(Hashtable));
			_properties = (Properties) info.GetValue("properties", typeof(Properties));
		}

		public string Name
		{
			get
			{
				if(_properties.ContainsKey("Name"))
				{
					return (string) _properties["Name"];
				}
				return string.Empty;
			}
			set
			{
				// A null name is ignored, leaving any earlier name in place.
				if(value != null)
				{
					_properties["Name"] = value;
				}
			}
		}

		public override Properties Properties
		{
			get
			{
				return _properties;
			}
			set
			{
				_properties = value;
			}
		}

		public FrameBase this[int index]
		{
			get
			{
				return ((Bag) _frames[index]).Frame;
			}
			set
			{
				((Bag) _frames[index]).Frame = value;
			}
		}

		public FrameBase this[string key]
		{
			get
			{
				return ((Bag) _hash[key]).Frame;
			}
			set
			{
				// An existing key has its frame replaced in place, keeping its position; a new key
				// is appended through Add.
				if(_hash.Contains(key))
				{
					((Bag) _hash[key]).Frame = value;
					return;
				}
				Add(key, value);
			}
		}

		public int Count
		{
			get
			{
				return _frames.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return _frames.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return _frames.SyncRoot;
			}
		}

		public void Add(FrameBase frame)
		{
			// Unkeyed frames are reachable only by position or enumeration.
			_frames.Add(new Bag(frame));
		}

		public void Add(string key, FrameBase frame)
		{
			// Null or empty keys are refused so every keyed Bag can be found in _hash; a repeated
			// key throws instead of replacing.
			if(key == null || key == string.Empty)
			{
				throw new ArgumentException("Composite key cannot be noting or empty.");
			}
			if(!_hash.ContainsKey(key))
			{
				Bag bag = new Bag(key, frame);
				_frames.Add(bag);
				_hash.Add(key, bag);
				return;
			}
			throw new ArgumentException("Key already exists, use the indexing operator to change frame.");
		}

		public void Insert(int index, FrameBase frame)
		{
			_frames.Insert(index, new Bag(frame));
		}

		public void Insert(int index, string key, FrameBase frame)
		{
			if(key == null || key == string.Empty)
			{
				throw new ArgumentException("Composite key cannot be noting or empty.");
			}
			if(!_hash.ContainsKey(key))
			{
				Bag bag = new Bag(key, frame);
				// The index follows ArrayList.Insert, so an out-of-range index throws before _hash
				// changes.
				_frames.Insert(index, bag);
				_hash.Add(key, bag);
				return;
			}
			throw new ArgumentException("Key already exists, use the indexing operator to change frame.");
		}

		public void Remove(FrameBase frame)
		{
			foreach(Bag bag in _frames)
			{
				// Matches by reference and removes only the first Bag holding that frame; a frame
				// not in the composite changes nothing.
				if(bag.Frame == frame)
				{
					if(bag.Key != null)
					{
						if(_hash.ContainsKey(bag.Key))
						{
							_hash.Remove(bag.Key);
						}
						else
						{
							throw new ApplicationException("Internal error in composite, removing a frame.");
						}
					}
					_frames.Remove(bag);
					// Stopping right after the removal keeps the foreach from moving on over the
					// list it just changed.
					break;
				}
			}
		}

		public bool Contains(FrameBase frame)
		{
			foreach(Bag bag in _frames)
			{
				if(bag.Frame == frame)
				{
					return true;
				}
			}
			return false;
		}

		public bool ContainsKey(string name)
		{
			return _hash.ContainsKey(name);
		}

		public void CopyTo(Array array, int index)
		{
			// Copies the frames, as the enumerator yields them, not their Bags.
			foreach(Bag bag in _frames)
			{
				array.SetValue(bag.Frame, index++);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new ItemIterator(this);
		}

		public IDictionaryEnumerator GetDictionaryEnumerator()
		{
			return new DictionaryIterator(this);
		}

		public void Clear()
		{
			_frames.Clear();
			_hash.Clear();
		}

		public override FrameBase Copy()
		{
			// Round-trips through an in-memory binary stream, so the copy gets new frame objects
			// built by FrameFactory rather than shared Bags; the stream is rewound before reading
			// back.
			MemoryStream stream = new MemoryStream();
			Serialize(stream);
			stream.Position = 0;
			Composite composite = new Composite();
			composite.Unserialize(stream);
			return composite;
		}

		public object Clone()
		{
			return new Composite(this);
		}

		#region serialization

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("frames", _frames);
			info.AddValue("hashtable", _hash);
			info.AddValue("properties", _properties);
		}

		public override void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			_properties.Serialize(stream);
			// The count goes out as a 16-bit value, so more than 65535 frames throws here rather
			// than being cut short.
			if(_frames.Count > ushort.MaxValue)
			{
				throw new InvalidMessageException("The message has to many frames, the maximum is " + ushort.MaxValue.ToString() + ".");
			}
			writer.Write((ushort) _frames.Count);
			// This composite's own header is not written here; a containing composite writes it in
			// SerializeInner, as it does for every child.
			SerializeInner(stream);
		}

		private void SerializeInner(Stream stream)
		{
			MemoryStream buffer = new MemoryStream();
			foreach(Bag bag in _frames)
			{
				BinaryWriter writer = new BinaryWriter(stream);
				bool hasKey = bag.Key != null;
				writer.Write(hasKey);
				if(hasKey)
				{
					writer.Write(bag.Key);
				}
				// Flush sends the flag and key to the stream before Header.Serialize writes to the
				// stream directly, keeping the order flag, key, header, payload.
				writer.Flush();
				// The payload goes to a buffer first because its length must go into the header,
				// which is written ahead of it.
				bag.Frame.Serialize(buffer);
				bag.Frame.Header.TagSize = (int) buffer.Position;
				bag.Frame.Header.Serialize(stream);
				// The buffer is reused across frames. Truncating it to this frame's size drops
				// bytes left by a longer earlier frame. Example: a 40-byte frame followed by a
				// 10-byte one leaves Position at 10, and SetLength(10) cuts the stale 30 bytes
				// before WriteTo.
				buffer.SetLength(bag.Frame.Header.TagSize);
				buffer.WriteTo(stream);
				// Rewind so the next frame overwrites the buffer from the start.
				buffer.Position = 0;
			}
		}

		public override void Unserialize(Stream stream)
		{
			// Only tag version 0 is read; any other version throws before anything is consumed.
			if(Header.Version != 0)
			{
				throw new InvalidMessageException("Tag version " + Header.Version + " is not supported.");
			}
			BinaryReader reader = new BinaryReader(stream);
			_properties.Unserialize(stream);
			int count = reader.ReadUInt16();
			UnserializeInner(count, stream);
		}

		private void UnserializeInner(int count, Stream stream)
		{
			for(int i=0; i<count; i++)
			{
				BinaryReader reader = new BinaryReader(stream);
				Bag bag = new Bag();
				bool hasKey = reader.ReadBoolean();
				if(hasKey)
				{
					bag.Key = reader.ReadString();
					// The Bag enters _hash now and gets its frame below; being the same object,
					// the hash entry sees it. A key repeated in the stream throws from
					// Hashtable.Add.
					_hash.Add(bag.Key, bag);
				}
				FrameHeader header = new FrameHeader();
				header.Unserialize(stream);
				// The header's tag name picks the frame type, and the header is attached before
				// the frame reads its own payload.
				FrameBase frame = FrameFactory.Build(header.TagName);
				frame.Header = header;
				frame.Unserialize(stream);
				bag.Frame = frame;
				_frames.Add(bag);
			}
		}

		public override void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("composite");
			// The properties element is left out when there are none.
			if(_properties.Count > 0)
			{
				_properties.SerializeToXml(writer);
			}
			foreach(Bag bag in _frames)
			{
				writer.WriteStartElement("leaf");
				// Unkeyed leaves get no attributes. Reading back uses only name; the child
				// element's own name picks the frame type.
				if(bag.Key != null)
				{
					writer.WriteAttributeString("name", bag.Key);
					writer.WriteAttributeString("type", bag.Frame.Header.TagName);
				}
				bag.Frame.SerializeToXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public override void UnserializeFromXml(XmlTextReader reader)
		{
			reader.MoveToContent();
			if(reader.Name != "composite")
			{
				throw new ApplicationException("Expected a composite element.");
			}
			// An empty composite has no closing tag; stepping past it leaves the reader where
			// ReadEndElement would.
			if(reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			bool moreNodes = reader.Read();
			reader.MoveToContent();
			while(moreNodes)
			{
				if(reader.IsStartElement())
				{
					switch(reader.Name)
					{
						case "properties":
						{
							_properties.UnserializeFromXml(reader);
							break;
						}
						case "leaf":
						{
							string name = reader.GetAttribute("name");
							// Steps past the leaf tag, and MoveToContent skips whitespace so
							// reader.Name is the child frame's element.
							reader.Read();
							reader.MoveToContent();
							FrameBase frame = FrameFactory.BuildFromName(reader.Name);
							frame.UnserializeFromXml(reader);
							// Onto the closing leaf tag, past any whitespace, for the Read below.
							reader.MoveToContent();
							// A leaf with no name attribute is added unkeyed; a named one goes
							// through Add(key, frame), so a repeated name throws.
							if(name == null)
							{
								Add(frame);
							}
							else
							{
								Add(name, frame);
							}
							break;
						}
						default:
							throw new ApplicationException("Expected other element.");
					}
					moreNodes = reader.Read();
					reader.MoveToContent();
				}
				else
				{
					// The closing composite tag ends the loop and is consumed, leaving the reader
					// on what follows.
					moreNodes = false;
					reader.MoveToContent();
					reader.ReadEndElement();
				}
			}
		}

		#endregion

		[Serializable]
		private class Bag
		{
			string _key;
			FrameBase _frame;

			public Bag()
			{
			}

			public Bag(FrameBase frame)
			{
				_frame = frame;
			}

			public Bag(string key, FrameBase frame)
			{
				_key = key;
				_frame = frame;
			}

			public string Key
			{
				get
				{
					return _key;
				}
				set
				{
					_key = value;
				}
			}

			public FrameBase Frame
			{
				get
				{
					return _frame;
				}
				set
				{
					_frame = value;
				}
			}
		}

		/// <summary>
		/// Reads the composite's live list at each step, so changes made while enumerating show up
		/// instead of failing. After the last frame the index returns to -1. Current then throws,
		/// and a further MoveNext starts over from the first frame.
		/// </summary>
		public class ItemIterator : IEnumerator
		{
			Composite _composite;
			int index = -1;

			public ItemIterator(Composite c)
			{
				_composite = c;
			}

			public void Reset()
			{
				index = -1;
			}

			public object Current
			{
				get
				{
					if(index <= -1)
					{
						throw new InvalidOperationException();
					}
					return ((Bag) _composite._frames[index]).Frame;
				}
			}

			public bool MoveNext()
			{
				index++;
				if(index < _composite._frames.Count)
				{
					return true;
				}
				index = -1;
				return false;
			}
		}

		/// <summary>
		/// Enumerates _hash, so it yields keyed frames only, in Hashtable order rather than
		/// position order; each entry pairs the Bag's key with its frame.
		/// </summary>
		public class DictionaryIterator : IDictionaryEnumerator
		{
			Composite _composite;
			IDictionaryEnumerator _enumerator;

			public DictionaryIterator(Composite c)
			{
				_composite = c;
				Reset();
			}

			public void Reset()
			{
				_enumerator = _composite._hash.GetEnumerator();
			}

			public object Current
			{
				get
				{
					Bag bag = (Bag) _enumerator.Value;
					return new DictionaryEntry(bag.Key, bag.Frame);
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
					return ((Bag) _enumerator.Value).Key;
				}
			}

			public object Value
			{
				get
				{
					return ((Bag) _enumerator.Value).Frame;
				}
			}

			public DictionaryEntry Entry
			{
				get
				{
					return new DictionaryEntry(((Bag) _enumerator.Value).Key, ((Bag) _enumerator.Value).Frame);
				}
			}
		}
	}
}
