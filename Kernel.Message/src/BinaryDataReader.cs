using System;
using System.IO;
using System.Globalization;

namespace Kernel.Message
{
	/// <summary>
	/// Reads binary data from a stream.  This object will not close and dispose the underlying stream so the 
	/// user is reponsible for disposing the stream.
	/// </summary>
	internal class BinaryDataReader 
	{
		private BinaryReader _reader;

		/// <summary>
		/// Creates a reader over the given stream.
		/// </summary>
		public BinaryDataReader(Stream buffer)
		{	
			_reader = new BinaryReader(buffer);
		}

		/// <summary>
		/// The BinaryReader used to read the underlying stream.
		/// </summary>
		public BinaryReader BinaryReader
		{
			get 
			{
				return _reader;
			}
		}

		/// <summary>
		/// Reads the binary data from the underlying stream into a .NET type.
		/// </summary>
		/// <param name="type">Data type expected to be returned.</param>
		/// <returns>The .NET object.</returns>
		public object Read(DataType type)
		{
			object result = null;

			switch(type)
			{
				case DataType.Boolean:
					result = _reader.ReadBoolean();
					break;
				case DataType.Byte:
					result = _reader.ReadByte();
					break;
				case DataType.SByte:
					result = _reader.ReadSByte();
					break;
				case DataType.Char:
					result = _reader.ReadChar();
					break;
				case DataType.DateTime:
					// The text is written by BinaryDataWriter in a fixed invariant pattern, so
					// parsing with the invariant culture gives back the same instant.
					result = DateTime.Parse(_reader.ReadString(),CultureInfo.InvariantCulture);
					break;
				case DataType.Decimal:
					result = _reader.ReadDecimal();
					break;
				case DataType.Single:
					result = _reader.ReadSingle();
					break;
				case DataType.Double:
					result = _reader.ReadDouble();
					break;
				case DataType.Binary:
					// Binary values carry a 7-bit encoded length prefix, unlike the four-byte
					// length used by the Binary frame.
					int length = this.Read7BitEncodedInt();
					result = this.ReadBuffer(length);
					break;	
				case DataType.Int16:
					result = _reader.ReadInt16();
					break;
				case DataType.Int32:
					result = _reader.ReadInt32();
					break;
				case DataType.Int64:
					result = _reader.ReadInt64();
					break;
				case DataType.UInt16:
					result = _reader.ReadUInt16();
					break;
				case DataType.UInt32:
					result = _reader.ReadUInt32();
					break;
				case DataType.UInt64:
					result = _reader.ReadUInt64();
					break;
				case DataType.String:
					result = _reader.ReadString();
					break;	
				case DataType.Guid:
					// A Guid is always 16 raw bytes with no length prefix; fewer remaining bytes
					// give a short array that the Guid constructor rejects.
					result = new Guid(_reader.ReadBytes(16));
					break;			
				default:
					throw new ArgumentException(String.Format("The parameter data type of {0} is invalid.",Enum.GetName(typeof(DataType), type)));
			}

			return result;
		}
		
		/// <summary>
		/// Each byte holds 7 value bits, low group first, and a set high bit means another byte
		/// follows; 300 arrives as 0xAC 0x02.
		/// </summary>
		public int Read7BitEncodedInt()
		{
			int count = 0;
			int shift = 0;
			byte b;

			do
			{
				// Five bytes already cover all 32 bits, so reaching a shift of 35 means the data
				// is malformed.
				if (shift == 5 * 7)
				{
					throw new FormatException("Too many bytes in what should have been a 7 bit encoded Int32.");
				}

				// ReadByte handles end of stream cases for us.
				b = _reader.ReadByte();
				count |= (b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80)!=0);

			return count;					
		}	

		private byte[] ReadBuffer(int length)
		{
			if (length < 0)
			{
				throw new Exceptions.InvalidMessageException("Invalid binary data length: " + length + ".");
			}

			MemoryStream data = new MemoryStream();
			byte[] chunk = new byte[Math.Min(length, 81920)];
			while (length > 0)
			{
				int read = _reader.Read(chunk, 0, Math.Min(length, chunk.Length));
				if (read == 0)
				{
					break;
				}
				data.Write(chunk, 0, read);
				length -= read;
			}
			return data.ToArray();
		}
	}	
}
