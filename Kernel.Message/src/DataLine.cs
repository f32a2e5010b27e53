using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml;

using Kernel.Message.Exceptions;

namespace Kernel.Message
{

  /// <summary>
  /// DataLine class represents a sequence of elements. Each position holds an element
  /// and has an specific defined type associated, see ColumnSet.
  /// </summary>
  [Serializable]
  public sealed class DataLine : System.Runtime.Serialization.ISerializable
  {
    #region Declarations

    /// <summary>
    /// Every position in _dataLine corresponds to the column at the same index in _columns; the two
    /// must stay the same length for the indexers and the serializers to line up.
    /// </summary>
    private ColumnSet _columns;     // Reference to the columns description
    private object[] _dataLine;     // The data to keep

    #endregion

    #region Constructors

    public DataLine()
    {}

    /// <summary>
    /// Only the values are restored here; the column set is not part of the serialized state and
    /// must be assigned afterwards.
    /// </summary>
    public DataLine(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
    {
      this._dataLine = (object[]) info.GetValue("dataLine", typeof(object[]));
    }

    #endregion 

    #region Properties

    /// <summary>
    /// Get the number of elements in the dataline 
    /// </summary>
    public int Count
    {
      get { return _dataLine.Length; }
    }

    /// <summary>
    /// Gets or sets the column definition
    /// </summary>
    public ColumnSet Columns
    {
      get { return _columns; }
      // Assigning through this property replaces the value array with a new empty one sized to the
      // columns, so any existing values are dropped.
      set { Initialize(value); }
    }

    /// <summary>
    /// Sets the column definition
    /// </summary>
    public void SetColumns(ColumnSet columns)
    {
      // Unlike the Columns setter, this keeps the current value array, so the new set must have
      // the same number of columns as the existing values.
      _columns = columns;
    }
    
    #endregion

    #region Access methods

    /// <summary>
    /// Gets or sets the data in the specified position
    /// </summary>
    /// <param name="index">An integer with the index of the data.</param>
    public object this[int index]
    {
      get { return _dataLine[index]; }
      set 
      { 
        // Values are converted to the column type on the way in, so Serialize later finds matching
        // types; a value that cannot be converted throws here.
        _dataLine[index] = ConvertType(index, value); 
      }
    }

    /// <summary>
    /// Gets or sets the data in the specified column.
    /// </summary>
    /// <param name="name">The name of the column in the data row</param>
    public object this[string name]
    {
      get 
      {        
        int idx = _columns.IndexOf(name);

        if (idx < 0)
          throw new ArgumentException("The column was not found.");

        return _dataLine[idx]; 
      }
      set
      { 
        // There is no not-found check on this path, unlike the getter.
        int idx = _columns.IndexOf(name);
        _dataLine[idx] = ConvertType(idx, value); 
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Filters the dataline and outputs a new one with
    /// only the selected columns.
    /// </summary>
    /// <param name="output">An ColumnSet with the columns desired in the new dataline</param>
    /// <returns>An instance of a new DataLine</returns>
    public DataLine Filter(ColumnSet output)
    {
      return DataLine.Filter(this, output);
    }

    /// <summary>
    /// Filters the dataline and outputs a new one with
    /// only the selected columns.
    /// </summary>
    /// <param name="source">The source DataLine</param>
    /// <param name="output">An ColumnSet with the columns desired in the new dataline</param>
    /// <returns>An instance of a new DataLine</returns>
    public static DataLine Filter(DataLine source, ColumnSet output)
    {
      DataLine dataLine = new DataLine();
      dataLine.Columns = output;
      
      // Output columns missing from the source stay null in the result.
      foreach(Column column in output)
      {
        if (source.Columns.Contains(column.Name))
          dataLine[column.Name] = source[column.Name];
      }

      return dataLine;
    }
    
    public static DataLine Filter(DataLine[] source, ColumnSet output)
    {
      DataLine dataLine = new DataLine();
      dataLine.Columns = output;
      
      foreach(Column column in output)
      {
        // The first source that has the column wins; later sources are not consulted for it.
        foreach(DataLine dl in source)
        {
          if (dl.Columns.Contains(column.Name))
          {
            dataLine[column.Name] = dl[column.Name];
            break;
          }
        }
      }
      
      return dataLine;
    }


    public static DataLine Join(DataLine[] sources, ColumnSet output)
    {
      DataLine dataLine = new DataLine();
      dataLine.Columns = output;
      
      // Sources are applied in order, so when several contain the same column the last one
      // overwrites the earlier values.
      foreach(DataLine dl in sources)
      {
        foreach(Column column in dl.Columns)
        {
          if(output.Contains(column.Name))
            dataLine[column.Name] = dl[column.Name];
        }
      }
      
      return dataLine;
    }

    public static DataLine Join(DataLine source1, DataLine source2, ColumnSet output)
    {
      DataLine[] sources = new DataLine[2];
      sources[0] = source1;
      sources[1] = source2;
      return DataLine.Join(sources, output);
    }

    internal object ConvertType(int index, object data)
    {
      if (data == null)
        return null;

      // Only an exact type match passes through unchanged; for example an int stored in a long
      // column becomes a long.
      if (_columns[index].Type != data.GetType())
        return Convert.ChangeType(data, _columns[index].Type);
      else
        return data;
    }

    #endregion 

    #region Initializers

    private void Initialize(ColumnSet columns)
    {
      if (columns == null)
        throw new ArgumentNullException("columns", "Need a valid CoulmnSet");

      if (columns.Count < 1)
        throw new ArgumentException("There has to be at least one column element", "columns");

      _dataLine = new object[columns.Count];         
      _columns = columns;
    }

    #endregion

    #region Serialization

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("dataLine", this._dataLine,typeof(object[]));
    }
    
    public void Serialize(Stream stream)
    {
      BinaryDataWriter writer = new BinaryDataWriter(stream);
     
      // Each key is the index of a null column and each value is the distance from the previous
      // null. For example, nulls at 1 and 4 are written as 1 and 3.
      SortedList list = new SortedList();
      int count = 0;
      for(int i=0; i<_columns.Count; i++)
      {
        if (_dataLine[i] == null)
        {
          list.Add(i, count);
          count = 0;
        }
        count += 1;
      }

      writer.Write7BitEncodedInt(list.Count);
      for(int i=0; i<list.Count; i++)
        writer.Write7BitEncodedInt((int)list.GetByIndex(i));

      for(int i=0; i<_columns.Count; i++)
      { 
        if (!list.ContainsKey(i))
        {
          // Non-null values must already have the exact column type, because the writer picks its
          // encoding from the column type.
          if (_dataLine[i].GetType() != _columns[i].Type)
            throw new InvalidMessageException("The type in the dataLine is not the same of the column.");
          
          writer.Write(_dataLine[i], Transform.TransmisionType(_columns[i].Type));
        }
      }
      
    }

    public void Unserialize(Stream stream)
    {      
      BinaryDataReader reader = new BinaryDataReader(stream);

      SortedList list = new SortedList();
      
      int size = reader.Read7BitEncodedInt();      
      // There cannot be more nulls than columns; a larger count means the input is not a valid
      // row.
      if (size < 0 || size > _columns.Count)
        throw new InvalidMessageException("The number of null values exceeds the number of columns.");

      int count = 0;
      for(int i=0; i<size; i++)
      {
        int val = reader.Read7BitEncodedInt();
        // The distances are summed back into absolute column indexes, the reverse of the encoding
        // in Serialize.
        count += val;
        list.Add(count, val);
      }
          
      for(int i=0; i<_columns.Count; i++)
      { 
        // Column values are read in column order and only for non-null positions, matching the
        // write order.
        if (list.ContainsKey(i))
          _dataLine[i] = null;
        else
          _dataLine[i] = reader.Read(Transform.TransmisionType(_columns[i].Type));
      }     
    }
    
    public void SerializeToXml (XmlTextWriter writer)
    {
      writer.WriteStartElement("row");
      for(int i=0; i<_columns.Count; i++)
      { 
        // Null values are left out entirely; a column missing from the XML reads back as null.
        if (_dataLine[i] != null)
        {
          writer.WriteStartElement("value");
          writer.WriteAttributeString("name", _columns[i].Name);
          writer.WriteAttributeString("data", Transform.ToXml(this._dataLine[i]));
          writer.WriteEndElement();
        }
      }      
      writer.WriteEndElement();
    }
    
    public void UnserializeFromXml(XmlTextReader reader)
    {
      bool doing = reader.Read();
      reader.MoveToContent();

      while (doing)
      {
        if (reader.IsStartElement())
        {
          if (reader.Name == "value")
          {
            string name = reader.GetAttribute("name");
            // Values whose names are not columns of this row are skipped without an error.
            if (_columns.Contains(name))
            {
              DataType type =  Transform.TransmisionType(_columns[name].Type);
              // This goes through the name indexer, so the value is converted to the column type.
              this[name] = Transform.FromXml(reader.GetAttribute("data"), type);
            }            
            doing = reader.Read();
            reader.MoveToContent();                        
          }
          else
            throw new ApplicationException("Expected a value element.");
        }
        else
          doing = false;
      }
      reader.MoveToContent();
    }    

    #endregion Serialization

    #region ToArray, CopyToDictionary, Initialize data

    public object[] ToArray()
    {
      // This returns the internal array itself, so writes to the result change this line without
      // any type conversion.
      return _dataLine;
    }
    
    public void CopyToDictionary(System.Collections.IDictionary dictionary)
    {
      for(int i=0; i < _columns.Count; i++)
      {
        if (dictionary.Contains(_columns[i].Name))
          dictionary[_columns[i].Name] = this._dataLine[i];
        else
          dictionary.Add(_columns[i].Name, this._dataLine[i]);
      }
    }

    public void FromArray(object[] data)
    {
      // The data must match the column count exactly, because values are matched by position.
      if (data.Length != _columns.Count)
        throw new ArgumentException("The size of the columns defined differs form the data provided");

      if (_dataLine == null)
        _dataLine = new object[_columns.Count];

      for(int i=0; i < _dataLine.Length; i++)
        _dataLine[i] = ConvertType(i, data[i]);
    }

    #endregion ToArray CopyToDictionary

    #region Clonation and copies
    /// <summary>
    /// A shallow copy: the value array is new, but the values themselves are shared with this line.
    /// </summary>
    public object Clone()
    {
      DataLine dl = new DataLine();
      dl.Columns = (ColumnSet)this._columns.Clone();
      dl._dataLine = new object[this._dataLine.Length];
      
      this._dataLine.CopyTo(dl._dataLine, 0);

      return dl;
    }

    /// <summary>
    /// A deep copy made by a binary round trip, so it needs the same type rules that Serialize
    /// enforces.
    /// </summary>
    public object Copy()
    {
      MemoryStream stream = new MemoryStream();
      
      DataLine dl = new DataLine();
      dl.Columns = (ColumnSet) this._columns.Copy();

      this.Serialize(stream);
      stream.Position = 0;
      dl.Unserialize(stream);

      return dl;
    }

    #endregion Clonation and Copies

    #region ToString

    /// <summary>
    /// Gets a string representation of the current DataLine and its values.
    /// When a DataLine value is null the string representation will be the same as 
    /// an empty string (String.Empty).
    /// </summary>
    /// <returns>The string representation of the dataline.</returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      bool isFirst = true;
      // Every position after the first adds a separator even when its value is null, so the column
      // positions stay countable.
      for(int i=0; i < _dataLine.Length; i++)
      {
        object val = _dataLine[i];

        if (isFirst)
        {
          if (val != null)
            sb.AppendFormat("{0}", val.ToString());

          isFirst = false;
        }
        else
        {
          if (val != null)
            sb.AppendFormat(", {0}", val.ToString());
          else
            sb.Append(", ");
        }
      }
      sb.AppendFormat("\n");

      return sb.ToString();
    }

    #endregion ToString
  }
}
