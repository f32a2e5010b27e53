/*
 * Keeps an ordered list of named, typed columns with a name lookup beside it, and moves that list
 * through binary streams, XML and .NET serialization. Every change goes through both the ArrayList
 * and the Hashtable. The ArrayList fixes position and enumeration order, and the Hashtable maps
 * each name to the same Column object, so the two must hold the same columns. Add and Insert
 * refuse a name already present. Copy builds fresh Column objects, while Clone shares them.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Collections;
using System.Runtime.Serialization;

namespace Kernel.Message
{
	[Serializable]
	public sealed class ColumnSet : ICollection, ICloneable, ISerializable
	{
		/// <summary>
		/// Ordered columns; indexes, enumeration, Equals and both serialized forms follow this
		/// order.
		/// </summary>
		ArrayList _columns = new ArrayList();
		/// <summary>
		/// Name to Column, holding the same objects as _columns; this lookup is what keeps names
		/// unique.
		/// </summary>
		Hashtable _hashtable = new Hashtable();

		public ColumnSet()
		{
		}

		public ColumnSet(SerializationInfo info, StreamingContext context)
		{
			_columns = (ArrayList) info.GetValue("columns", typeof(ArrayList));
			_hashtable = (Hashtable)info.GetValue("hashtable", typeof(Hashtable));
		}

		public ColumnSet(ColumnSet columnSet)
		{
			// Shallow copies: the new set has its own collections but shares the Column objects,
			// so a column renamed through one set shows the new Name in the other too.
			_columns = (ArrayList) columnSet._columns.Clone();
			_hashtable = (Hashtable) columnSet._hashtable.Clone();
		}

		public Column this[int index]
		{
			get
			{
				return (Column) _columns[index];
			}
		}

		public Column this[string name]
		{
			get
			{
				// An unknown name gives null, as Hashtable does for a missing key.
				return (Column) _hashtable[name];
			}
		}

		public int Count
		{
			get
			{
				return _columns.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return _columns.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return _columns.SyncRoot;
			}
		}

		/// <summary>
		/// Only each DataColumn's name and data type carry over, in collection order.
		/// </summary>
		public static explicit operator ColumnSet(DataColumnCollection columns)
		{
			ColumnSet set = new ColumnSet();
			foreach(DataColumn column in columns)
			{
				set.Add(column.ColumnName, column.DataType);
			}
			return set;
		}

		#region serialization

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("columns", _columns);
			info.AddValue("hashtable", _hashtable);
		}

		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			// A 16-bit unsigned count prefixes the columns, each written by Column.Serialize;
			// Unserialize reads the same layout.
			writer.Write((ushort) _columns.Count);
			foreach(Column column in _columns)
			{
				column.Serialize(stream);
			}
		}

		public void Unserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// Appends to the columns already present rather than replacing them; a name already in
			// the set throws ArgumentException from Add.
			int count = reader.ReadUInt16();
			for(int i=0; i<count; i++)
			{
				Column column = new Column();
				column.Unserialize(stream);
				Add(column);
			}
		}

		public void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("columns");
			foreach(Column column in _columns)
			{
				column.SerializeToXml(writer);
			}
			writer.WriteEndElement();
		}

		public void UnserializeFromXml(XmlTextReader reader)
		{
			// Leaves the reader on the first node after the last column element, which is what the
			// caller reads next; an empty columns element is left where it is.
			Clear();
			// For an empty columns element Read is skipped and the loop never runs; otherwise the
			// reader steps into the element's content.
			bool moreNodes = !reader.IsEmptyElement && reader.Read();
			reader.MoveToContent();
			while(moreNodes)
			{
				// The first node that is not a start element, normally the closing columns tag,
				// ends the loop; any start element other than column throws.
				if(reader.IsStartElement())
				{
					if(reader.Name == "column")
					{
						Column column = new Column();
						column.UnserializeFromXml(reader);
						Add(column);
						moreNodes = reader.Read();
						reader.MoveToContent();
					}
					else
					{
						throw new ApplicationException("Expected column element.");
					}
				}
				else
				{
					moreNodes = false;
				}
			}
			reader.MoveToContent();
		}

		#endregion

		public void Add(string name, Type type)
		{
			Add(new Column(name, type));
		}

		public void Add(Column column)
		{
			// The Hashtable is checked first so a duplicate name throws before either collection
			// changes.
			if(_hashtable.ContainsKey(column.Name))
			{
				throw new ArgumentException("Variable already defined");
			}
			_hashtable.Add(column.Name, column);
			_columns.Add(column);
		}

		public void Add(ColumnSet columns)
		{
			foreach(Column column in columns)
			{
				Add(column);
			}
		}

		public void Insert(int index, Column column)
		{
			if(_hashtable.ContainsKey(column.Name))
			{
				throw new ArgumentException("Variable already defined");
			}
			// The index follows ArrayList.Insert (0 to Count); out of range, it throws before the
			// Hashtable is touched.
			_columns.Insert(index, column);
			_hashtable.Add(column.Name, column);
		}

		public void Remove(Column column)
		{
			_columns.Remove(column);
			_hashtable.Remove(column.Name);
		}

		public void RemoveAt(int index)
		{
			// Fetched before removal so its name is known for the Hashtable.
			Column column = (Column) _columns[index];
			_columns.RemoveAt(index);
			_hashtable.Remove(column.Name);
		}

		public bool Contains(Column column)
		{
			return _columns.Contains(column);
		}

		public bool Contains(string name)
		{
			return _hashtable.ContainsKey(name);
		}

		public void Clear()
		{
			_columns.Clear();
			_hashtable.Clear();
		}

		/// <summary>
		/// Unlike Clone, this builds new Column objects from each name and type, so later changes
		/// to either set's columns stay apart.
		/// </summary>
		public object Copy()
		{
			ColumnSet set = new ColumnSet();
			foreach(Column c in _columns)
			{
				set.Add(new Column(c.Name, c.Type));
			}
			return set;
		}

		public object Clone()
		{
			return new ColumnSet(this);
		}

		public int IndexOf(Column column)
		{
			return _columns.IndexOf(column);
		}

		public int IndexOf(string name)
		{
			// An unknown name looks up null, and IndexOf(null) returns -1.
			return _columns.IndexOf(_hashtable[name]);
		}

		public void CopyTo(Array array, int index)
		{
			_columns.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _columns.GetEnumerator();
		}

		/// <summary>
		/// Renames the Column object itself, so the same object in _columns keeps its position and
		/// only the Hashtable key moves. Returns false and changes nothing when oldName is absent.
		/// </summary>
		public bool ChangeColumnName(string oldName, string newName)
		{
			if(_hashtable.ContainsKey(oldName))
			{
				Column column = (Column)_hashtable[oldName];
				_hashtable.Remove(oldName);
				column.Name = newName;
				_hashtable[newName] = column;
				return true;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if(obj == this)
				return true;
			if(!(obj is ColumnSet))
				return false;

			// Order counts: two sets with the same columns in a different order are unequal.
			if(((ColumnSet)obj).Count != _columns.Count)
				return false;

			for(int i=0; i<_columns.Count; i++)
			{
				if(!((ColumnSet)obj)[i].Equals(_columns[i]))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Built from the columns in order, as Equals compares them.
			int hash = 17;
			foreach(Column column in _columns)
			{
				// With columns a and b the result is 37 * (37 * 17 + hash(a)) + hash(b).
				hash = 37 * hash + column.GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			bool first = true;
			foreach(Column column in _columns)
			{
				if(first)
				{
					builder.AppendFormat("{0}", column.Name);
					first = false;
				}
				else
				{
					builder.AppendFormat(", {0}", column.Name);
				}
			}
			// Names are comma-separated and end with a newline; an empty set gives only the
			// newline.
			builder.Append("\n");
			return builder.ToString();
		}
	}
}
