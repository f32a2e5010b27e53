using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace Kernel.Message
{
	
	/// <summary>
	/// Abstract class used as the base for all frame classes.
	/// </summary>
	public abstract class FrameBase
	{
		/// <summary>
		/// Properties associated with the message.
		/// </summary>
		public abstract Properties Properties
		{
			get;
			set;
		}

		/// <summary>
		/// Serializes the message.
		/// </summary>
		/// <param name="stream">Stream where the message will be serialized.</param>
		public abstract void Serialize(Stream stream);

		/// <summary>
		/// Unserializes a message.
		/// </summary>
		/// <param name="stream">Stream from where the message will be unserialized.</param>
		public abstract void Unserialize(Stream stream);

		/// <summary>
		/// Serializes a message to an XML stream.
		/// </summary>
		/// <param name="writer">XmlTextWriter used to create the XML stream.</param>
		public abstract void SerializeToXml(XmlTextWriter writer);

		/// <summary>
		/// Unserialized a message from an XML stream.
		/// </summary>
		/// <param name="reader">XmlTextReader to populate a message.</param>
		public abstract void UnserializeFromXml(XmlTextReader reader);

		/// <summary>
		/// Creates a copy of message.
		/// </summary>
		/// <returns>An exact copy of a frame.</returns>
		public abstract FrameBase Copy();

		private FrameHeader _header = new FrameHeader();

		internal FrameBase(string tag)
		{
			// The tag must be exactly four characters; its four ASCII bytes become the header tag,
			// so "BLOB" is stored as four bytes.
			tag.Trim();
			if(tag.Length != 4)
			{
				throw new Exceptions.InvalidMessageException("Invalid frame type: '"+tag+"', it must be 4 characters long.");
			}
			_header.Tag = new byte[4];
			
			// Characters outside ASCII are encoded as '?' by the ASCII encoding, so the tag bytes
			// only round-trip for plain ASCII tags.
			System.Text.Encoding.ASCII.GetBytes(tag,0,4,_header.Tag,0);
		}

		internal FrameHeader Header
		{
			get
			{
				return _header;
			}
			set
			{
				_header = value;
			}
		}
	}

	/// <summary>
	/// Binary message frame. 
	/// </summary>
	/// <remarks>
	///		<para>The Binary frame is used to send binary data that is not serializable. 
	///			It allows memory from another source to be passed to a different process
	///			without being copied into an intermediate array.
	///		</para>
	/// </remarks>
	[Serializable]
	public sealed class Binary : Kernel.Message.FrameBase, ISerializable 
	{
		private Properties _properties = new Properties(); 
		private byte[] _buffer;

		/// <summary>
		/// Creates a new Binary frame.
		/// </summary>
		public Binary():base("BLOB")	
		{			
		}

		/// <summary>
		/// Runtime deserialization constructor; chaining to this() sets the "BLOB" header before
		/// the stored fields are restored.
		/// </summary>
		public Binary(SerializationInfo info, StreamingContext context):this()
		{			
			_properties = (Properties)info.GetValue("properties",typeof(Properties));
			_buffer = (byte [])info.GetValue("buffer",typeof(byte[]));
		}

		/// <summary>
		/// Properties associated with the Binary frame.
		/// </summary>
		public override Properties Properties 
		{
			get { return _properties; }
			set { _properties = value; }
		}

		/// <summary>
		/// Memory of the buffer.
		/// </summary>
		public byte[] Memory
		{
			get { return _buffer; }
			set { _buffer = value; }
		}

		/// <summary>
		/// Copying goes through the binary format, so the copy shares no buffer with the original
		/// but needs the header version to be one Unserialize accepts.
		/// </summary>
		public override FrameBase Copy()
		{			
			MemoryStream stream = new MemoryStream();

			this.Serialize(stream);
			stream.Position = 0;

			Binary frame = new Binary();
			frame.Unserialize(stream);

			return frame;
		}

		/// <summary>
		/// Keys "properties" and "buffer" must match the names read back by the deserialization
		/// constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("properties",_properties);
			info.AddValue("buffer",_buffer,typeof(byte[]));
		}

		/// <summary>
		/// Serializes a Binary message.
		/// </summary>
		/// <param name="stream">
		/// Stream to write the message to.
		/// </param>
		public override void Serialize(Stream stream) 
		{			
			// Properties are written straight to the stream ahead of the length; the writer is not
			// flushed here, so the caller's stream sees the bytes as the writer passes them
			// through.
			BinaryWriter writer = new BinaryWriter(stream);

			// write properties
			_properties.Serialize(stream);

			// write data; a null buffer is written as an empty one
			writer.Write(_buffer == null ? 0 : _buffer.Length);
			// Layout is properties, then a four-byte little-endian length, then the raw bytes;
			// Unserialize reads them back in this same order.
			writer.Write(_buffer ?? new byte[0]);
		}

		/// <summary>
		/// Unserializes a Binary message.
		/// </summary>
		/// <param name="stream">
		/// Stream to read the message from.
		/// </param>
		public override void Unserialize(Stream stream) 
		{			
			BinaryReader reader = new BinaryReader(stream);
			// Only version 0x00 is understood; any other header version is rejected before any
			// bytes are read.
			byte version = this.Header.Version;

			switch(version)
			{
				case 0x00:
				{
					_properties.Unserialize(stream);

					int len = reader.ReadInt32();
					_buffer = ReadBuffer(reader, len);
					break;
				}				
				default:
					throw new Exceptions.InvalidMessageException("Binary message version "+this.Header.Version+" is not supported.");			
			}
		}

		/// <summary>
		/// Reads at most length bytes in chunks of up to 81920, so a large declared length does not
		/// allocate a huge array up front; a stream that ends early yields a shorter buffer instead
		/// of an error.
		/// </summary>
		private static byte[] ReadBuffer(BinaryReader reader, int length)
		{
			if(length < 0)
			{
				throw new Exceptions.InvalidMessageException("Invalid binary data length: "+length+".");
			}

			MemoryStream data = new MemoryStream();
			// With length zero the chunk is empty, the loop never runs, and an empty array is
			// returned.
			byte[] chunk = new byte[Math.Min(length, 81920)];
			while(length > 0)
			{
				int read = reader.Read(chunk, 0, Math.Min(length, chunk.Length));
				if(read == 0)
				{
					break;
				}
				data.Write(chunk, 0, read);
				length -= read;
			}
			return data.ToArray();
		}

		/// <summary>
		/// Serializes a Binary message to an XML stream.
		/// </summary>
		/// <param name="writer">
		/// XmlTextWriter used to create the XML stream.
		/// </param>
		public override void SerializeToXml(XmlTextWriter writer) 
		{
			writer.WriteStartElement("binary");

			// Write Properties
			if(_properties.Count > 0)
			{
				_properties.SerializeToXml(writer);
			}

			writer.WriteStartElement("data");

			// Write the buffer
			if(_buffer != null)
			{
				// A null buffer writes an empty data element, which reads back leaving the buffer
				// unchanged rather than setting it.
				writer.WriteString(Convert.ToBase64String(_buffer)); 
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Deserializes a Binary messages from an XML stream.
		/// </summary>
		/// <param name="reader">Binary message in XML form.</param>
		public override void UnserializeFromXml(XmlTextReader reader) 
		{
			reader.MoveToContent();
			
			if(reader.Name != "binary")
			{
				throw new ApplicationException("Expected a binary element.");
			}

			// Children may come in any order and repeat; a later data element replaces the earlier
			// buffer.
			bool goOn = reader.Read();
			
			reader.MoveToContent();
			while(goOn)
			{
				if(reader.IsStartElement())
				{
					switch(reader.Name)
					{
						// Deserialize properties
						case "properties":
							if(!reader.IsEmptyElement)
							{
								_properties.UnserializeFromXml(reader);
							}

							goOn = reader.Read();
							reader.MoveToContent();
							break;
						case "data":
							if(!reader.IsEmptyElement)
							{
								// ReadString leaves the reader on the closing data tag, so the
								// following Read moves past it.
								string data = reader.ReadString();

								if(data != null && data != String.Empty)
								{
									_buffer = Convert.FromBase64String(data);																		
								}
							}

							goOn = reader.Read();
							reader.MoveToContent();
							break;	
						default:
							throw new ApplicationException("Expected property or data element.");
					}						
				}
				else
				{
					// The first non-start node ends the loop, and ReadEndElement consumes the
					// closing binary tag.
					goOn = false;
					reader.MoveToContent();
					reader.ReadEndElement();
				}
			}					  
		}		
	}
}
