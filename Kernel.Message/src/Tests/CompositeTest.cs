/*
 * Checks that a Composite comes back whole after being written to XML and read into a fresh
 * Composite through UnserializeFromXml. One test uses every frame kind and one uses indented
 * output with empty members. A third checks that CopyTo hands out the stored frames themselves.
 */
using System.IO;
using System.Xml;
using NUnit.Framework;

namespace Kernel.Message.Tests
{
	/// <summary>
	/// A Composite holding every frame kind must come back from its XML form unchanged.
	/// </summary>
	[TestFixture]
	public class CompositeTest
	{
		/// <summary>
		/// Writes the frame into an in-memory string. The flush pushes out any text the
		/// XmlTextWriter still holds before the string is taken.
		/// </summary>
		private static string ToXml(FrameBase frame)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			frame.SerializeToXml(writer);
			writer.Flush();
			return text.ToString();
		}

		[Test]
		public void XmlRoundTripOfEveryFrameKind()
		{
			Composite composite = new Composite("Root");
			// A property on the root is part of the XML form, so the round trip covers properties
			// as well as children.
			composite.Properties["Version"] = 2;
			composite.Add("Table", TestHelper.CreateRandomTable(3));
			Collection collection = new Collection("Collection");
			collection.Add("Text", "value");
			collection.Add("Ratio", 1.5);
			composite.Add("Collection", collection);
			Binary binary = new Binary();
			binary.Memory = new byte[]{1, 2, 3, 4};
			composite.Add("Binary", binary);
			// A leaf without a key.
			composite.Add(new Composite("Inner"));

			Composite result = new Composite();
			result.UnserializeFromXml(new XmlTextReader(new StringReader(ToXml(composite))));

			// Count includes the keyless child. The table gets its own cell-by-cell check, and
			// DataCompare must report no differences anywhere in the tree.
			Assert.AreEqual(composite.Count, result.Count);
			TestHelper.CompareTable((Table)composite["Table"], (Table)result["Table"]);
			Assert.IsEmpty(GenericFrameBaseComparer.DataCompare(composite, result));
		}

		/// <summary>
		/// Indented XML, with an empty composite and empty properties written as self-closing
		/// elements, reads back whole.
		/// </summary>
		[Test]
		public void IndentedXmlWithAnEmptyComposite()
		{
			Composite composite = new Composite("Root");
			composite.Add("Empty", new Composite());
			Composite noted = new Composite();
			noted.Properties.Add("Note", null);
			composite.Add("Noted", noted);
			composite.Add("Table", TestHelper.CreateRandomTable(2));
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			// Indentation puts whitespace between elements, and the read must cope with it as well
			// as with self-closing elements.
			writer.Formatting = Formatting.Indented;
			composite.SerializeToXml(writer);
			writer.Flush();

			Composite result = new Composite();
			result.UnserializeFromXml(new XmlTextReader(new StringReader(text.ToString())));

			// Only the empty child's count and the table are checked here; the null property is
			// only required not to break the read.
			Assert.AreEqual(0, ((Composite)result["Empty"]).Count);
			TestHelper.CompareTable((Table)composite["Table"], (Table)result["Table"]);
		}

		[Test]
		public void CopyToGivesFrames()
		{
			Composite composite = new Composite();
			Binary binary = new Binary();
			composite.Add("Binary", binary);
			FrameBase[] frames = new FrameBase[1];

			composite.CopyTo(frames, 0);

			// AreSame checks identity: CopyTo must store the very Binary that was added, not a
			// copy of it.
			Assert.AreSame(binary, frames[0]);
		}
	}
}
