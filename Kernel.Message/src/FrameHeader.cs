using System;
using System.IO;
using System.Text;

using Kernel.Message.Exceptions;

namespace Kernel.Message
{
  /// <summary>
  /// Class that represents the header of a frame.
  /// It is serializable and provides methods for 
  /// access the header data.
  /// </summary>
  internal sealed class FrameHeader
  {
    #region Declarations

    private byte  _version;   // Version, 255 reserved
    private byte  _flags;     // 8 bits [reserved]
    private int   _rawSize;   // 32 bits (size all the message without header)
    private byte[] _tag;      // 32 bits (ASCII 4 Chars)

    #endregion

    #region Serialization

    /// <summary>
    /// Serialize the header to the stream.
    /// </summary>
    /// <param name="stream">The stream to be used.</param>
    internal void  Serialize(Stream stream)
    {
      // Header layout: 4 tag bytes, 1 version byte, 1 flags byte and a 4-byte length, 10 bytes in
      // total.
      BinaryWriter writer = new BinaryWriter(stream);
      
      if (_tag.Length != 4)
        throw new InvalidMessageException("Tag name must be 4 characters long");

      writer.Write(_tag);
      writer.Write(_version);
      writer.Write(_flags);
      writer.Write(_rawSize);  

      return;
    }

    /// <summary>
    /// Unserialize the header from the stream.
    /// </summary>
    /// <param name="stream">The stream to be used.</param>
    internal void Unserialize(Stream stream)
    {
      BinaryReader reader = new BinaryReader(stream);

      // Only the tag bytes are read here; whether they name a known frame type is decided later by
      // FrameFactory. ReadBytes keeps reading until it has all four.
      _tag = reader.ReadBytes(4);
      
      this._version = reader.ReadByte();

      if (_version == 255)
        throw new InvalidMessageException("Corrupt header, invalid version.");
      
      // Only the high four bits of the flags are kept; the low four are cleared on read.
      this._flags = (byte) (240 & reader.ReadByte());
      this._rawSize = reader.ReadInt32();

      // A zero-length body is rejected, so every frame carries at least one byte of content.
      if (_rawSize == 0)
        throw new InvalidMessageException("Corrupt header, tag size can't be zero.");
    }
    #endregion

    #region Properties

    public int HeaderSize
    {
      get { return 4 + 2 + 4; }
    }

    /// <summary> Gets of sets the version. </summary>
    public byte Version
    {
      get { return _version; }
      set { _version = value; }
    }

    public byte Flags
    {
      get { return _flags; }
      set { _flags = value; }
    }

    /// <summary>Gets or sets the data length. </summary>
    public int TagSize
    {
      get { return _rawSize; }
      set { _rawSize = value; }
    }

    public byte[] Tag
    {
      get { return _tag; }
      set 
      { 
        _tag = value;
      }
    }

    public string TagName
    {
      get 
      { 
        Encoding enc = Encoding.ASCII;
        // The tag is always read as four ASCII characters.
        return enc.GetString(_tag, 0,4);
      }
    }
    #endregion

  }// class FrameHeader
}
