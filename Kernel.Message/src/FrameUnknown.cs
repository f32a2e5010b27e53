/*
 * Keeps a frame of unrecognised type as opaque bytes so it can be written back out unchanged;
 * Unserialize must run before Serialize, since only Unserialize fills the byte buffer.
 */
using System;
using System.IO;

using Kernel.Message.Exceptions;

namespace Kernel.Message
{
  /// <summary>
  /// FrameUnknown class. Wraps a unknow frame message type.
  /// </summary>
  public sealed class FrameUnknown : FrameBase
  {
    private byte[] _data;

    public override Properties Properties
    {
      get { return null; }
      set { }      
    }

    internal FrameUnknown(string tag)
      : base(tag)
    {}

    public override void Serialize(Stream stream)
    {
      stream.Write(_data,0,_data.Length);
    }

    public override void SerializeToXml(System.Xml.XmlTextWriter writer)
    {
      throw new ApplicationException("Not implemented");
    }

    public override void UnserializeFromXml(System.Xml.XmlTextReader reader)
    {
      throw new ApplicationException("Not implemented");
    }

    /// <summary>
    /// Reads the body length recorded in the header, the same count FrameHandler.Serialize stores
    /// in TagSize, so the reader stops at the end of this frame's body.
    /// </summary>
    public override void Unserialize(Stream stream)
    {
      _data = new BinaryReader(stream).ReadBytes(Header.TagSize);
    }

    public override FrameBase Copy()
    {
      throw new MessageException("Unable to copy an unknown fame message.");
    }
  }
}
