using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using Kernel.Message.Exceptions;

namespace Kernel.Message
{
  /// <summary>
  /// FrameHandler is a static class to serialize and deserialize frames.
  /// </summary>
  public sealed class FrameHandler
  {
    public static byte[] Serialize(FrameBase frame)
    {
      MemoryStream stream = new MemoryStream();

      Serialize(frame, stream);
      byte[] result = stream.ToArray();

      stream.Close();

      return result;
    }

    public static FrameBase Unserialize(byte[] frame)
    {
      MemoryStream stream = new MemoryStream(frame);

      return Unserialize(stream);
    }

    /// <summary>
    /// The body goes to a temporary stream first because the header, which is written before it,
    /// carries the body length.
    /// </summary>
    public static void Serialize(FrameBase frame, Stream stream)
    {
      MemoryStream istream = new MemoryStream();

      frame.Serialize(istream);

      // Write the header data
      frame.Header.TagSize = (int)istream.Position;
      frame.Header.Serialize(stream);

      // Write the stored data (istream)
      istream.WriteTo(stream);      
    }

    public static FrameBase Unserialize(Stream stream)
    {
      // Read the data head
      FrameHeader header = new FrameHeader();
      // The header decides which frame class reads the rest of the stream, so it has to be read
      // before the frame is built.
      header.Unserialize(stream);

      // Create the apropiated Frame instance
      FrameBase frame =  FrameFactory.Build(header.TagName);

      // Now read the reat of the data
      frame.Header = header;
      frame.Unserialize(stream);

      return frame;
    }


    public static void TransformToHTML(FrameBase frame, Stream stream)
    {
      FrameHandler.TransformToHTML(frame, new StreamWriter(stream));
    }

    public static void TransformToHTML(FrameBase frame, TextWriter stream)
    {
      // First we serialize the frame model
      MemoryStream memstream = new MemoryStream();
      // The frame is rendered to XML in memory and then transformed by the XSLT resource embedded
      // in the assembly.
      XmlTextWriter writer = new XmlTextWriter(new StreamWriter(memstream));
      frame.SerializeToXml(writer);
      // The flush must happen before the stream is rewound, or the XML document would be read
      // incomplete.
      writer.Flush();

      memstream.Position = 0;
      XPathDocument xdoc = new XPathDocument(memstream);

      // Get the XSLT transformation
      Assembly assembly = Assembly.GetExecutingAssembly();
      Stream xslt = assembly.GetManifestResourceStream("Kernel.Message.Resources.RenderToHtml.xslt"); 
      
      XslCompiledTransform transform = new XslCompiledTransform();
      transform.Load(new XPathDocument(xslt).CreateNavigator(), null, null);

      transform.Transform(xdoc.CreateNavigator(), null, stream);
    }
  }
}
