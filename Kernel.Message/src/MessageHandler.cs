/*
 * Wraps a Composite in a message envelope: a six-byte header of four fixed tag bytes, a version
 * byte and a flags byte, followed by the composite's content, which is deflated when the header's
 * compression bit is set. Serialize builds the header from an optional property dictionary;
 * Unserialize reads the header first and uses the same bit to decide whether to inflate the rest.
 */
using System;
using System.IO;
using System.Collections;
using Memory = Kernel.Message.Memory;

using Kernel.Message.Exceptions;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Kernel.Message
{
  public sealed class MessageHandler
  {
    public static byte[] Serialize (Composite composite)
    {
      MemoryStream stream = new MemoryStream();

      Serialize(composite, stream);
      byte[] result = stream.ToArray();

      stream.Close();

      return result;
    }

    public static byte[] Serialize(IDictionary properties, Composite composite)
    {
      MemoryStream stream = new MemoryStream();

      Serialize(properties, composite, stream);
      byte[] result = stream.ToArray();

      stream.Close();

      return result;
    }

    public static void Serialize (Composite composite, Stream stream)
    {     
      Serialize(null, composite, stream);
    }

    public static void Serialize(IDictionary properties, Composite composite, Stream stream)
    {      
      // Create message header and declare optional properties
      MessageHeader header = SetProperties(properties);

      // Write the header 
      header.Serialize(stream);

      // The header is written uncompressed before this check, because Unserialize must read it
      // from the raw stream to learn whether inflation is needed.
      if (header.Compression)
      {
        // The composite is first written to a memory buffer, then the whole buffer is copied
        // through the deflater into the target stream.
        MemoryStream ms = new MemoryStream();
        // Write the content to the stream      
        composite.Serialize(ms);

        // Compress the content to the stream      
        DeflaterOutputStream gzstream = new DeflaterOutputStream(stream, new Deflater(Deflater.BEST_COMPRESSION));
        ms.Position = 0;
        ms.WriteTo(gzstream);        
        // Finish flushes the deflater's pending output; without it the compressed content would be
        // cut short.
        gzstream.Finish();
      }
      else
        composite.Serialize(stream);
    }

    public static Composite Unserialize(byte[] message)
    {
      MemoryStream stream = new MemoryStream(message);

      return Unserialize(stream);
    }

    public static Composite Unserialize(Stream stream)
    {
      MessageHeader header = new MessageHeader();
      header.Unserialize(stream);
      
      Composite composite = new Composite();
      
      if (header.Compression)
      {

        // The inflater wraps the remaining stream, decompressing the content the deflater wrote in
        // Serialize.
        InflaterInputStream gzstream = new InflaterInputStream(stream);
        composite.Unserialize(gzstream);
      }
      else
        composite.Unserialize(stream);
      

      return composite;
    }

    /// <summary>
    /// Compression stays on unless the dictionary has a non-null Compression entry; that entry goes
    /// through Convert.ToBoolean, so true, "false" or 0 all work, while a value it cannot convert
    /// throws.
    /// </summary>
    private static MessageHeader SetProperties(IDictionary properties)
    {
      MessageHeader header = new MessageHeader();

      if (properties != null)
      {
        if (properties["Compression"] != null)
          header.Compression = Convert.ToBoolean(properties["Compression"]);
        else
          header.Compression = true;
      }
      else
        header.Compression = true;

      return header;
    }
  }// public sealed class MessageHandler

  internal class MessageHeader
  {
    #region Declarations

    byte  _version;   // Version, 255 reserved
    /// <summary>
    /// 64 is bit 6 (0x40), the bit Compression reads, so a fresh header starts with compression on.
    /// </summary>
    byte  _flags = 64;     // 8 bits [reserved]
    
    readonly byte[] _tag = { 84, 65, 71, 83}; // 32 bits (ASCII 4 Chars)

    #endregion

    #region Serialization

    /// <summary>
    /// Serialize the header to the stream.
    /// </summary>
    /// <param name="stream">The stream to be used.</param>
    internal void  Serialize(Stream stream)
    {
      BinaryWriter writer = new BinaryWriter(stream);
      
      if (this._tag.Length != 4)
        throw new InvalidMessageException("Tag name must be 4 characters long");

      writer.Write(_tag);
      writer.Write(this._version);
      writer.Write(this._flags);

      return;
    }

    /// <summary>
    /// Unserialize the header from the stream.
    /// </summary>
    /// <param name="stream">The stream to be used.</param>
    internal void Unserialize(Stream stream)
    {
      BinaryReader reader = new BinaryReader(stream);
      byte[] tag = new byte[4];

      reader.Read(tag,0,4);
      
      // match tag
      if (Memory.Compare(tag, this._tag, 4) == false)
        throw new InvalidMessageException("Invalid message, The 'TAGS' id is missing");

      this._version = reader.ReadByte();

      if (_version == 255)
        throw new InvalidMessageException("Corrupt header, version can never reach 255.");
      
      this._flags = reader.ReadByte();
    }
    #endregion

    #region Properties

    public int HeaderSize
    {
      get { return 4 + 1 + 1; }
    }

    /// <summary> Gets of sets the version. </summary>
    public byte Version
    {
      get { return this._version; }
    }

    public bool Compression
    {
      // Shifts bit 6 down to bit 0: flags 0x40 gives 1 and true, flags 0x00 gives false; the
      // setter sets that bit with 0x40 or clears only it with 0xBF.
      get { return (((this._flags >> 6) & 0x1) > 0); }
      set 
      { 
        if (value) this._flags |= 0x40;
        else this._flags &= 0xBF;
      }
    }
    #endregion
  }// class MessageHeader
}
