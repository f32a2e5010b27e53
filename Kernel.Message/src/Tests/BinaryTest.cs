/*
 * Exercises the Binary frame: Copy must give an independent byte array and drop a property whose
 * value is null, and the frame must survive FrameHandler serialization, BinaryFormatter
 * serialization and an XML round trip with its properties and bytes intact.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;

using NUnit.Framework;

namespace Kernel.Message.Tests
{
	[TestFixture]
	public class BinaryTest
	{
		[Test]
		public void CopyTest()
		{
			Binary b = new Binary();
			b.Memory = new byte[]{1,2,3,4,5};

			Binary copy = (Binary)b.Copy();
			// If Copy shared the array, this write would show in b.Memory too and Compare would
			// return true.
			copy.Memory[1] = 7;

			if(Memory.Compare(b.Memory, copy.Memory, b.Memory.Length ))
			{
				Assert.Fail("Deep copy failed...");
			}
		}

		/// <summary>
		/// A frame with no memory and a null property stored through Add still copies.
		/// </summary>
		[Test]
		public void CopyWithoutData()
		{
			Binary b = new Binary();
			b.Properties.Add("Note", null);

			Binary copy = (Binary)b.Copy();

			Assert.AreEqual(new byte[0], copy.Memory);
			Assert.IsFalse(copy.Properties.ContainsKey("Note"));
		}

		[Test]
		public void SerializeUnserializeTest()
		{
			Binary b = new Binary();
			b.Properties["Name"] = "theName";
			b.Properties["Class"] = "theClass";

			// The payload is itself a serialized random table, so the frame carries non-trivial
			// bytes.
			byte[] bin = FrameHandler.Serialize( TestHelper.CreateRandomTable(10) );
			b.Memory = bin;
			
			// Serialize frame handler format
			byte[] frameHandlerHelper = FrameHandler.Serialize( b );
			// The cast expects Unserialize to rebuild the same frame type from the bytes alone.
			Binary copy = (Binary)FrameHandler.Unserialize( frameHandlerHelper);

			if ( (string)copy.Properties["Name"] != (string)b.Properties["Name"] )
			{
				Assert.Fail("Binary property serialization failed");
			}

			if ( (string)copy.Properties["Class"] != (string)b.Properties["Class"] )
			{
				Assert.Fail("Binary property serialization failed");
			}
			if ( !Memory.Compare(bin, copy.Memory, bin.Length) )
			{
				Assert.Fail("Binary data differs.");
			}

			// Serialize C# Binary paradigm		
			BinaryFormatter formatter = new BinaryFormatter();

			MemoryStream ms = new MemoryStream();
			formatter.Serialize(ms, b );

			ms.Position = 0;
			copy = (Binary)(formatter.Deserialize(ms));

			if ( !Memory.Compare(b.Memory, copy.Memory, b.Memory.Length) )
			{
				Assert.Fail("Serialization failed...");
			}
		}

		[Test]
		public void XmlSerializationTest()
		{
			Binary b = new Binary();
			b.Memory = new byte[]{0,1,2,3,4,5,6,7,8,9};

			MemoryStream ms = new MemoryStream();

			XmlTextWriter writer = new XmlTextWriter( new StreamWriter(ms) );
			writer.Formatting = Formatting.None;

			b.SerializeToXml(writer);
			// The XmlTextWriter writes through a StreamWriter; without Flush the stream could
			// still be empty when reading starts.
			writer.Flush();

			ms.Position = 0;
			XmlTextReader reader = new XmlTextReader(new StreamReader(ms));
			
			Binary copyBinary = new Binary();
			copyBinary.UnserializeFromXml(reader);

			// NUnit compares the two arrays element by element here.
			Assert.AreEqual(b.Memory, copyBinary.Memory, "Binary message differs.");
		}
	}
}
