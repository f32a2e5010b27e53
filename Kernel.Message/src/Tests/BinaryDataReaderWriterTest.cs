/*
 * Round-trips one sample value of every DataType member through BinaryDataWriter and
 * BinaryDataReader, then writes the values read back a second time and requires both byte images
 * to be identical. Comparing bytes instead of values means a type whose read loses information,
 * such as the fractional seconds of the DateTime, shows up as a difference between the two writes.
 */
using System;
using System.IO;
using System.Collections;
using NUnit.Framework;
using Kernel.Message;

namespace Kernel.Message.Tests
{
	[TestFixture]
	public class BinaryDataReaderWriterTest
	{
		
		[Test]
		public void ValidateReaderWriter()
		{
			// Create the source data link

			Hashtable data = new Hashtable();
			data.Add( DataType.Binary, new byte[]{0,1,2,3,4,5,6,7,8,9} );
			data.Add( DataType.Boolean, true );
			data.Add( DataType.Byte, (byte)128);
			data.Add( DataType.Char, 'a');
			data.Add( DataType.DateTime, DateTime.Parse("1973-06-16 02:30:15.55") );
			data.Add( DataType.Decimal, 1234M );
			data.Add( DataType.Double, 12.5 );
			// A fresh Guid each run does not matter, because both writes in a run serialize the
			// same read-back value.
			data.Add( DataType.Guid, Guid.NewGuid() );
			data.Add( DataType.Int16, (short)128 );
			data.Add( DataType.Int32, -256);
			data.Add( DataType.Int64, (long)512 );
			data.Add( DataType.SByte, (sbyte)-16 );
			data.Add( DataType.Single, (float)128.5f );
			data.Add( DataType.String, "Helo World");
			data.Add( DataType.UInt16, (ushort)1024 );
			data.Add( DataType.UInt32, (uint)256 );
			data.Add( DataType.UInt64, (ulong)65536 );
		
			// Each DataType is a Hashtable key at most once, so a count mismatch means the enum
			// has a member with no sample here, or the reverse.
			if(data.Count != Enum.GetValues(typeof(DataType)).Length)
			{
				Assert.Fail("Test is out of sync, it needs updating.");
			}

			// Write all the data to a memory stream

			MemoryStream ms = new MemoryStream();
			BinaryDataWriter w = new BinaryDataWriter(ms);
			ArrayList already = new ArrayList();
			// Enum.GetValues yields the same order each time; the reader is told each type, so it
			// is asked in the same order the writer wrote.
			foreach(DataType type in Enum.GetValues(typeof(DataType)))
			{
				try
				{
					if(data.ContainsKey(type))
					{
						w.Write(data[type], type);
						already.Add(type);
					}
					else
					{
						Assert.Fail("Mising test value for:" + Enum.GetName(typeof(DataType), type) );
					}
				}
				catch(Exception ex)
				{
					Assert.Fail("Transforming:" + Enum.GetName(typeof(DataType), type) + " Error: " + ex.Message );
				}
			}
			
			// Read all the data from the memory stream to another collection

			ms.Seek(0, SeekOrigin.Begin);
			BinaryDataReader r = new BinaryDataReader(ms);
			Hashtable copy = new Hashtable();

			foreach(DataType type in Enum.GetValues(typeof(DataType)))
			{
				try
				{
					object value = r.Read(type);
					copy.Add(type, value);
				}
				catch(Exception ex)
				{
					Assert.Fail("transforming:" + Enum.GetName(typeof(DataType), type) + " Error: " + ex.Message );
				}
			}

			// Store the intermediate binary data
			byte[] ms1 = ms.ToArray();

			// Store all the data in a new memory stream

			ms = new MemoryStream();
			w = new BinaryDataWriter(ms);
			foreach(DataType type in Enum.GetValues(typeof(DataType)))
			{
				try
				{
					if(copy.ContainsKey(type))
					{
						w.Write(copy[type], type);
					}
					else
					{
						Assert.Fail("Mising test value for:" + Enum.GetName(typeof(DataType), type) );
					}
				}
				catch(Exception ex)
				{
					Assert.Fail("Transforming:" + Enum.GetName(typeof(DataType), type) + " Error: " + ex.Message );
				}
			}

			// Finally store the final binary data and compare it for equality with 
			// the intermediate
			byte[] ms2 = ms.ToArray();
            
			// Lengths are checked first because Memory.Compare is then given ms1.Length as the
			// count for both arrays.
			if(ms1.Length != ms2.Length)
			{
				Assert.Fail("Binary serialization size differs");
			}
			else
			{
				if ( !Memory.Compare(ms1,ms2,ms1.Length) )
				{
					Assert.Fail("Binary serialization differs inernaly");
				}
			}
		}
	}
}
