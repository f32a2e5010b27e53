using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;
using Kernel.Message.Exceptions;

namespace Kernel.Message.Tests
{
	/// <summary>
	/// Test the Message.Table public API
	/// </summary>
	/// 
	[TestFixture]
	public class TableTest
	{
		// Test Table assertions
		[Test]
		public void AddingDataLinesWithADifferentColumnSetThanTheTable()
		{
			ColumnSet tableColum = new ColumnSet();
			tableColum.Add(new Column("Name", typeof(string)));

			ColumnSet otherTableColumn = new ColumnSet();
			otherTableColumn.Add(new Column("Age", typeof(int)));

			Table table = new Table();
			table.Name = "Table";
			table.Columns = tableColum;

			DataLine line = new DataLine();
			line.Columns = otherTableColumn;
			line["Age"] = 23;

			bool fail = false;
			try
			{
				// The line's column set holds only Age, so Add must throw ArgumentException.
				table.Add(line);
			}
			catch(ArgumentException)
			{
				fail = true;
			}
			if(!fail)
				Assert.Fail("It's possible to add a DataLine with a different ColumnSet from the Tableto a Table!");
		}

		[Test]
		public void AddingDataLinesToATableWithNoColumns()
		{
			ColumnSet tableColum = new ColumnSet();
			tableColum.Add(new Column("Name", typeof(string)));

			Table table = new Table();
			table.Name = "Table";

			DataLine line = new DataLine();
			line.Columns = tableColum;
			line["Name"] = "Alex";

			bool fail = false;
			try
			{
				// The table was never given a ColumnSet, so Add must throw ArgumentException.
				table.Add(line);
			}
			catch(ArgumentException)
			{
				fail = true;
			}
			if(!fail)
				Assert.Fail("It's possible to add a DataLine to a Table without assigning first a ColumnSet to the Table!");
		}


		[Test]
		public void DataTypeTest()
		{
			ColumnSet columns = new ColumnSet();
			columns.Add(new Column("Name", typeof(string)));
			columns.Add(new Column("Float", typeof(float)));
			columns.Add(new Column("Int", typeof(int)));
			columns.Add(new Column("String", typeof(string)));

			Table table = new Table();
			table.Name = "Table";
			table.Properties["Class"] = "Test";
			table.Properties["Operation"] = "Added";
			table.Properties["Type"] = "Example";
			table.Columns = columns;

			DataLine line = new DataLine();
			line.Columns = columns;
			line["Name"] = "Wrong";
			line["Float"] = 3;
			line["Int"] = 4F;
			// A string column takes an int value; Int being given a float is what should raise
			// MessageException. The indexer converts, so the float goes in through ToArray.
			line["String"] = 5; // should still be ok
			table.Add(line);
			line.ToArray()[2] = 4F;

			// should fail, since Int is a int column, but we are going to insert a float
			MemoryStream stream = new MemoryStream();
			// Add accepted the mistyped line, so MessageException is expected from Serialize
			// rather than from Add.
			Assert.Throws<InvalidMessageException>(delegate { table.Serialize(stream); });
		}

		// Test DataView
		[Test]
		public void DataViewTest()
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("id", typeof(int));
			dataTable.Columns.Add("name", typeof(string));
			for(int i=1; i < 11; i++)
				dataTable.LoadDataRow(new object[] { i, i.ToString() }, true);
			dataTable.AcceptChanges();
			
			// select ids up to 5
			DataView dataView = new DataView(dataTable);
			// Ids run from 1 to 10, so this filter keeps ids 1 to 5 and the cast table must have
			// exactly 5 rows.
			dataView.RowFilter = "id <= 5";
			dataView.Sort = "id ASC";

			// caller test code...
			Table table = (Table)dataView;
			if(table.Count != 5)
				Assert.Fail("Table dataview cast failed.");
		}

		/// <summary>
		/// Test the static version of the Union membember
		/// </summary>
		[Test]
		public void StaticUnionTest()
		{
			int rowCount = 4;
			int rowCount2 = 0;

			ArrayList tableList = new ArrayList();
			for(int i=0; i<4; i++)
			{
				Table table = TestHelper.CreateRandomTable(rowCount);
				if(i==3)
					table = Table.RemoveEmptyColumns(table);
				tableList.Add(table);
				// The expected total is 4 tables times 4 rows, which is 16.
				rowCount2 += rowCount;
			}

			ColumnSet c = new ColumnSet();
			c.Add(new Column("Name", typeof(string)));
			c.Add(new Column("Rand", typeof(int)));
			c.Add(new Column("Value", typeof(int)));
			
			// The fourth table lost its Null column, so the inputs have different column sets; the
			// explicit ColumnSet limits the union to Name, Rand and Value.
			Table first = Table.Union(tableList.ToArray(typeof(Table)) as Table[], c);
			Table second = Table.Union(tableList.ToArray(typeof(Table)) as Table[]);

			if(first.Count != rowCount2)
				Assert.Fail("Union is of different lenght");
			if(second.Count != rowCount2)
				Assert.Fail("Union is of different lenght");

			// The output holds only the first two of the tables' columns.
			ColumnSet timeAndName = new ColumnSet();
			timeAndName.Add(new Column("Time", typeof(DateTime)));
			timeAndName.Add(new Column("Name", typeof(string)));
			if(Table.Union(tableList.ToArray(typeof(Table)) as Table[], timeAndName).Count != rowCount2)
				Assert.Fail("Union is of different lenght");
		}

		/// <summary>
		/// Test the Union membember
		/// </summary>
		[Test]
		public void UnionTest()
		{
			int rowCount = 4;
			
			Table firstTable = TestHelper.CreateRandomTable(rowCount);
			Table secondTable = TestHelper.CreateRandomTable(rowCount);

			// The instance Union appends to firstTable itself, so its Count doubles to 8.
			firstTable.Union(secondTable);
			if(firstTable.Count != (rowCount*2))
					Assert.Fail("Union is of different lenght");

			// Test with one table being empty
			firstTable = Table.RemoveEmptyColumns(TestHelper.CreateRandomTable(rowCount));
			// The first table here has no Null column, but the union must still hold 4 + 4 = 8
			// rows.
			secondTable = TestHelper.CreateRandomTable(rowCount);

			firstTable.Union(secondTable);
			if(firstTable.Count != (rowCount*2))
					Assert.Fail("Union is of different lenght");

			// This table holds only the first two of the source's columns.
			firstTable = TestHelper.CreateRandomTable(rowCount).RemoveColumns(new string[] { "Time", "Name" });
			firstTable.Union(secondTable);
			if(firstTable.Count != (rowCount*2))
					Assert.Fail("Union is of different lenght");
		}


		/// <summary>
		/// Join puts the row's columns and values before each table row's own.
		/// </summary>
		[Test]
		public void JoinTest()
		{
			ColumnSet rowColumns = new ColumnSet();
			rowColumns.Add("Batch", typeof(int));
			DataLine batch = new DataLine();
			batch.Columns = rowColumns;
			batch["Batch"] = 7;
			Table data = TestHelper.CreateRandomTable(3);

			Table result = data.Join(batch);

			Assert.AreEqual("Batch", result.Columns[0].Name);
			Assert.AreEqual(data.Columns.Count + 1, result.Columns.Count);
			for(int i=0; i<data.Count; i++)
			{
				Assert.AreEqual(7, result[i]["Batch"]);
				foreach(Column column in data.Columns)
					Assert.AreEqual(data[i][column.Name], result[i][column.Name]);
			}
		}

		[Test]
		public void FilterTest()
		{
			ColumnSet invColumns = new ColumnSet();
			invColumns.Add(new Column("Name", typeof(string)));
			invColumns.Add(new Column("Value", typeof(short)));
			invColumns.Add(new Column("Rand", typeof(int)));

			ColumnSet columns = new ColumnSet();
			columns.Add(new Column("Name", typeof(string)));
			columns.Add(new Column("Value", typeof(int)));
			columns.Add(new Column("Rand", typeof(int)));


			// In generated tables Value is int, so invColumns, which declares it short, must be
			// rejected.
			Table data = TestHelper.CreateRandomTable(10);
			// Checking exceptions
			bool fail = false;
			try
			{
				// Create a table with filtered columns, with a bad data type
				data.Filter(invColumns);
			}
			catch(ArgumentException)
			{
				fail = true;
			}
			if(!fail)
				Assert.Fail("Filter columns should be of invalid type.");
			// ok let's filter worig columns
			Table result = data.Filter(columns);

			if(data.Count != result.Count)
				Assert.Fail("Filter content copy of different lenght");

			if(result.Columns.Count != columns.Count)
				Assert.Fail("Data filtering failed, column count differ");

			foreach(Column c in columns)
			{
				for(int i=0; i<data.Count; i++)
				{
					// This compares object references, so it holds only if Filter puts the same
					// value objects into the result.
					if(data[i][c.Name] != result[i][c.Name])
						Assert.Fail("Data filtering failed, data is different");
				}
			}
		}

		[Test]
		public void RemoveEmptyColumnsTest()
		{
			// remember TestHelper.CreateRandomTable adds a null column
			Table source = TestHelper.CreateRandomTable(5);
			Table result = Table.RemoveEmptyColumns(source);

			if(!source.Columns.Contains("Null"))
				Assert.Fail("Source table must have a column of null's");
			if(result.Columns.Contains("Null"))
				Assert.Fail("Did not filter the null column");

			foreach(Column c in result.Columns)
			{
				for(int i=0; i<source.Count; i++)
				{
					if(source[i][c.Name] != result[i][c.Name])
						Assert.Fail("Data filtering failed, data is different");
				}
			}
		}

		//Test DataColumnCollection and ColumnSet cast operators
		[Test]
		public void ColumnSetToDataColumnColTest()
		{
			DataTable table = new DataTable();
			DataColumnCollection dataColumns = table.Columns;
			dataColumns.Add("Int", typeof(int));
			dataColumns.Add("String", typeof(string));
			dataColumns.Add("Float", typeof(float));
			dataColumns.Add("Double", typeof(double));
			
			// caller test code...
			ColumnSet columns = (ColumnSet)dataColumns;
			// Columns are compared by position, so the cast must keep the DataColumnCollection
			// order along with names and types.
			for(int i=0; i<dataColumns.Count; i++)
			{
				if(dataColumns[i].ColumnName != columns[i].Name || dataColumns[i].DataType != columns[i].Type)
					Assert.Fail("Columnset cast failed.");
			}
		}

		// Test transmission serializzation with the speed agenda
		[Test]
			public void SerializeAndCloneTestAgressively()
			{
				// have a little fun by serializing a table with a different name than the
				// serialized.

				string name = "Im innocent";

				Table oldTable = TestHelper.CreateRandomTable(50);
				oldTable.Name = name;
			
				// Serialize to a memory stream
				MemoryStream oldStream = new MemoryStream();
				oldTable.Serialize(oldStream);

				// clone the table and serialize it to a new memory stream
				Table newTable = (Table) oldTable.Clone();
				MemoryStream newStream = new MemoryStream();
				newTable.Serialize(newStream);
				
				// After Serialize the stream is not rewound, so Position equals the number of
				// bytes written and serves as the serialized length.
				if(oldStream.Position != newStream.Position)
					Assert.Fail("Table Serialization or Cloning is not working, streams size are different.");

				// Memory.Compare takes the new stream's length, which the check above has already
				// matched to the old one, so both arrays hold at least that many bytes.
				if(!Memory.Compare(oldStream.ToArray(), newStream.ToArray(), (int)newStream.Position))
					Assert.Fail("Table Serialization or Cloning is not working, data byte comparation was not equal.");

				if(newTable.Name != name)
					Assert.Fail("Table name property is not working in cloning, name did not prevail");
			}

		//	 Test BinaryFormatter
		[Test]
		public void BinaryTest()
		{
			Table oldTable = TestHelper.CreateRandomTable(50);
			
			// Serialize via Message
			MemoryStream oldStream = new MemoryStream();
			oldTable.Serialize(oldStream);

			// Create the binary formatter
			BinaryFormatter format = new BinaryFormatter();
			// Serialize
			MemoryStream stream = new MemoryStream();
			format.Serialize(stream, oldTable);
			
			// back to the beginning of the stream
			stream.Position = 0;

			// Deserialize
			Table table = (Table) format.Deserialize(stream);

			// Serialize via message
			MemoryStream newStream = new MemoryStream();
			table.Serialize(newStream);

			// The length comes from newStream.Position because the stream is still at the end of
			// what Serialize wrote.
			if(!Memory.Compare(oldStream.ToArray(), newStream.ToArray(), (int)newStream.Position))
				Assert.Fail("Table Binary Serialization is not working, data byte comparation was not equal.");
		}

		// Test BinaryFormatter
		[Test]
		public void SimpleSerializeFormatting()
		{
			MemoryStream stream = new MemoryStream();

			Table source = TestHelper.CreateRandomTable(5);

			// Create the binary formatter
			BinaryFormatter format = new BinaryFormatter();
			// This is set to simple because for .net remoting
			format.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			// Serialize
			format.Serialize(stream, source);
			
			// back to the beginning of the stream
			stream.Position = 0;

			// Deserialize
			Table result = (Table) format.Deserialize(stream);
		
			TestHelper.CompareTable(source, result);
		}

		// Test constructor from table, serialization, deserialization
		[Test]
		public void DataCheck()
		{
			ColumnSet c = new ColumnSet();
			c.Add(new Column("Name", typeof(string)));
			c.Add(new Column("Value", typeof(int)));

			Table source = new Table("TestTable");
			source.Name = "Chicks";
			source.Properties["Beauty"] = "High";
			source.Columns = c;

			// first line
			DataLine line1 = new DataLine();
			line1.Columns = c;
			line1["Name"] = "Anna";
			line1["Value"] = 10;
			source.Add(line1);

			// second line
			DataLine line2 = new DataLine();
			line2.Columns = c;
			line2["Name"] = "Beth";
			line2["Value"] = 15;
			source.Add(line2);

			// make a copy of the source
			Table copy = (Table) source.Clone();

			// Serialize to a singular message
			MemoryStream stream = new MemoryStream();
			copy.Serialize(stream);
			// Rewind so Unserialize reads from the first byte that Serialize wrote.
			stream.Position = 0;

			// Create a new message and try to de-serialize it from the message
			Table newObject = new Table();
			newObject.Unserialize(stream);

			// Create the binary formatter
			BinaryFormatter format = new BinaryFormatter();
			// Serialize
			stream.Position = 0;
			// The stream is reused, and writing from position 0 overwrites the message bytes;
			// Deserialize then reads from 0 again.
			format.Serialize(stream, newObject);
			
			// back to the beginning of the stream
			stream.Position = 0;

			// Deserialize
			newObject = (Table) format.Deserialize(stream);

			// check for data equality
			if((string)newObject[0]["Name"]!="Anna" || ((int)newObject[0]["Value"]!=10))
				Assert.Fail("Data check failed, data did not prevail");

			if((string)newObject[1]["Name"]!="Beth" || ((int)newObject[1]["Value"]!=15))
				Assert.Fail("Data check failed, data did not prevail");

			if(newObject.Name!="Chicks" || (string)newObject.Properties["Beauty"]!="High")
				Assert.Fail("Properties check failed...");
		}

		/// <summary>
		/// This is more than interesting.
		/// We are going to create a table, serialize it, then unserialize it in to a brand new table, then
		/// the brand new table will also be serialized to a new memory stream. Whell, I don't know how to
		/// explain this, they should be exactly the same binary arrays.
		/// </summary>
		[Test]
		public void SerializeUnserializeTest()
		{
			// have a little fun by serializing a table with a different name than the
			// serialized.

			Table firstTable = TestHelper.CreateRandomTable(300);
			firstTable.Name = "Im innocent";
			
			// Serialize to a memory stream
			MemoryStream oldStream = new MemoryStream();
			firstTable.Serialize(oldStream);

			// Unserialize to a new table
			Table oldTable = new Table();
			// be sure that i'ts back to the beginning
			oldStream.Position = 0;
			// Unserialize reads from the current position, so the stream was rewound to 0 first.
			oldTable.Unserialize(oldStream);

			// serialize the table and serialize it to a new memory stream
			MemoryStream newStream = new MemoryStream();
			oldTable.Serialize(newStream);
			
			// Equal positions mean Unserialize followed by Serialize produced the same number of
			// bytes; the byte comparison below relies on that length.
			if(oldStream.Position != newStream.Position)
				Assert.Fail("Table Serialization is not working, streams size are different.");

			if(!Memory.Compare(oldStream.ToArray(), newStream.ToArray(), (int)newStream.Position))
				Assert.Fail("Table Serialization is not working, data byte comparation was not equal.");

			if(oldTable.Name != "Im innocent")
				Assert.Fail("Table name property is not working, name did not prevail");
		}


		// These are tests for the DataTable interfase
		// Test Explicit Cast Operators from ADO.net to Kernel.Table and from Kernel.Table to ADO.net
		[Test]
		public void ExplicitCastTest()
		{
			//Make a test DataTable
			DataTable firstDataTable = new DataTable("Test");
			firstDataTable.Columns.Add(new DataColumn("Name", typeof(string)));
			firstDataTable.Columns.Add(new DataColumn("DateTime", typeof(DateTime)));
			firstDataTable.Columns.Add(new DataColumn("ValueA", typeof(int)));
			firstDataTable.Columns.Add(new DataColumn("ValueB", typeof(float)));
			firstDataTable.Columns.Add(new DataColumn("ValueC", typeof(double)));

			//Fill with values
			DateTime tickDT = DateTime.Now;
			for(int i=0; i<10; i++)
			{
				DataRow newRow = firstDataTable.NewRow();
				newRow["Name"] = "Tag"+i.ToString();
				newRow["DateTime"] = tickDT.AddSeconds(i);
				newRow["ValueA"] = i;
				// The product is a double, for example 1.5 for i = 3, stored into a float column.
				newRow["ValueB"] = ((float)i)*.5;
				newRow["ValueC"] = i * 0.7;
				firstDataTable.Rows.Add(newRow);
			}

			//One way to another conversion
			Table firstTable = (Table)firstDataTable;

			//Other way around
			DataTable secondDataTable = (DataTable)firstTable;

			//Done, if the array went well
		}

		/// <summary>
		/// Very simple test for clone and reference
		/// </summary>
		[Test]
		public void CloneNCopyTest()
		{
			ColumnSet c = new ColumnSet();
			c.Add(new Column("Name", typeof(string)));
			c.Add(new Column("Value", typeof(int)));

			Table source = new Table("TestTable");
			source.Name = "Chicks";
			source.Properties["Beauty"] = "High";
			source.Columns = c;

			// first line
			DataLine line1 = new DataLine();
			line1.Columns = c;
			line1["Name"] = "Anna";
			line1["Value"] = 10;
			source.Add(line1);

			// second line
			DataLine line2 = new DataLine();
			line2.Columns = c;
			line2["Name"] = "Beth";
			line2["Value"] = 15;
			source.Add(line2);

			// Clone Test
			Table clone = (Table) source.Clone();
			// Clone shares its lines with the source, so a change made through the clone must show
			// in the source.
			clone[0]["Name"] = "Cora";
			if(source[0]["Name"] != clone[0]["Name"])
				Assert.Fail("Shallow copy failed...");

			// Deep copy test
			Table secondClone = (Table) source.Copy();
			// Copy duplicates the lines, so this change must leave the source's "Anna" untouched.
			secondClone[0]["Name"] = "Pontiac";
			if(source[0]["Name"] == secondClone[0]["Name"])
				Assert.Fail("Deep copy failed...");
		}

		/// <summary>
		/// Very simle test for XML Serialization and Deserialization
		/// </summary>
		[Test]
		public void XmlSerializationTest()
		{
			MemoryStream stream = new MemoryStream();
			XmlTextWriter writer = new XmlTextWriter(new StreamWriter(stream));
			Table oldTable = TestHelper.CreateRandomTable(5);

			writer.Formatting = Formatting.Indented;
			oldTable.SerializeToXml(writer);
			// Flushing pushes the StreamWriter buffer into the MemoryStream; without it the reader
			// below could see a truncated document.
			writer.Flush();

			// Rewind so the reader starts at the beginning of the XML.
			stream.Position = 0;

			XmlTextReader xml = new XmlTextReader(new StreamReader(stream));
			Table newTable = new Table();
			newTable.UnserializeFromXml(xml);

			TestHelper.CompareTable(oldTable, newTable);
		}

		/// <summary>
		/// Test the converting filter, note that we also test type casting since the columns
		/// to convert are short, and our new columns are int.
		/// This should work because we do scale the source data to fit,
		/// but the types convert safely
		/// </summary>
		[Test]
		public void ConvertFilterTest()
		{
			ColumnSet columns = new ColumnSet();
			columns.Add(new Column("Name", typeof(string)));
			columns.Add(new Column("Value", typeof(float)));
			columns.Add(new Column("Rand", typeof(int)));

			Table data = TestHelper.CreateRandomTable(10);
			// ok let's filter worig columns
			Table result = Table.ConvertFilter((DataTable)data, columns);

			foreach(Column c in columns)
			{
				for(int i=0; i<data.Count; i++)
				{
					// AreEqual compares by value, so an int 3 and a float 3 are expected to
					// compare equal here.
					Assert.AreEqual(data[i][c.Name], result[i][c.Name], "Data filtering failed, data is different");
				}
			}
		}

		/// <summary>
		/// Test the converting filter, with renaming in such a way that we change the name of the column
		/// </summary>
		[Test]
		public void FilterRenameTest()
		{
			ColumnSet columns = new ColumnSet();
			columns.Add(new Column("Val1", typeof(string)));
			columns.Add(new Column("Val2", typeof(float)));
			columns.Add(new Column("Val3", typeof(int)));

			// Old names pair with the new columns by index: Name to Val1, Value to Val2, Rand to
			// Val3.
			string[] oldNames = new string[3] { "Name", "Value", "Rand" };

			Table data = TestHelper.CreateRandomTable(10);
			// ok let's filter worig columns
			Table result = Table.ConvertFilter((DataTable)data, oldNames, columns);

			for(int c=0; c<oldNames.Length; c++)
			{
				for(int i=0; i<data.Count; i++)
				{
					// Each value must appear under the new name at the same row and column
					// position.
					Assert.AreEqual(data[i][oldNames[c]], result[i][columns[c].Name], "Data filtering failed, data is different");
				}
			}
		}
	}


	/// <summary>
	/// Helper class to test the messages
	/// </summary>
        public class TestHelper
	{
		// Create a Random Table
		public static Table CreateRandomTable(int rows)
		{
			// schema
			ColumnSet columns = new ColumnSet();
			columns.Add(new Column("Time", typeof(DateTime)));
			columns.Add(new Column("Name", typeof(string)));
			// Schema order is Time, Name, Null, Value, Rand; CompareTable walks columns by index,
			// so this order matters.
			columns.Add(new Column("Null", typeof(ulong)));
			columns.Add(new Column("Value", typeof(int)));
			columns.Add(new Column("Rand", typeof(int)));

			Table table = new Table();
			table.Name = "Table";
			table.Properties["Class"] = "Test";
			table.Properties["Operation"] = "Added";
			table.Properties["Type"] = "Example";
			table.Columns = columns;

			// A fixed start keeps the Time column predictable, with row i at start plus i seconds;
			// row 3, for example, is 19:15:23.
			DateTime start = DateTime.Parse("2005-05-17T19:15:20.00");
			// The seed comes from the clock, so Name and Rand change between runs and between
			// tables made in the same test; tests compare a table with its own copy, never with a
			// second generated table.
			Random rnd = new Random((int)DateTime.Now.Ticks);

			// content
			for(int i=0; i<rows; i++)
			{
				DataLine line = new DataLine();
				line.Columns = columns;
				line["Time"] = start.AddSeconds(i);
				// Names run from "Name0" to "Name99", so duplicates between rows are possible.
				line["Name"] = ("Name" + rnd.Next(100).ToString());
				// The Null column is null in every row; RemoveEmptyColumns tests and the Union
				// tests that drop it depend on that.
				line["Null"] = null;
				// Value is the row index, running from 0 to rows - 1.
				line["Value"] = i;
				line["Rand"] = rnd.Next(100);

				table.Add(line);
			}

			return table;
		}

		// try to compare two tables
		public static void CompareTable(Table source, Table result)
		{
			// Values are compared by column index, not name, so both tables must have the same
			// column order.
			Assert.AreEqual(source.Count, result.Count, "Row count is different.");
			Assert.AreEqual(source.Columns.Count, result.Columns.Count, "Columns count is different.");

			// Only the source's property keys are checked; extra properties on the result go
			// unnoticed.
			foreach(string name in source.Properties.Keys)
			{
				Assert.AreEqual(source.Properties[name], result.Properties[name], "Property is differs.");
			}

			// check values
			for(int i=0; i<source.Count; i++)
			{
				for(int j=0; j<source.Columns.Count; j++)
				{
					Assert.AreEqual(source[i][j], result[i][j], "Data in table differs.");
				}
			}
		}
	}

	/// <summary>
	/// Test the transforming of transmisison types to local, and local types to transmission.
	/// </summary>
	[TestFixture]
	public class TransformTypeTest
	{
		/// <summary>
		/// Test the bi-directional transformation between local types, trasmission types, and back.
		/// </summary>
		[Test]
		public void ValidateBidirectionalTransformation()
		{
			// Check transmisison to local then back
			foreach(DataType type in Enum.GetValues(typeof(DataType)))
			{
				try
				{
					// Transmisison to local type
					Type local = Transform.LocalType(type);

					// Local type to transmisison tyoe then up
					DataType transmission = Transform.TransmisionType(local);

					// if not equal, fail
					if(type != transmission)
						Assert.Fail("Error transforming " + Enum.GetName(typeof(DataType), type));
				}
				catch(Exception e)
				{
					// Failing here instead of rethrowing names the error, though it does not name
					// which enum value caused it.
					Assert.Fail("Unknown Error: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Test the scaling function for data
		/// </summary>
		[Test]
		public void ScaleValueTest()
		{
			// Check float
			if(Convert.ToSingle(Transform.ScaleValue((float)5.5, 1)) != (float)5.5)
				Assert.Fail("Float Scale Failed");

			// Check string
			if(Convert.ToSingle(Transform.ScaleValue("5.5", 10)) != (float)55)
				Assert.Fail("String Scale Failed");

			// Check int
			if(Convert.ToSingle(Transform.ScaleValue(35, 0.1)) != (float)3.5)
				Assert.Fail("Int Scale Failed");

			// Check short
			if(Convert.ToInt32(Transform.ScaleValue((short)512, 1.0)) != (int)512)
				Assert.Fail("Short Scale Failed");

			// Check sbyte
			if(Convert.ToSByte(Transform.ScaleValue((sbyte)-53, 0.1)) != (sbyte)-5)
				Assert.Fail("Sbyte Scale Failed");

			// Check decimal standard format
			if(Convert.ToSingle(Transform.ScaleValue((float)120453, 0.0001)) != (float)12.0453)
				Assert.Fail("Float Scale Failed");
			
			// Check a char above 32767
			if(Convert.ToDouble(Transform.ScaleValue('\u8A9E', 2.0)) != 0x8A9E * 2.0)
				Assert.Fail("Char Scale Failed");

			// Check nullity
			if(Transform.ScaleValue(null, 1.0) != null)
				Assert.Fail("null on data Failed");

			// Check string
			if((string)Transform.ScaleValue("Hola", 1.0) != "Hola")
				Assert.Fail("String Scale Failed");
		}

	}
}
