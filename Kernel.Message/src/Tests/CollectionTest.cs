/*
 * Tests Collection, an ordered set of named, typed values addressable by name or index: joining
 * and filtering by ColumnSet, casts to and from Table and DataLine, enumeration order, conversion
 * of assigned values to the column type, Clone and Copy, removal with index shift, and round trips
 * through its own binary form, BinaryFormatter and XML. Several tests compare serialized bytes
 * rather than values, reading only as many bytes as the stream position shows were written.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;


namespace Kernel.Message.Tests
{
	[TestFixture]
	public class CollectionTest
	{
		[Test]
		public void JoinTest()
		{
			Collection c1 = new Collection();
			c1.Add("Name", typeof(string) );
			c1.Add("Year", typeof(int) );

			Collection c2 = new Collection();
			c2.Add("Weight", typeof(double) );

			c1["Name"] = "Hugo";
			c1["Year"] = 1973;
			// The int 70 goes into a double column; the assertion compares the joined value with
			// c2's, so whatever c2 stores is what c3 must hold.
			c2["Weight"] = 70;

			// The three column names are distinct, so the joined result holds all three and its
			// count is 2 + 1 = 3.
			Collection c3 = Collection.Join(new Collection[]{c1,c2});
		
			Assert.AreEqual(c3.Count, c1.Count + c2.Count );
			Assert.AreEqual(c3["Name"], c1["Name"]);
			Assert.AreEqual(c3["Year"], c1["Year"]);
			Assert.AreEqual(c3["Weight"], c2["Weight"]);
		}


		[Test]
		public void FilterTest()
		{
			Collection c1 = new Collection();
			c1.Add("Name", typeof(string) );
			c1.Add("Year", typeof(int) );
			c1.Add("Weight", typeof(double) );

			c1["Name"] = "Hugo";
			c1["Year"] = 1973;
			c1["Weight"] = 70;

			ColumnSet set = new ColumnSet();
			set.Add( new Column( "Name", typeof(string) ) );
			set.Add( new Column( "Weight",typeof(double) ) );
		
			// Year is not in the set, so the filtered result keeps just Name and Weight and its
			// count matches the set's 2.
			Collection c3 = c1.Filter(set);

			Assert.AreEqual(c1["Name"], c3["Name"], "Name is different");
			Assert.AreEqual(c1["Weight"], c3["Weight"], "Weight is different");
			if ( c3.Count != set.Count )
			{
				Assert.Fail("Column count is different than expected");
			}
		}

		[Test]
		public void TestCastOperators()
		{
			ColumnSet columns = new ColumnSet();
			columns.Add( new Column("Name", typeof(string)) );
			columns.Add( new Column("Float", typeof(float)) );
			columns.Add( new Column("Int", typeof(int)) );

			Table t1 = new Table();
			t1.Name = "Table";
			t1.Properties["DateTime"] = DateTime.UtcNow;
			t1.Columns = columns;
			DataLine dl1 = new DataLine();
			dl1.Columns = columns;
			dl1["Name"] = "Example";
			dl1["Float"] = 5.6;
			dl1["Int"] = 256;

			t1.Add(dl1);


			// The round trip must preserve whatever Table.Serialize writes, since the original and
			// the cast-back table are compared byte for byte.
			Collection c1 = (Collection)t1;   // Table to Collection
			Table t2 = (Table)c1;	// Collection to Table

			MemoryStream streamT1 = new MemoryStream();
			t1.Serialize(streamT1);

			MemoryStream streamT2 = new MemoryStream();
			t2.Serialize(streamT2);

			// Both streams started empty, so each Position is the number of bytes written.
			if(streamT1.Position != streamT2.Position)
			{
				Assert.Fail("Table/Collection Serialization or  Cast is not working, streams size are different.");
			}

			if ( !Memory.Compare(streamT1.ToArray(), streamT2.ToArray(), (Int32)streamT2.Position ) )
			{
				Assert.Fail("Table/Collection Serialization or  Cast is not working, data byte comparation was not equal.");
			}

			if ( t1.Name != t2.Name )
			{
				Assert.Fail("Table/Collection name property is not working in cast, name did not prevail");
			}

			Collection c2 = (Collection)dl1;   // DataLine to Collection
			DataLine dl2 = (DataLine)c2;	// Collection to DataLine

			// The streams are rewound and overwritten, not replaced; ToArray still returns
			// trailing table bytes, so only the first Position bytes of the DataLine output are
			// compared.
			streamT1.Position = 0;
			streamT2.Position = 0;
			dl1.Serialize(streamT1);
			dl2.Serialize(streamT2);

			if(streamT1.Position != streamT2.Position)
			{
				Assert.Fail("DataLine/Collection  Serialization or Cast is not working, streams size are different.");
			}

			if ( !Memory.Compare(streamT1.ToArray(), streamT2.ToArray(), (Int32)streamT2.Position ) )
			{
				Assert.Fail("DataLine/Collection Serialization or  Cast is not working, data byte comparation was not equal.");
			}

			if ( t1.Name != t2.Name )
			{
				Assert.Fail("DataLine/Collection name property is not working in cast, name did not prevail");
			}

		}
        
		[Test]
		public void TestGetEnumerator()
		{
			Collection c = new Collection();
			c.Add("Name", typeof(string));
			c.Add("Year", typeof(int));
			c.Add("Weight", typeof(double));
			c["Name"]="Carlos";
			c["Year"]=1981;
			c["Weight"]=86.5;
			Int32 count = 0;

			// Entries must come back in the order the columns were added, each as a
			// DictionaryEntry of name and value.
			foreach(DictionaryEntry entry in c)
			{
				if(count == 0)
				{
					if(!"Name".Equals(entry.Key.ToString()) || !"Carlos".Equals(entry.Value.ToString()))
					{
						Assert.Fail("Enumerator is not working");
					}
				}

				if(count ==1)
				{
					if(!"Year".Equals(entry.Key.ToString()) || !"1981".Equals(entry.Value.ToString()))
					{
						Assert.Fail("Enumerator is not working");
					}
				}

				if(count == 2)
				{
					if(!"Weight".Equals(entry.Key.ToString()) || !"86.5".Equals(entry.Value.ToString()))
					{
						Assert.Fail("Enumerator is not working");
					}
				}
				count++;
			}
		}
		
		[Test]
		public void UseAutoConvertValueTest()
		{
			Collection c = new Collection();
			c.Add("Car", typeof(string));
			c["Car"] = "GrandAM";
			
			// Insert at index 1 places Year after Car, so c[1] addresses Year; the string "2005"
			// assigned there must read back as the int 2005.
			c.Insert(1, "Year", typeof(int));
			c[1] = "2005";

			if ( (string)c["Car"] != "GrandAM" || (int)c["Year"] != 2005 )
			{
				Assert.Fail("There was something wrong here...");
			}
		}

		[Test]
		public void CopyNCloneTest()
		{
			Collection c = new Collection();
			c.Add("Car", typeof(string));
			c.Add("Model", typeof(string));
			c.Add("Object", typeof(byte[]) );

			// After the three Adds the order is Car, Model, Object; Insert(1) gives Car, Year,
			// Model, Object and Insert(2) gives Car, Year, Color, Model, Object, so c[1] is Year
			// and c[2] is Color.
			c.Insert( 1, "Year", typeof(int) ); 
			c.Insert( 2, "Color", typeof(string));
				
			c["Car"] = "GrandAM";
			c["Model"] = "GT";
			c["Object"] = new byte[]{1,2,3};

			c[1] = 2005;
			c[2] = "Red";

			// For the byte[] entry Equals compares references, so this loop passes only if the
			// clone holds the same array instance; Copy is checked by serialized bytes instead.
			Collection copy = (Collection)c.Clone();
		
			foreach ( DictionaryEntry entry in c )
			{
				if ( ! copy[(string)entry.Key].Equals( entry.Value) )
				{
					Assert.Fail("Error in cloning the collection...");
				}
			}
			
			Collection copy2 = (Collection)c.Copy();
			MemoryStream streamT1 = new MemoryStream();
			c.Serialize(streamT1);

			MemoryStream streamT2 = new MemoryStream();
			copy2.Serialize(streamT2);

			if ( !Memory.Compare(streamT1.ToArray(), streamT2.ToArray(), (Int32)streamT2.Position ) )
			{
				Assert.Fail("Colleciton copy is not working, collection is not equal.");
			}
		}

		[Test]
		public void AddAndRemoveValuesTest()
		{
			Collection c = new Collection();
			c.Add("Car", typeof(string));
			c.Add("Model", typeof(string));
			c.Add("Object", typeof(byte[]) );

			c.Insert( 1, "Year", typeof(int) ); 
			c.Insert( 2, "Color", typeof(string));
				
			c["Car"] = "GrandAM";
			c["Model"] = "GT";
			c["Object"] = new byte[]{1,2,3};

			c[1] = 2005;
			c[2] = "Red";
			
			if ( (string)c["Car"] != "GrandAM" || (string)c["Model"] != "GT" || ((byte[])c["Object"])[1] !=2 || 
				  (int)c[1]!= 2005 || (string)c[2] != "Red" )
			{
				Assert.Fail("Error when setting values of the collection...");
			}

			// Car sat at index 0; once it is removed, reading it by name must throw
			// ArgumentException and Year moves from index 1 to 0.
			c.Remove("Car");
			
			bool error = false;
			try
			{
				string s = (string)c["Car"];
			}
			catch(ArgumentException)
			{
				error = true;
			}

			if ( !error )
			{
				Assert.Fail("User can access a deleted column.");
			}
 			
			if ( c.IndexOf("Year") != 0 ) // Index shifted to previous value
			{
				Assert.Fail("Columns where not shifted after removing a column.");
			}
		}

		[Test]
		public void SerializeUnserializeTest()
		{
			Collection c = new Collection();
			c.Add("Car", typeof(string));
			c.Add("Model", typeof(string));
			c.Add("Object", typeof(byte[]) );

			c.Insert( 1, "Year", typeof(int) ); 
			c.Insert( 2, "Color", typeof(string));
				
			c["Car"] = "GrandAM";
			c["Model"] = "GT";
			c["Object"] = new byte[]{1,2,3};

			c[1] = 2005;
			c[2] = "Red";

			MemoryStream ms = new MemoryStream();
			c.Serialize(ms);

			Collection c2 = (Collection)new Collection();
			ms.Position = 0;
			// Reads from the start of the serialized bytes; serializing the result again must
			// reproduce the first ms2.Position bytes exactly.
			c2.Unserialize(ms);

			MemoryStream ms2 = new MemoryStream();
			c2.Serialize(ms2);

			if ( !Memory.Compare(ms.ToArray(), ms2.ToArray(), (Int32)ms2.Position) )
			{
				Assert.Fail("Colleciton Serialization is not working, data byte comparation was not equal.");
			}

			// Binary Formatter
			BinaryFormatter formatter = new BinaryFormatter();
			ms.Position = 0;

			// The formatter overwrites the same stream from position 0; the result is checked on
			// Car and on Year through index 1.
			formatter.Serialize(ms, c);

			ms.Position = 0;

			c2 = (Collection)formatter.Deserialize(ms);

			if ( (string)c["Car"] != (string)c2["Car"] || (int)c[1] != (int)c2[1] )
			{
				Assert.Fail("Binary serialization failed. Data is not consistent.");
			}
		}

		[Test]
		public void XmlSerializationTest()
		{
			Collection c = new Collection();
			c.Add("Car", typeof(string));
			c.Add("Model", typeof(string));
			c.Add("Object", typeof(byte[]) );

			c.Insert( 1, "Year", typeof(int) ); 
			c.Insert( 2, "Color", typeof(string));
				
			c["Car"] = "G6";
			c["Model"] = "GT";
			c["Object"] = new byte[]{1,2,3};

			c[1] = 2006;
			c[2] = "Gris Tormenta";
			c.Name = "Collection";
		
			MemoryStream ms = new MemoryStream();

			XmlTextWriter writer = new XmlTextWriter( new StreamWriter(ms) );
			writer.Formatting = Formatting.Indented;

			c.SerializeToXml(writer);
			writer.Flush();

			ms.Position = 0;
			XmlTextReader reader = new XmlTextReader(new StreamReader(ms));
			
			Collection copyColl = new Collection();
			copyColl.UnserializeFromXml(reader);

			// Values are looked up by name in the copy, and NUnit compares the byte[] value
			// element by element.
			foreach(DictionaryEntry entry in c)
			{
				Assert.AreEqual(c[(string)entry.Key], copyColl[(string)entry.Key], "Collection values differ");
			}
		}

		[Test]
		public void XmlEmptySerializationTest()
		{
			// An empty collection must still write XML that UnserializeFromXml can read; the test
			// passes if neither call throws.
			Collection c = new Collection();
		
			MemoryStream ms = new MemoryStream();

			XmlTextWriter writer = new XmlTextWriter( new StreamWriter(ms) );
			writer.Formatting = Formatting.Indented;

			c.SerializeToXml(writer);
			writer.Flush();

			ms.Position = 0;
			XmlTextReader reader = new XmlTextReader(new StreamReader(ms));
			
			Collection copyColl = new Collection();
			copyColl.UnserializeFromXml(reader);
		}
	
	}
}
