using System.Collections;
using NUnit.Framework;

namespace Kernel.Message.Tests
{
	/// <summary>
	/// A message packed by MessageHandler, compressed by default and uncompressed on request, must
	/// read back with the same content.
	/// </summary>
	[TestFixture]
	public class MessageHandlerTest
	{
		[Test]
		public void CompressedAndUncompressedRoundTrip()
		{
			Composite message = new Composite("Message");
			message.Add("Table", TestHelper.CreateRandomTable(50));

			Hashtable properties = new Hashtable();
			properties["Compression"] = false;
			byte[] compressed = MessageHandler.Serialize(message);
			byte[] plain = MessageHandler.Serialize(properties, message);

			Assert.Less(compressed.Length, plain.Length, "The default message is not compressed.");
			foreach(byte[] packed in new byte[][]{ compressed, plain })
			{
				Composite result = MessageHandler.Unserialize(packed);
				TestHelper.CompareTable((Table)message["Table"], (Table)result["Table"]);
			}
		}
	}
}
