#region Using directives

using Kernel.Message.Exceptions;
using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;

using System.Collections;
using System.Collections.Generic;
using System.Text;

#endregion

namespace Kernel.Message
{
	/// <summary>
	/// The Table frame is one of the basic frames.
	/// </summary>
	[Serializable]
	public class Table : FrameBase, ICollection, ISerializable, IDeserializationCallback, ICloneable 
	{
		#region Private variables

		/// <summary>
		/// Every entry is a DataLine. Add, Insert and the indexer bind each one to this table's own
		/// _columns instance, so all rows share one column set.
		/// </summary>
		private ArrayList _dataLines = new ArrayList();
		private ColumnSet _columns = new ColumnSet();
		private Properties _properties = new Properties();

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Every table passes the same frame identifier to FrameBase. The no-argument path leaves
		/// Name empty and columns unset.
		/// </summary>
		public Table() : base("STBL") 
		{
		}


		public Table(string name) : this()
		{
			// The name is trimmed before it is stored. A null name throws from Trim, before the
			// Name setter's null check is reached.
			this.Name = name.Trim();
		}


		/// <summary>
		/// ArrayList.Clone is shallow. The new table gets its own row list, but the DataLine
		/// objects in it are the same ones the source holds, so editing a row in one table shows in
		/// the other.
		/// </summary>
		public Table(Table table) : this() 
		{
			this._dataLines = (ArrayList)table._dataLines.Clone();
			this._columns = (ColumnSet)table._columns.Clone();
			this._properties = (Properties)table._properties.Clone();
		}

		/// <summary>
		/// The key names must match those written in GetObjectData. Rows are not bound to the
		/// columns here; OnDeserialization does that once the whole object graph has been rebuilt.
		/// </summary>
		public Table(SerializationInfo info, StreamingContext context) : this() 
		{
			_properties = (Properties)info.GetValue("properties", typeof(Properties));
			_dataLines = (ArrayList)info.GetValue("dataLines", typeof(ArrayList));
			_columns = (ColumnSet)info.GetValue("columns", typeof(ColumnSet));
		}

		#endregion

		#region Properties

		/// <summary>
		/// The name lives in the property bag under "Name". A missing entry reads as an empty
		/// string, and assigning null is ignored.
		/// </summary>
		public string Name 
		{
			get 
			{
				if (_properties.ContainsKey("Name"))
					return (string)_properties["Name"];
				else return String.Empty;
			}
			set 
			{
				if (value != null)
					_properties["Name"] = value;
			}
		}

		/// <summary>
		/// The setter stores the given instance as is, so a table built by Filter or
		/// RemoveEmptyColumns shares its property bag with the source.
		/// </summary>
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


		#endregion
		
		#region Accessor for the Frame's data model

		/// <summary>
		/// The setter checks only the column count, not names or types. The line is then rebound to
		/// this table's column set, replacing its own.
		/// </summary>
		public DataLine this[int index] 
		{
			get 
			{
				return (DataLine)_dataLines[index];
			}
			set 
			{
				if (value.Columns.Count != _columns.Count)
					throw new ArgumentException("The number of columns in the table is different from the one in the DataLine");
				value.SetColumns(_columns);
				_dataLines[index] = value;
			}
		}

		/// <summary>
		/// Replacing the column set does not rebind rows already in the table; they keep the column
		/// set they were bound to.
		/// </summary>
		public ColumnSet Columns 
		{
			get 
			{
				return _columns;
			}
			set 
			{
				_columns = value;
			}
		}

		public int Count 
		{
			get 
			{
				return _dataLines.Count;
			}
		}

		#endregion

		/// <summary>
		/// Utility function to convert a table to a DataTable.
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public static explicit operator System.Data.DataTable (Table table) 
		{
			// DataRow cannot store a CLR null, so null cells become DBNull.Value. The reverse
			// conversions map DBNull back to null.
			DataTable dataTable = new DataTable(table.Name);
			
			foreach (Column column in table.Columns)
				dataTable.Columns.Add(column.Name, column.Type);
			
			foreach (Kernel.Message.DataLine dataLine in table) 
			{
				DataRow dataRow = dataTable.NewRow();
				for (int i = 0; i < table.Columns.Count; i++)
					if (dataLine[i] == null)
						dataRow[i] = DBNull.Value;
					else dataRow[i] = dataLine[i];
				
				dataTable.Rows.Add(dataRow);
			}
			
			return dataTable;
		}


		/// <summary>
		/// Utility function to convert a DataTable to a Frame's Table.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public static explicit operator Kernel.Message.Table (DataTable dataTable) 
		{
			Table table = new Table(dataTable.TableName);
			
			// One ColumnSet instance is given to the table and to every line, so the column-set
			// equality check in Add passes for each row.
			Kernel.Message.ColumnSet cs = new Kernel.Message.ColumnSet();
			foreach (DataColumn column in dataTable.Columns)
				cs.Add(new Column(column.ColumnName, column.DataType));

			table.Columns = cs;

			foreach (DataRow dataRow in dataTable.Rows) 
			{
				Kernel.Message.DataLine dataLine = new Kernel.Message.DataLine();
				dataLine.Columns = cs;
				for (int i = 0; i < dataRow.Table.Columns.Count; i++)
					if (dataRow[i] == DBNull.Value)
						dataLine[i] = null;
					else dataLine[i] = dataRow[i];
				table.Add(dataLine);
			}
			return table;
		}


		/// <summary>
		/// Utility function to convert a DataView to a Frame's Table.
		/// </summary>
		/// <param name="dataView"></param>
		/// <returns></returns>
		public static explicit operator Kernel.Message.Table (DataView dataView) 
		{
			// Rows follow the view's current filter and sort order. Columns always come from the
			// underlying table, all of them.
			Table table = new Table(dataView.Table.TableName);
			
			Kernel.Message.ColumnSet cs = new Kernel.Message.ColumnSet();
			foreach (DataColumn column in dataView.Table.Columns)
				cs.Add(new Column(column.ColumnName, column.DataType));

			table.Columns = cs;

			for (int i = 0; i < dataView.Count; i++) 
			{
				Kernel.Message.DataLine dataLine = new Kernel.Message.DataLine();
				dataLine.Columns = cs;
				for (int j = 0; j < dataView.Table.Columns.Count; j++) 
				{
					if (dataView[i][j] == DBNull.Value)
						dataLine[j] = null;
					else dataLine[j] = dataView[i][j];
				}
				table.Add(dataLine);
			}
			return table;
		}

		#region Standard de/serialization functions

		/// <summary>
		/// The key names here are the contract with the deserialization constructor.
		/// </summary>
		public void GetObjectData (SerializationInfo info, StreamingContext context) 
		{
			info.AddValue("properties", _properties);
			info.AddValue("columns", _columns);
			info.AddValue("dataLines", _dataLines);
		}

		/// <summary>
		/// This runs after the whole graph is deserialized. It rebinds each line to the table's
		/// column instance, restoring the sharing that Add sets up.
		/// </summary>
		public void OnDeserialization(object sender) 
		{
			if (_columns == null)
				throw new InvalidMessageException("Internal error in table performing OnDeserialization, please contact technical support");

			foreach (DataLine dr in _dataLines) {
				dr.SetColumns(_columns);
			}
		}
		#endregion

		#region Compact-tight de/serialization implementation

		/// <summary>
		/// Serialize the Table with a proprietary method to a stream.
		/// </summary>
		/// <param name="stream">Stream where to serialize the table</param>
		public override void Serialize(Stream stream) 
		{
			// The binary layout is properties, columns, a ushort row count, then each row.
			// Unserialize reads these in the same order.
			BinaryWriter writer = new BinaryWriter(stream);
			
			// Write the table properties and columns
			_properties.Serialize(stream);
			_columns.Serialize(stream);
			
			// Write the data rows, 65535 is the max ushort as count
			if (this._dataLines.Count > ushort.MaxValue) 
				throw new InvalidMessageException("Table serialization error, too many rows, maximum allowed is "
					+ ushort.MaxValue);
			
			// The count is written as two bytes, so at most 65535 rows fit; for example, 70000
			// rows throws. The check runs after the properties and columns have already gone to
			// the stream.
			writer.Write((ushort)_dataLines.Count);
			
			foreach (DataLine dataLine in _dataLines)
				dataLine.Serialize(stream);

		}


		/// <summary>
		/// Used by the Table instance to create new Data Lines.
		/// </summary>
		/// <returns></returns>
		public DataLine NewDataLine() 
		{
			// The line is bound to this table's column set, which is what Add requires of it.
			DataLine dataLine = new DataLine();
			dataLine.Columns = this._columns;
			return dataLine;
		}

		/// <summary>
		/// Un-serialize the Table from a stream.
		/// </summary>
		/// <param name="stream">Stream where to un-serialize the table</param>
		public override void Unserialize(Stream stream) 
		{
			// Protocol header has been already verified, so here we need
			// only to unserialize the table properties
			BinaryReader reader = new BinaryReader(stream);
			
			int i = 0;
			
			// Header.Version is set by the protocol header read earlier. Only version 0 is
			// understood; any other value throws.
			switch(Header.Version) 
			{
					// V 1.0 - Frame table version 1.0
				case 0:
					// Get the table info
					_properties.Unserialize(stream);
					// The properties and columns must be read in the same order Serialize wrote
					// them.
					_columns.Unserialize(stream);
					
					// Get the DataLine rows
					for (i = reader.ReadUInt16(); i > 0; i--) 
					{
						// The line is bound to the table's columns before its values are read, so
						// Add accepts it without a mismatch.
						DataLine dataLine = new DataLine();
						dataLine.Columns = this._columns;
						dataLine.Unserialize(stream);
						
						// Add the data to the Table
						this.Add(dataLine);
					}
					break;
					
				default:
					throw new MessageException("Table message version " + Header.Version + " is not supported.");
			}

		}

		#endregion

		#region Xml de/serialization support

		/// <summary>
		/// The XML form is a table element holding properties, columns and rows, with one row
		/// element per DataLine inside rows.
		/// </summary>
		public override void SerializeToXml(XmlTextWriter writer) 
		{
			writer.WriteStartElement("table");
			_properties.SerializeToXml(writer);
			_columns.SerializeToXml(writer);
			writer.WriteStartElement("rows");
			foreach (DataLine dataLine in _dataLines)
				dataLine.SerializeToXml(writer);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
		

		public override void UnserializeFromXml(XmlTextReader reader) 
		{
			
			reader.MoveToContent();
			if (reader.Name != "table")
				throw new ApplicationException("Expected a table element.");
			
			// bColumn becomes true only for a non-empty columns element. Because of that, a rows
			// element that comes before columns, or after an empty columns element, is rejected.
			bool bColumn = false;
			bool bItems = reader.Read();
			reader.MoveToContent();
			while(bItems) 
			{
				if (reader.IsStartElement()) 
				{
					switch(reader.Name) 
					{
							// Case properties, columns and items has been splitted
							// to forse order of element and check for multiple definition
						case "properties" :
							if (!reader.IsEmptyElement)
								_properties.UnserializeFromXml(reader);
							bItems = reader.Read();
							reader.MoveToContent();
							break;
							
						case "columns" :
							// A second columns element throws. Properties may repeat, and later
							// entries pass through the same property bag.
							if (bColumn) throw new ApplicationException("Columns element must be defined only once.");
							
							if (!reader.IsEmptyElement) 
							{
								_columns.UnserializeFromXml(reader);
								bColumn = true;
							}
							bItems = reader.Read();
							reader.MoveToContent();
							break;
							
						case "rows" :
							if (!bColumn || _columns.Count == 0)
								throw new ApplicationException("First define the columns element before the rows element.");
							
							if (!reader.IsEmptyElement)
								ParseRows(reader);
							bItems = reader.Read();
							reader.MoveToContent();
							break;
							
						default :
							throw new ApplicationException("Expected other element.");
							
					}
				}
				else 
				{
					// A non-start node here is the table end tag. Consuming it ends the loop.
					reader.MoveToContent();
					reader.ReadEndElement();
					bItems = false;
				}
			}
			
		}

		/// <summary>
		/// Reads row children until the first node that is not a start element, normally the rows
		/// end tag, and leaves the reader positioned on that node for the caller's Read.
		/// </summary>
		internal void ParseRows(XmlTextReader reader) 
		{
			bool bStatus;
			bStatus = reader.Read();
			reader.MoveToContent();
			while(bStatus) 
			{
				if (reader.IsStartElement()) 
				{
					if (bStatus && reader.Name == "row") 
					{
						DataLine dataLine = new DataLine();
						dataLine.Columns = this._columns;
						dataLine.UnserializeFromXml(reader);
						bStatus = reader.Read();
						this.Add(dataLine);

					}
					else
						throw new ApplicationException("Expected a row element.");
				}
				else
				{
					bStatus = false;
				}
			}
			reader.MoveToContent();
		}
		
		#endregion

		#region Collection implementation

		/// <summary>
		/// The table's columns must be set and equal to the line's columns. After that check the
		/// line is rebound to the table's own instance.
		/// </summary>
		public void Add(DataLine dataLine) 
		{
			if ((_columns == null) || (_columns.Count <= 0))
				throw new ArgumentException("You can't add a data line to a table without assigning first " +
					"a column to the table.");
			
			if (!_columns.Equals(dataLine.Columns))
				throw new ArgumentException("The column of the data line and of the table are different."); 

			dataLine.SetColumns(_columns);
			_dataLines.Add(dataLine);
		}

		/// <summary>
		/// The same rules as Add apply. The index follows ArrayList.Insert bounds.
		/// </summary>
		public void Insert(int index, DataLine dataLine) 
		{
			if ((_columns == null) || (_columns.Count <= 0))
				throw new ArgumentException("You can't add a data line to a table without assigning first " +
					"a column to the table.");
			
			if (!_columns.Equals(dataLine.Columns))
				throw new ArgumentException("The column of the data line and of the table are different.");
			
			dataLine.SetColumns(_columns);
			_dataLines.Insert(index, dataLine);
		}

		public void Remove(DataLine dataLine) 
		{
			_dataLines.Remove(dataLine);
		}
		
		public void RemoveAt(int index) 
		{
			_dataLines.RemoveAt(index);
		}
		
		public void Clear() 
		{
			_dataLines.Clear();
		}

		public int IndexOf(DataLine dataLine) 
		{
			return _dataLines.IndexOf(dataLine);
		}
		
		public void CopyTo(Array array, int index) 
		{
			_dataLines.CopyTo(array, index);
		}

		#endregion
		
		#region ICollection members

		public bool IsSynchronized 
		{
			get 
			{
				return _dataLines.IsSynchronized;
			}
		}
		
		public object SyncRoot 
		{
			get 
			{
				return _dataLines.SyncRoot;
			}
		}
		
		#endregion
		
		#region IEnumerable members

		public System.Collections.IEnumerator GetEnumerator() 
		{
			return _dataLines.GetEnumerator();
		}

		#endregion



		/// <summary>
		/// A deep copy made by a round trip through the binary form, unlike Clone. It is therefore
		/// limited to 65535 rows as well.
		/// </summary>
		public override FrameBase Copy() 
		{
			MemoryStream buffer = new MemoryStream();
			this.Serialize(buffer);

			buffer.Position = 0;
			Table newTable = new Table();
			newTable.Unserialize(buffer);
			return newTable;
		}



		/// <summary>
		/// This is shallow, through the copy constructor: the rows are shared with the original.
		/// </summary>
		public object Clone() 
		{
			return new Table(this);
		}

		/// <summary>
		/// Utility function to print the table. Useful for debugging.
		/// </summary>
		/// <returns>String representation of the Table</returns>
		public string ToString(string format) 
		{
			StringBuilder buffer = new StringBuilder();
			if (format == null)
				throw new ArgumentNullException("format", "Can't work with an null string.");
			
			switch(format.Trim().ToUpper()) 
			{
				case "P":		// Property
					foreach (DictionaryEntry p in _properties) 
					{
						buffer.AppendFormat("{0}: {1}\n", p.Key, p.Value);
					}
					buffer.Append(_columns.ToString());
					break;
					
				case "S" :		// Standard
					break;
					
				case "H" :		// Header only
					buffer.Append(_columns.ToString());
					break;
					
				default :
					throw new ArgumentException("Invalid format option.", "format");
			}
			
			foreach (DataLine dl in _dataLines)
				buffer.Append(dl.ToString());
			
			return buffer.ToString();
		}
		
		public override string ToString() 
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(_columns.ToString());

			foreach (DataLine dl in _dataLines)
				buffer.Append(dl.ToString());
			
			return buffer.ToString();
		}


		#region ConvertFilter DataLine

		/// <summary>
		/// Convert and filter a data model.
		/// </summary>
		/// <param name="source">The table with input columns</param>
		/// <param name="output">A column set with the column to filter</param>
		/// <returns>A table with the column converted and sorted</returns>
		public static Table ConvertFilter(DataTable source, ColumnSet output) 
		{
			// Output columns are matched to source columns by name. A name that is not found gives
			// -1, and that output column stays null in every row.
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");
			
			int[] columnsIndex = new int[output.Count];
			for (int i = 0; i < output.Count; i++) 
			{
				columnsIndex[i] = source.Columns.IndexOf(output[i].Name);
			}
			return ConvertFilter(source, columnsIndex, output);
		}

		/// <summary>
		/// Convert and filter a filter and convert the selected columns.
		/// </summary>
		/// <param name="input">The input array of string. All the columns are string by default.</param>
		/// <param name="output">The output column set</param>
		/// <returns>A table with converted and sorted columns</returns>
		public Table ConvertFilter(string[] input, ColumnSet output) 
		{
			return ConvertFilter(this, input, output);
		}


		/// <summary>
		/// Convert and filter a filter and convert the selected columns.
		/// </summary>
		/// <param name="output">The output column set</param>
		/// <returns>A table with converted and sorted columns</returns>
		public Table ConvertFilter(ColumnSet output) 
		{
			return ConvertFilter(this, output);
		}
        

		/// <summary>
		/// Convert and filter a filter and convert the selected columns.
		/// </summary>
		/// <param name="input">
		/// Specify which columns you want to convert to the new types. It must 
		/// contain the same number of strings of the columns Id of the output 
		/// data view.
		/// </param>
		/// <param name="output">The output of the converted and selected columns</param>
		/// <returns>The output table.</returns>
		public static Table ConvertFilter(DataTable source, string[] input, ColumnSet output) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
        
			if (input == null)
				throw new ArgumentNullException("The input can't be null");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");
			
			// Each entry starts at -1. Output columns beyond input.Length stay empty, and input
			// names beyond output.Count are ignored.
			int[] columnsIndex = new int[output.Count];
			for (int i = 0; i < output.Count; i++) 
				columnsIndex[i] = -1;

			for (int i = 0; (i < output.Count) && (i < input.Length); i++) 
			{
				columnsIndex[i] = source.Columns.IndexOf(input[i]);
			}
			return ConvertFilter(source, columnsIndex, output);
		}

		/// <summary>
		/// An index of -1 leaves the cell null. Values of equal type are copied as is; any other
		/// value goes through Convert.ChangeType, which throws when the value cannot be converted.
		/// </summary>
		private static Table ConvertFilter(DataTable source, int[] columnsIndex, ColumnSet output) 
		{
			Table newTable = new Table();
			newTable.Columns = output;
			foreach (DataRow dr in source.Rows) 
			{
				DataLine newDataLine = new DataLine();
				newDataLine.Columns = output;
				for (int j = 0; j < columnsIndex.Length; j++) 
				{
					int index = columnsIndex[j];
					if (index != -1)
						if (dr[index] == DBNull.Value)
							newDataLine[j] = null;
						else if (output[j].Type.Equals(source.Columns[index].DataType)) 
								 newDataLine[j] = dr[index];
						else
							newDataLine[j] = Convert.ChangeType(dr[index], output[j].Type);
				}
				
				newTable.Add(newDataLine);
			}
			
			return newTable;
		}


		#endregion

		#region ConvertFilter Table

		/// <summary>
		/// Convert and filter a data model.
		/// </summary>
		/// <param name="source">The table with input columns</param>
		/// <param name="output">A column set with the column to filter</param>
		/// <returns>A table with the column converted and sorted</returns>
		public static Table ConvertFilter(Table source, ColumnSet output) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");
			
			// This is the same name matching as the DataTable overload, applied to a Table source.
			int[] columnsIndex = new int[output.Count];
			for (int i = 0; i < output.Count; i++) 
			{
				columnsIndex[i] = source.Columns.IndexOf(output[i].Name);
			}
			return ConvertFilter(source, columnsIndex, output);
		}


		/// <summary>
		/// Convert and filter a filter and convert the selected columns.
		/// </summary>
		/// <param name="input">
		/// Specify which columns you want to convert to the new types. It must 
		/// contain the same number of strings of the columns Id of the output 
		/// data view.
		/// </param>
		/// <param name="output">The output of the converted and selected columns</param>
		/// <returns>The output table.</returns>
		public static Table ConvertFilter(Table source, string[] input, ColumnSet output) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
        
			if (input == null)
				throw new ArgumentNullException("The input can't be null");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");
			
			// Each entry starts at -1, so unmatched or surplus output columns stay null.
			int[] columnsIndex = new int[output.Count];
			for (int i = 0; i < output.Count; i++) 
				columnsIndex[i] = -1;

			for (int i = 0; (i < output.Count) && (i < input.Length); i++) 
			{
				columnsIndex[i] = source.Columns.IndexOf(input[i]);
			}
			return ConvertFilter(source, columnsIndex, output);
		}

		/// <summary>
		/// This follows the same index, null and conversion rules as the DataTable version, using
		/// Column.Type in place of DataColumn.DataType.
		/// </summary>
		private static Table ConvertFilter(Table source, int[] columnsIndex, ColumnSet output) 
		{
			Table newTable = new Table();
			newTable.Columns = output;
			foreach (Kernel.Message.DataLine dr in source) 
			{
				Kernel.Message.DataLine newDataLine = new Kernel.Message.DataLine();
				newDataLine.Columns = output;
				for (int j = 0; j < columnsIndex.Length; j++) 
				{
					int index = columnsIndex[j];
					if (index != -1)
						if (dr[index] == DBNull.Value)
							newDataLine[j] = null;
						else if (output[j].Type.Equals(source.Columns[index].Type)) 
								 newDataLine[j] = dr[index];
						else
							newDataLine[j] = Convert.ChangeType(dr[index], output[j].Type);
				}
				
				newTable.Add(newDataLine);
			}
			
			return newTable;
		}
		#endregion

		/// <summary>
		/// Filter the current table's columns and put the result in a new table.
		/// </summary>
		/// <param name="output">Columns set</param>
		/// <returns></returns>
		public Table Filter(ColumnSet output) 
		{
			return Filter(this, output);
		}

		/// <summary>
		/// Filter the current table using an array of column name, the column can have in any position.
		/// </summary>
		/// <param name="columns">string array containing the column names</param>
		/// <returns></returns>
		public Table Filter(string[] columns) 
		{
			// Unknown names are skipped. The order of the resulting columns follows the names
			// array.
			ColumnSet columnSet = new ColumnSet();
			foreach (string column in columns) 
			{
				if (_columns.Contains(column))
					columnSet.Add(_columns[column]);
			}
			return Filter(this, columnSet);
		}

		/// <summary>
		/// Filter the columns in the table. If the column set and the table's column set
		/// are equal it just returns the table. Otherwise it create a new filtered table.
		/// </summary>
		/// <param name="source">The source of the table</param>
		/// <param name="output">The output column set to filter</param>
		/// <returns>The output table</returns>
		public static Table Filter(Table source, ColumnSet output) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");
			
			// When the column sets are equal, the source instance itself is returned, not a copy.
			if (source.Columns.Equals(output))
				return source;
			
			Table newTable = new Table();
			
			// The property bag is shared with the source, not copied.
			newTable.Properties = source.Properties;
			newTable.Columns = output;
			
			int[] columnsIndex = new int[output.Count];
			
			for (int i = 0; i < output.Count; i++) 
			{
				int index = source._columns.IndexOf(output[i].Name);
				columnsIndex[i] = index;

				// Filter does no type conversion: a matched column must have the same type in
				// source and output.
				if ((index != -1) && (!output[i].Type.Equals(source.Columns[index].Type))) 
				{
					throw new ArgumentException("The output type '" + output[i].Type.Name + 		
						"' in column '" + output[i].Name + "' is different form the source type '" +
						source.Columns[index].Type.Name + "'.");
				}
			}
			
			foreach (DataLine dataLine in source) 
			{
				DataLine filteredDataLine = new DataLine();
				filteredDataLine.Columns = output;
                
				object[] oFilteredDataLine = filteredDataLine.ToArray();
				object[] oSourceDataLine = dataLine.ToArray();
				for (int i = 0; i < columnsIndex.Length; i++) 
				{
					int index = columnsIndex[i];
					if (index != -1) 
						oFilteredDataLine[i] = oSourceDataLine[index];
				}
				
				newTable.Add(filteredDataLine);
			}
			
			return newTable;
		}


		#region Join DataLine to Table

		/// <summary>
		/// Join a DataLine to the top of each of the row of the current table.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public Table Join(DataLine source) 
		{
			return Join(source, this);
		}
        

		/// <summary>
		/// Both the row and the table must have at least one column.
		/// </summary>
		public static Table Join(DataLine sourceRow, Table source) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null.");
        
			if (sourceRow == null)
				throw new ArgumentNullException("The source row can't be null.");

			if (source.Columns.Count <= 0)
				throw new ArgumentException("There must be at least one element in the table.");
			
			if (sourceRow.Columns.Count <= 0)
				throw new ArgumentException("There must be at least one column in the DataLine.");
			
			ColumnSet outputCs = (ColumnSet)sourceRow.Columns.Clone();
			outputCs.Add(source.Columns);
			
			Table newTable = new Table();
			newTable.Columns = outputCs;
						
			foreach(DataLine dataLine in source) 
			{
				DataLine newDl = newTable.NewDataLine();
				object[] oDataline = newDl.ToArray();
				sourceRow.ToArray().CopyTo(oDataline, 0);
				if (sourceRow.Count >= 1)
					dataLine.ToArray().CopyTo(oDataline, sourceRow.Count);
				
				newTable.Add(newDl);
			}
			
			return newTable;
		}

		#endregion

		#region Union Table

		public void Union(Table source) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
			
			// Columns are compared by position when both tables have as many. When all of them
			// match, values are copied straight by position; otherwise each row goes through
			// DataLine.Filter against this table's columns.
			bool bEqual = source._columns.Count == this._columns.Count;
			for(int k = 0; bEqual && k < source._columns.Count; k++) 
			{
				if (!source.Columns[k].Equals(this._columns[k])) 
				{
					bEqual = false;
					break;
				}
			}

			foreach (DataLine d in source) 
			{
				if (bEqual) 
				{
					DataLine newDl = new DataLine();
					newDl.SetColumns(this._columns);
					newDl.FromArray(d.ToArray());
					this.Add(newDl);
				} 
				else 
				 this.Add(d.Filter(this._columns));
			}
		}

		public static Table Union(Table[] source) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
			if (source.Length <= 0)
				throw new ArgumentException("There must be at least one table");
			
			// The output columns are a clone of the first table's columns.
			return Union(source, (ColumnSet)source[0].Columns.Clone());
		}

		/// <summary>
		/// Union the contect of a table to a new table.
		/// </summary>
		/// <param name="output">The result of the filter</param>
		/// <param name="source">Different tables to union together</param>
		public static Table Union(Table[] source, ColumnSet output) 
		{
			if (source == null)
				throw new ArgumentNullException("The source can't be null");
			if (source.Length <= 0)
				throw new ArgumentException("There must be at least one table");
        
			if (output == null)
				throw new ArgumentNullException("The output can't be null");
        
			if (output.Count <= 0)
				throw new ArgumentException("There must be at least one column");

			Table newTable = new Table();
			newTable.Columns = output;

			foreach (Table t in source) 
			{
				// Each table is checked separately, so tables with matching and with different
				// layouts can be mixed.
				bool bEqual = t._columns.Count == output.Count;
				for(int k = 0; bEqual && k < t._columns.Count; k++) 
				{
					if (!t.Columns[k].Equals(output[k])) 
					{
						bEqual = false;
						break;
					}
				}

				foreach (DataLine d in t) 
				{
					if (bEqual) 
					{
						DataLine newDl = new DataLine();
						newDl.SetColumns(output);
						newDl.FromArray(d.ToArray());
						newTable.Add(newDl);
					} 
					else 
						newTable.Add(d.Filter(newTable.Columns));
				}
			}
			
			return newTable;
		}
		#endregion

		/// <summary>
		/// Remove empty columns from the table.
		/// </summary>
		/// <returns></returns>
		public Table RemoveEmptyColumns() 
		{
			return RemoveEmptyColumns(this);
		}

		public static Table RemoveEmptyColumns(Table source) 
		{
			if (source._columns.Count <= 0)
				throw new ApplicationException("There must be at least one column.");
			
			// A column is kept when at least one row has a non-null value in it. For example, with
			// 3 columns where only cells 0 and 2 are ever set, 2 columns remain.
			bool[] columnIdTable = new bool[source._columns.Count];
			
			foreach (DataLine dl in source._dataLines) 
			{
				for (int i = 0; i < dl.Count; i++) 
				{
					if (dl[i] != null) 
					{
						columnIdTable[i] = true;
					}
				}
			}
			
			ColumnSet outputCs = new ColumnSet();
			
			for (int i = 0; i < source._columns.Count; i++) 
			{
				if (columnIdTable[i])
					outputCs.Add(source._columns[i]);
			}
			
			if (outputCs.Count > 0)
				return Filter(source, outputCs);

			// When every cell is null, or there are no rows, the result has no columns and no
			// rows, and it shares the source's property bag.
			Table emptyTable = new Table();
			emptyTable.Properties = source._properties;
			return emptyTable;
		}

		/// <summary>
		/// Keep only the given columns of a Table.
		/// </summary>
		/// <param name="columns"></param>
		/// <returns></returns>
		public Table RemoveColumns(string[] columns) 
		{
			return RemoveColumns(this, columns);
		}

		/// <summary>
		/// Keep only the given columns of a Table.
		/// </summary>
		/// <param name="source">The source table</param>
		/// <param name="columns">A string array containing the columns to keep</param>
		/// <returns></returns>
		public static Table RemoveColumns(Table source, string[] columns) 
		{
			if (source._columns.Count <= 0)
				throw new ApplicationException("There must be at least one column.");
			
			ColumnSet newOutputSet = new ColumnSet();

			// Kept columns follow the source order, not the order of the names. Unknown names are
			// ignored, and a repeated name keeps its column once.
			for (int i = 0; i < source._columns.Count; i++) 
			{
				foreach (string column in columns) 
				{
					if (source._columns[i].Name == column) 
					{
						newOutputSet.Add(source._columns[i]);
						break;
					}
				}
			}
			
			return Filter(source, newOutputSet);
		}

		/// <summary>
		/// Remove all the columns of source table with different name for the table's columns.
		/// </summary>
		/// <param name="sourceTable">The table to remove from</param>
		/// <param name="table">The table to match</param>
		/// <returns>A new filtered table</returns>
		public static Table MatchColumns(Table sourceTable, Table table) 
		{
			// Columns are only narrowed when the source has more columns than the target. With
			// equal or fewer columns the source is returned unchanged, even if the names differ.
			if (sourceTable.Columns.Count > table.Columns.Count) 
			{
				List<string> intersectColumns = new List<string>();
				foreach (Column column in sourceTable.Columns) 
				{
					if (table.Columns.Contains(column.Name))
						intersectColumns.Add(column.Name);
				}
				return sourceTable.RemoveColumns(intersectColumns.ToArray());
			}
			return sourceTable;
		}
	}
}
