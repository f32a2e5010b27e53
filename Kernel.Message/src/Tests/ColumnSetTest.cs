/*
 * Checks that ColumnSet equality follows each column's name and type, that equal sets also hash
 * alike, and that reading an empty columns element from XML leaves the reader ready for the
 * element after it.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using NUnit.Framework;


namespace Kernel.Message.Tests
{
	[TestFixture]
	public class ColumnSetTest
	{
		[Test]
		public void TestEquals()
		{
			ColumnSet[] cols = new ColumnSet[5];

			for ( int i=0; i<5; i++ )
			{
				cols[i] = new ColumnSet();
				cols[i].Add( new Column("Name", typeof(string)) );
				cols[i].Add( new Column("Age", typeof(int)) );
				cols[i].Add( new Column("Weight", typeof(float)) );
			}

			for ( int i=0; i<5; i++ )
			{
				for ( int j=0; j<5; j++ )
				{
					// Every pair is compared, including each set with itself, so equality must
					// hold in both directions across separately built sets.
					if ( ! cols[j].Equals( cols[i] ) )
					{
						Assert.Fail("Test equals fails...");
					}
				}
			}

			ColumnSet cols2 = new ColumnSet();
			cols2.Add( new Column("Name different", typeof(string)) );
			cols2.Add( new Column("Age", typeof(int)) );
			cols2.Add( new Column("Weight", typeof(float)) );

			if ( cols2.Equals( cols[0] ) )
			{
				Assert.Fail("Test equals fails when two columns have different names...");
			}

			ColumnSet cols3 = new ColumnSet();
			cols3.Add( new Column("Name", typeof(string)) );
			cols3.Add( new Column("Age", typeof(float)) );
			cols3.Add( new Column("Weight", typeof(float)) );

			if ( cols3.Equals( cols[0] ) )
			{
				Assert.Fail("Test equals fails when two columns have different types...");
			}

			// Equal sets find each other as hashtable keys.
			Hashtable keys = new Hashtable();
			keys[cols[0]] = "found";
			// Hashtable looks up by GetHashCode before Equals, so equal sets must also return
			// equal hash codes.
			Assert.AreEqual("found", keys[cols[1]]);
		}

		/// <summary>
		/// An empty columns element is read in place, leaving the element after it to the caller.
		/// </summary>
		[Test]
		public void EmptyXmlLeavesTheNextElement()
		{
			XmlTextReader reader = new XmlTextReader(new StringReader("<table><columns /><rows /></table>"));
			reader.Read();
			// Two reads move from the document start to table and then onto the self-closing
			// columns element, where UnserializeFromXml is called.
			reader.Read();

			new ColumnSet().UnserializeFromXml(reader);
			reader.Read();

			Assert.AreEqual("rows", reader.Name);
		}
	}
}
