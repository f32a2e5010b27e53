/*
 * Represents a named, typed column and persists it in three ways. The first is .NET runtime
 * serialization of the name and Type object. The second is a compact binary form: one DataType
 * byte followed by the name. The third is an XML column element carrying name and type attributes.
 * The binary and XML forms go through Transform to map between Type and DataType, so a round trip
 * yields whatever Type LocalType returns for that code.
 */
using System;
using System.IO;
using System.Xml;
using System.Data.SqlTypes;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Kernel.Message
{
	[Serializable]
	public sealed class Column : ISerializable
	{
		private String _name;
		private Type   _type;

		public Column ()
		{
			_name = String.Empty;
			// A default column has an empty name and is typed as Int32.
			_type = typeof (System.Int32);
		}

		/// <summary>
		/// Runtime deserialization constructor; its keys must match those written by GetObjectData.
		/// </summary>
		public Column (SerializationInfo info, StreamingContext context)
		{
			_name = info.GetString ("name");
			_type = (Type) info.GetValue ("type", typeof (System.Type));
		}

		public Column ( String name , Type type )
		{
			_name = name;
			_type = type;
		}

		public Column ( String name , DataType type )
		{
			_name = name;
			_type = Transform.LocalType( type );
		}

		public String Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

		[SecurityPermissionAttribute (SecurityAction.LinkDemand, SerializationFormatter=true)]
		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("name", _name);
			info.AddValue ("type", _type);
		}

		internal void Serialize ( Stream stream )
		{
			BinaryWriter writer = new BinaryWriter( stream );
			// The type byte is written before the name, and Unserialize reads them back in the
			// same order; the cast keeps only the low 8 bits of the DataType value.
			writer.Write( (byte) Transform.TransmisionType( _type ) );
			writer.Write( _name );
		}

		internal void Unserialize ( Stream stream )
		{
			BinaryReader reader = new BinaryReader( stream );
			_type = Transform.LocalType( (DataType) reader.ReadByte() );
			_name = reader.ReadString();
		}

		internal void SerializeToXml ( XmlTextWriter writer )
		{
			writer.WriteStartElement( "column" );
			writer.WriteAttributeString( "name" , _name );
			// The attribute holds the DataType member name as text, which UnserializeFromXml
			// parses back with Enum.Parse.
			writer.WriteAttributeString( "type" , Enum.GetName(typeof(DataType), Transform.TransmisionType( _type )) );
			writer.WriteEndElement();
		}

		internal void UnserializeFromXml ( XmlTextReader reader )
		{
			reader.MoveToContent ();

			if (reader.IsStartElement() && reader.Name == "column")
			{
				String name = reader.GetAttribute( "name" );
				String type = reader.GetAttribute( "type" );

				// A missing or empty attribute is rejected, and Enum.Parse throws on a type name
				// it does not recognise.
				if ( name!=null && name!=String.Empty && type!=null && type!=String.Empty )
				{
					_type = Transform.LocalType( (DataType) Enum.Parse(typeof(DataType), type) );
					_name = name;
				}
				else
					throw new ApplicationException ("Invalid column missing name or type." );
			}
			else
				throw new ApplicationException ("Expected column element." );
		}

		internal Column Copy()
		{
			return ( new Column ( _name , _type ) );
		}
		
		public override bool Equals(object obj) 
		{
			if (obj == this) 
			{
				return true;	
			}
			if (!(obj is Column)) 
			{
				return false;
			}
			Column c = (Column) obj;
			// Names are compared with case-sensitive string equality, and types by Type equality.
			return (this._name.Equals(c.Name) && this._type.Equals(c._type));
		}
		
		public override int GetHashCode() 
		{
			// Produces 37*(37*17 + name hash) + type hash, so equal columns give equal hashes.
			int result = 17;
			result = 37 * result + _name.GetHashCode();
			result = 37 * result + _type.GetHashCode();
			return result;
		}
		
		public override string ToString() 
		{
			return ("[Column: " + _name + " / Type : " + Type.FullName + "]"); 
		}		
	}
}
