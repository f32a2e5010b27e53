using System;

using NUnit.Framework;

namespace Kernel.Message.Tests
{
	[TestFixture]
	public class ComparerTest
	{
	
        
		/// <summary>
		/// Each frame kind is copied with Copy and compared with the original. An empty result
		/// means no differences were found.
		/// </summary>
		[Test]
		public void CompareEqualData() 
		{
			// Create a Composite data. Here it's better to be descriptive
			// then compact :)
			Composite composite = new Composite("Composite");
			// Add a property and insert it into the datamodel
			composite.Properties.Add("String", "some_string");
			composite.Properties.Add("Double", 1.0);
			composite.Properties.Add("Boolean", true);
			
			// Create another composite and add it to the first
			Composite subComposite = new Composite("SubComposite");
			subComposite.Properties.Add("Integer", 1);
			composite.Add("SubComposite", subComposite);
			
			// Copy the composite structure with values
			FrameBase compositeB = composite.Copy();
			// DataCompare returns one string per difference, each starting with the path of the
			// differing value.
			string[] result = GenericFrameBaseComparer.DataCompare(composite, compositeB);
			
			// Check if the two composites are the same.
			Assert.IsEmpty(result, "Equals Composites compare fails.");
			
			// Collection Test
			// Create a Collection data.
			Collection collection = new Collection("Collection");
			// Add some values and insert it into the datamodel
			collection.Add("String", typeof(string), "some_string");
			collection.Add("Double", typeof(double), 1.0);
			collection.Add("Boolean", typeof(bool), true);
			collection.Add("Integer", typeof(int), 1);
			
			// Copy the collection structure with values
			FrameBase collectionB = collection.Copy();
			result = GenericFrameBaseComparer.DataCompare(collection, collectionB);
			
			// Check if the two collections are the same.
			Assert.IsEmpty(result, "Equals Collections compare fails.");
			
			// Test Table
			
			// Create a Table data.
			Table table = new Table("Table");
			// Set the table structure
			ColumnSet cs = new ColumnSet();
			cs.Add("String", typeof(string));
			cs.Add("Double", typeof(double));
			cs.Add("Boolean", typeof(bool));
			cs.Add("Integer", typeof(int));
			// Insert the column structure in the table
			table.Columns = cs;
            
			// NewDataLine binds the line to the table's columns, which Add requires.
			DataLine d = table.NewDataLine();
			d["String"] = "some_string";
			d["Double"] = 1.0;
			d["Boolean"] = true;
			d["Integer"] = 1;
			table.Add(d);

			DataLine d2 = table.NewDataLine();
			d2["String"] = "some_string2";
			d2["Double"] = 2.0;
			d2["Boolean"] = true;
			d2["Integer"] = 2;
			table.Add(d2);
            
            
			// Copy the table structure with values
			FrameBase tableB = table.Copy();
			result = GenericFrameBaseComparer.DataCompare(table, tableB);
			
			// Check if the two tables are the same.
			Assert.IsEmpty(result, "Equals Tables compare fails.");
            
			// Binary
			Binary binary = new Binary();
			// Insert a Binary property
			
			binary.Properties.Add("String", "some_string");
			binary.Properties.Add("Double", 1.0);
			binary.Properties.Add("Boolean", true);
			binary.Properties.Add("Integer", 1);
			
			// Both sides of the comparison use the same encoding, so the result does not depend on
			// the machine's code page.
			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(System.Text.Encoding.Default.CodePage);
			byte[] binaryData = encoding.GetBytes("some_text");
			binary.Memory = binaryData;
            
			// Copy the binary structure with values
			FrameBase binaryB = binary.Copy();
			result = GenericFrameBaseComparer.DataCompare(binary, binaryB);
			
			// Check if the two binaries are the same.
			Assert.IsEmpty(result, "Equals Binary compare fails.");
            
		}
		

		[Test]
		public void CompareNonEqualData() 
		{
            System.Threading.Thread.Sleep(10000);
			// Create a Composite data. Here it's better to be descriptive
			// then compact :)
			Composite composite = new Composite("Composite");
			// Add a property and insert it into the datamodel
			composite.Properties.Add("String", "some_string");
			composite.Properties.Add("Double", 1.0);
			composite.Properties.Add("Boolean", true);
			
			// Create another composite and add it to the first
			Composite subComposite = new Composite("SubComposite");
			subComposite.Properties.Add("Integer", 1);
			composite.Add("SubComposite", subComposite);
			
			// Copy the composite structure with values

			Composite compositeB = (Composite)composite.Copy();
			// Two differences are expected, in this order: the top-level property first, then the
			// nested one.
			compositeB.Properties["String"] = "some_other_string";
			compositeB["SubComposite"].Properties["Integer"] = 2;

			string[] result = GenericFrameBaseComparer.DataCompare(composite, compositeB);
			
			// Check if the differences of the two composites are found.
			if ((result.Length <= 0) || 
				(!result[0].StartsWith("Composite.String")) ||
				(!result[1].StartsWith("Composite.SubComposite.Integer")))
				Assert.Fail("Equals Composites compare fails.");
			
			// Collection Test
			// Create a Collection data.
			Collection collection = new Collection("Collection");
			// Add some values and insert it into the datamodel
			collection.Add("String", typeof(string), "some_string");
			collection.Add("Double", typeof(double), 1.0);
			collection.Add("Boolean", typeof(bool), true);
			collection.Add("Integer", typeof(int), 1);
			
			Collection collectionB = (Collection)collection.Copy();
			collectionB["String"] = "some_other_string";

			result = GenericFrameBaseComparer.DataCompare(collection, collectionB);
			
			// Check if the differences of the two collections are found.
			if ((result.Length <= 0) || 
				(!result[0].StartsWith("Collection.String")))
				Assert.Fail("Equals Collections compare fails.");
			
			// Test Table
			
			// Create a Table data.
			Table table = new Table("Table");
			// Set the table structure
			ColumnSet cs = new ColumnSet();
			cs.Add("Name", typeof(string));
			cs.Add("Double", typeof(double));
			cs.Add("Boolean", typeof(bool));
			cs.Add("Integer", typeof(int));
			// Insert the column structure in the table
			table.Columns = cs;
            
			DataLine d = table.NewDataLine();
			d["Name"] = "some_string";
			d["Double"] = 1.0;
			d["Boolean"] = true;
			d["Integer"] = 1;
			table.Add(d);

			DataLine d2 = table.NewDataLine();
			d2["Name"] = "some_string2";
			d2["Double"] = 2.0;
			d2["Boolean"] = true;
			d2["Integer"] = 2;
			table.Add(d2);
            
			// Copy the table structure with values
			Table tableB = (Table)table.Copy();
			// Only the second row changes. The expected path names the row by its first column
			// value, "some_string2".
			tableB[1]["Integer"] = 3;

			result = GenericFrameBaseComparer.DataCompare(table, tableB);
			
			// Check if the differences of the two tables are found.
			if ((result.Length <= 0) || 
				(!result[0].StartsWith("Table.[some_string2].Integer")))
				Assert.Fail("Equals Tables compare fails.");
            
			// Binary
			Binary binary = new Binary();
			// Insert a Binary property
			
			binary.Properties.Add("String", "some_string");
			binary.Properties.Add("Double", 1.0);
			binary.Properties.Add("Boolean", true);
			binary.Properties.Add("Integer", 1);
			
			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(System.Text.Encoding.Default.CodePage);
			byte[] binaryData = encoding.GetBytes("some_text");
			binary.Memory = binaryData;

			// The binary has no name, so the expected difference path starts with the separator,
			// ".Memory".
			Binary binaryB = (Binary)binary.Copy();
			byte[] binaryDataB = encoding.GetBytes("some_other_text");
			binaryB.Memory = binaryDataB;

			result = GenericFrameBaseComparer.DataCompare(binary, binaryB);
			
			// Check if the differences of the two binaries are found.
			if ((result.Length <= 0) || 
				(!result[0].StartsWith(".Memory")))
				Assert.Fail("Equals Binary compare fails.");
            
		}

		/// <summary>
		/// An empty cell or collection value compares as the empty string.
		/// </summary>
		[Test]
		public void CompareDataWithEmptyCells()
		{
			Table table = new Table("Table");
			ColumnSet columns = new ColumnSet();
			columns.Add("Name", typeof(string));
			columns.Add("Note", typeof(string));
			table.Columns = columns;
			DataLine row = table.NewDataLine();
			row["Name"] = "a";
			table.Add(row);

			Table copy = (Table)table.Copy();
			Assert.IsEmpty(GenericFrameBaseComparer.DataCompare(table, copy));
			copy[0]["Note"] = "x";
			Assert.AreEqual(new string[]{ "Table.[a].Note$$x" }, GenericFrameBaseComparer.DataCompare(table, copy));

			Collection collection = new Collection("Collection");
			collection.Add("Note", typeof(string));
			Assert.IsEmpty(GenericFrameBaseComparer.DataCompare(collection, collection.Copy()));
		}
	}
}
