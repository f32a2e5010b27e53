using System;
using System.Text;

namespace Kernel.Message.Example
{
  /// <summary>
  /// Builds a Composite holding a Table, a Collection and a Binary, packs it with MessageHandler,
  /// unpacks it, prints one value read by path and prints the unpacked frame as HTML.
  /// </summary>
  class Program
  {
    static void Main()
    {
      Table prices = new Table("Prices");
      ColumnSet columns = new ColumnSet();
      columns.Add("Code", typeof(string));
      columns.Add("Price", typeof(double));
      prices.Columns = columns;
      DataLine row = prices.NewDataLine();
      row["Code"] = "A1";
      row["Price"] = 12.5;
      prices.Add(row);

      Collection settings = new Collection("Settings");
      settings.Add("Currency", "EUR");
      settings.Add("Quantity", 3);

      Binary note = new Binary();
      note.Memory = Encoding.ASCII.GetBytes("deliver before noon");

      Composite order = new Composite("Order");
      order.Add("Prices", prices);
      order.Add("Settings", settings);
      order.Add("Note", note);

      byte[] packed = MessageHandler.Serialize(order);
      Composite unpacked = MessageHandler.Unserialize(packed);

      Console.WriteLine("Packed into " + packed.Length + " bytes.");
      Console.WriteLine("Prices.[Code=A1].Price = " + KernelMessageUtils.GetValue(unpacked, "Prices.[Code=A1].Price"));
      FrameHandler.TransformToHTML(unpacked, Console.Out);
    }
  }
}
