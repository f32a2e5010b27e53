using System.IO;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace Kernel.Message.Tests
{
	/// <summary>
	/// Binary framing of an unrecognised frame and the HTML form of a table.
	/// </summary>
	[TestFixture]
	public class FrameHandlerTest
	{
		[Test]
		public void UnknownFramePassesThroughUnchanged()
		{
			// Tag "XYZW", version 0, flags 0, a body of 3 bytes, then the body.
			byte[] frame = { 88, 89, 90, 87, 0, 0, 3, 0, 0, 0, 7, 8, 9 };

			FrameBase unknown = FrameHandler.Unserialize(frame);

			Assert.IsInstanceOf(typeof(FrameUnknown), unknown);
			Assert.AreEqual(frame, FrameHandler.Serialize(unknown));
		}

		[Test]
		public void TableToHtml()
		{
			Table table = new Table("Prices");
			ColumnSet columns = new ColumnSet();
			columns.Add("Code", typeof(string));
			columns.Add("Price", typeof(double));
			table.Columns = columns;
			DataLine row = table.NewDataLine();
			row["Code"] = "A1";
			row["Price"] = 12.5;
			table.Add(row);
			row = table.NewDataLine();
			row["Code"] = "B2";
			table.Add(row);

			StringWriter html = new StringWriter();
			FrameHandler.TransformToHTML(table, html);
			string text = Regex.Replace(html.ToString(), @"\s", "");

			StringAssert.Contains("<tr><th>Code</th><th>Price</th></tr>", text);
			StringAssert.Contains("<tr><td>A1</td><td>12.5</td></tr>", text);
			StringAssert.Contains("<tr><td>B2</td><td></td></tr>", text);
		}
	}
}
