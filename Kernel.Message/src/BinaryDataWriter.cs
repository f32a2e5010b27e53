/*
 * Writes typed values to a stream in the layout BinaryDataReader reads back. Write(object) picks a
 * DataType from the value's runtime type through Transform.TransmisionType, and the typed overload
 * casts the value and writes it with the wrapped BinaryWriter. Byte arrays get a 7-bit encoded
 * length prefix, and DateTime is written as invariant text. The caller keeps ownership of the
 * stream.
 */
using System;
using System.IO;
using System.Globalization;

namespace Kernel.Message
{
	/// <summary>
	/// Writes binary data to a stream.  This object will 
	/// not close and dispose the underlying stream so the user is responsible for 
	/// disposing the stream.
	/// </summary>
	internal class BinaryDataWriter 
	{
		private BinaryWriter _writer;

		/// <summary>
		/// Creates a writer over the given stream.
		/// </summary>
		public BinaryDataWriter(Stream buffer)
		{	
			_writer = new BinaryWriter(buffer);
		}

		/// <summary>
		/// The BinaryWriter used to write the underlying stream.
		/// </summary>
		public BinaryWriter BinaryWriter
		{
			get 
			{
				return _writer;
			}
		}		
		
		public void Write(Object data)
		{
			// The data must not be null, because GetType is called on it before any type check.
			this.Write(data,Transform.TransmisionType(data.GetType()));
		}

		public void Write(Object data, DataType type)
		{			
			switch(type)
			{
				case DataType.Boolean:
					_writer.Write((bool)data);
					break;
				case DataType.Byte:
					_writer.Write((byte)data);
					break;
				case DataType.SByte:
					_writer.Write((sbyte)data);
					break;
				case DataType.Char:
					_writer.Write((char)data);
					break;
				case DataType.DateTime:					
					// Seven fractional digits keep the full tick precision, but no time-zone
					// marker is written.
					_writer.Write(((DateTime)data).ToString("yyyy-MM-ddTHH:mm:ss.fffffff",CultureInfo.InvariantCulture));					
					break;
				case DataType.Decimal:					
					_writer.Write((decimal)data);
					break;
				case DataType.Single:					
					_writer.Write((float)data);
					break;
				case DataType.Double:					
					_writer.Write((double)data);
					break;
				case DataType.Binary:				
					// The length prefix tells the reader how many bytes follow. For example, a
					// length of 300 is written as 0xAC 0x02.
					this.Write7BitEncodedInt(((byte[])data).Length);
					_writer.Write((byte[])data);
					break;			
				case DataType.Int16:
					_writer.Write((short)data);
					break;
				case DataType.Int32:
					_writer.Write((int)data);
					break;
				case DataType.Int64:
					_writer.Write((long)data);
					break;
				case DataType.UInt16:
					_writer.Write((ushort)data);
					break;
				case DataType.UInt32:
					_writer.Write((uint)data);
					break;
				case DataType.UInt64:
					_writer.Write((ulong)data);
					break;
				case DataType.String:
					_writer.Write((string)data);
					break;		
				case DataType.Guid:
					_writer.Write(((Guid)data).ToByteArray());
					break;			
				default:
					throw new ArgumentException(String.Format("The parameter data type of {0} is invalid.",Enum.GetName(typeof(DataType), type)));
			}				
		}

		public void Write7BitEncodedInt(int value)
		{
			do
			{
				// The mask clears the sign bits that the arithmetic shift carries in, so a
				// negative value ends after five bytes instead of looping forever.
				int high = (value >> 7) & 0x01ffffff;
				byte b = (byte)(value & 0x7f);
						
				if (high != 0)
				{
					b = (byte)(b | 0x80);
				}
			
				// The do-while runs at least once, so zero is still written as a single 0x00 byte.
				_writer.Write(b);

				value = high;

			} while (value != 0);			
		}
	}	
}
