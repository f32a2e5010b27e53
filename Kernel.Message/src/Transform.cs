/*
 * Converts values between the DataType codes, .NET types and XML text, and applies numeric scale
 * factors and per-type default values. LocalType and TransmisionType map codes and types in each
 * direction, and ScaleValue and GetDefault(Type) call TransmisionType to reach their own switch on
 * the code. ToXml and FromXml form a round trip in which the caller supplies the DataType on the
 * way back. Type-based lookups compare full type-name strings, so a type outside the listed set
 * throws ArgumentException. All members are static and share no state.
 */
using System;
using Type = System.Type;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace Kernel.Message
{
	/// <summary>
	/// Holds only static members, so no instance is needed to use it.
	/// </summary>
	public sealed class Transform
	{
		/// <summary>
		/// Returns the .NET type for a DataType code; it inverts TransmisionType for every listed
		/// code.
		/// </summary>
		public static Type LocalType(DataType dataType)
		{
			Type localType;

			switch(dataType) 
			{
				case DataType.Boolean:
					localType = typeof(bool);
					break;

				case DataType.Byte:
					localType = typeof(byte);
					break;

				case DataType.SByte:
					localType = typeof(sbyte);
					break;

				case DataType.Char:
					localType = typeof(char);
					break;

				case DataType.DateTime:
					localType = typeof(DateTime);
					break;

				case DataType.Decimal:
					localType = typeof(decimal);
					break;

				case DataType.Single:
					localType = typeof(float);
					break;

				case DataType.Double:
					localType = typeof(double);
					break;

				case DataType.Int16:
					localType = typeof(short);
					break;

				case DataType.Int32:
					localType = typeof(int);
					break;

				case DataType.Int64:
					localType = typeof(long);
					break;

				case DataType.UInt16:
					localType = typeof(ushort);
					break;

				case DataType.UInt32:
					localType = typeof(uint);
					break;

				case DataType.UInt64:
					localType = typeof(ulong);
					break;

				case DataType.String:
					localType = typeof(string);
					break;

				case DataType.Guid:
					localType = typeof(Guid);
					break;

				case DataType.Binary:
					localType = typeof(byte[]);
					break;

				// Reached by any byte cast to DataType that names no member, such as 0x11 in the
				// gap between DateTime (0x10) and String (0x12), or anything below 0x03.
				default:
					throw new ArgumentException(string.Format("The parameter data type of {0} is invalid.", dataType.ToString()));
			}

			return localType;
		}

		/// <summary>
		/// Returns the DataType code for a .NET type by matching the type's name string, so only
		/// these exact types match.
		/// </summary>
		public static DataType TransmisionType(Type type)
		{
			DataType dataType;

			// A nullable or enum type prints a different name from its underlying type, so it
			// falls to the default and throws.
			switch(type.ToString())
			{
				case "System.Boolean":
					dataType = DataType.Boolean;
					break;

				case "System.Byte":
					dataType = DataType.Byte;
					break;

				case "System.SByte":
					dataType = DataType.SByte;
					break;

				case "System.Char":
					dataType = DataType.Char;
					break;

				case "System.DateTime":
					dataType = DataType.DateTime;
					break;

				case "System.Decimal":
					dataType = DataType.Decimal;
					break;

				case "System.Single":
					dataType = DataType.Single;
					break;

				case "System.Double":
					dataType = DataType.Double;
					break;

				case "System.Int16":
					dataType = DataType.Int16;
					break;

				case "System.Int32":
					dataType = DataType.Int32;
					break;

				case "System.Int64":
					dataType = DataType.Int64;
					break;

				case "System.UInt16":
					dataType = DataType.UInt16;
					break;

				case "System.UInt32":
					dataType = DataType.UInt32;
					break;

				case "System.UInt64":
					dataType = DataType.UInt64;
					break;

				case "System.String":
					dataType = DataType.String;
					break;

				case "System.Guid":
					dataType = DataType.Guid;
					break;

				case "System.Byte[]":
					dataType = DataType.Binary;
					break;

				default:
					throw new ArgumentException(string.Format("The parameter data	type of {0} is not unsoported.", type.Name));
			}

			return dataType;
		}

		/// <summary>
		/// Produces the XML text for a boxed value, choosing the conversion from its runtime type;
		/// null input yields null rather than an exception.
		/// </summary>
		public static string ToXml(object data)
		{
			if(data == null)
				return null;

			string name = data.GetType().FullName;

			switch(name)
			{
				case "System.Boolean":
					return XmlConvert.ToString((bool)data);

				case "System.Byte":
					return XmlConvert.ToString((byte)data);

				case "System.SByte":
					return XmlConvert.ToString((sbyte)data);

				case "System.Char":
					return XmlConvert.ToString((char)data);

				case "System.DateTime":
					// The fixed pattern keeps four fractional digits and writes no time-zone
					// offset, so 12:00:00.12345 becomes "12:00:00.1234" and the lost digits do not
					// come back through FromXml.
					return XmlConvert.ToString((DateTime)data, "yyyy-MM-ddTHH:mm:ss.ffff");

				case "System.Decimal":
					return XmlConvert.ToString((decimal)data);

				case "System.Single":
					return XmlConvert.ToString((float)data);

				case "System.Double":
					return XmlConvert.ToString((double)data);

				case "System.Int16":
					return XmlConvert.ToString((short)data);

				case "System.Int32":
					return XmlConvert.ToString((int)data);

				case "System.Int64":
					return XmlConvert.ToString((long)data);

				case "System.UInt16":
					return XmlConvert.ToString((ushort)data);

				case "System.UInt32":
					return XmlConvert.ToString((uint)data);

				case "System.UInt64":
					return XmlConvert.ToString((ulong)data);

				case "System.String":
					// Strings pass through unchanged, so the result is the same object with no
					// escaping applied.
					return (string)data;

				case "System.Guid":
					return XmlConvert.ToString((Guid)data);

				case "System.Byte[]":
					// Byte arrays become Base64, which FromXml decodes under DataType.Binary.
					return Convert.ToBase64String((byte[])data);

				default:
					throw new ArgumentException(string.Format("The parameter data	type of {0} is not unsoported.", name));
			}
		}

		/// <summary>
		/// Parses XML text back into a boxed value; the caller must pass the same DataType the
		/// value was written with, because the text alone does not say which type it holds.
		/// </summary>
		public static object FromXml(string data, DataType dataType)
		{
			object value = null;

			switch(dataType)
			{
				case DataType.Boolean:
					value = XmlConvert.ToBoolean(data);
					break;

				case DataType.Byte:
					value = XmlConvert.ToByte(data);
					break;

				case DataType.SByte:
					value = XmlConvert.ToSByte(data);
					break;

				case DataType.Char:
					value = XmlConvert.ToChar(data);
					break;

				case DataType.DateTime:
					// Unspecified mode matches the offset-free text that ToXml writes for
					// DateTime.
					value = XmlConvert.ToDateTime(data, XmlDateTimeSerializationMode.Unspecified);
					break;

				case DataType.Decimal:
					value = XmlConvert.ToDecimal(data);
					break;

				case DataType.Single:
					value = XmlConvert.ToSingle(data);
					break;

				case DataType.Double:
					value = XmlConvert.ToDouble(data);
					break;

				case DataType.Int16:
					value = XmlConvert.ToInt16(data);
					break;

				case DataType.Int32:
					value = XmlConvert.ToInt32(data);
					break;

				case DataType.Int64:
					value = XmlConvert.ToInt64(data);
					break;

				case DataType.UInt16:
					value = XmlConvert.ToUInt16(data);
					break;

				case DataType.UInt32:
					value = XmlConvert.ToUInt32(data);
					break;

				case DataType.UInt64:
					value = XmlConvert.ToUInt64(data);
					break;

				case DataType.String:
					value = data;
					break;

				case DataType.Guid:
					value = XmlConvert.ToGuid(data);
					break;

				case DataType.Binary:
					value = Convert.FromBase64String(data);
					break;

				default:
					throw new ArgumentException(string.Format("The parameter data type of {0} is invalid.", dataType.ToString()));
			}

			return value;
		}

		/// <summary>
		/// Multiplies a numeric value by scale and returns the result boxed as a double, whatever
		/// the input type, so (short)10 with scale 0.5 gives 5.0 as a double. The same object comes
		/// back when scale is exactly 1.0, and null comes back when data is null.
		/// </summary>
		public static object ScaleValue(object data, double scale)
		{
			if(data == null)
				return null;

			if(scale == 1.0)
				return data;

			object newValue = null;
			// An unsupported runtime type throws here, inside TransmisionType, before the switch
			// runs.
			DataType type = Transform.TransmisionType(data.GetType());

			switch(type)
			{
				// These types have no numeric meaning, so newValue stays null and the method
				// returns null instead of the input.
				case DataType.Boolean:
				case DataType.DateTime:
				case DataType.Guid:
				case DataType.Binary:
					break;

				case DataType.Byte:
					newValue = ((byte)data) * scale;
					break;

				case DataType.SByte:
					newValue = ((sbyte)data) * scale;
					break;

				case DataType.Char:
					// A char is scaled by its code point, so 'A' (65) with scale 2.0 gives 130.0.
					newValue = Convert.ToUInt16(data) * scale;
					break;

				case DataType.Decimal:
					// The product is formed in decimal and only then cast to double. A scale
					// outside the decimal range makes the cast to decimal throw OverflowException.
					newValue = (double)(((decimal)data) * (decimal)scale);
					break;

				case DataType.Single:
					newValue = ((float)data) * scale;
					break;

				case DataType.Double:
					newValue = ((double)data) * scale;
					break;

				case DataType.Int16:
					newValue = ((short)data) * scale;
					break;

				case DataType.Int32:
					newValue = ((int)data) * scale;
					break;

				case DataType.Int64:
					newValue = ((long)data) * scale;
					break;

				case DataType.UInt16:
					newValue = ((ushort)data) * scale;
					break;

				case DataType.UInt32:
					newValue = ((uint)data) * scale;
					break;

				case DataType.UInt64:
					newValue = ((ulong)data) * scale;
					break;

				case DataType.String:
					newValue = (Convert.ToDouble(data)) * scale;
					break;

				default:
					throw new ArgumentException(string.Format("The parameter data type of {0} is unsoported.", type.ToString()));
			}

			return newValue;
		}

		/// <summary>
		/// Resolves the type to a DataType first, so an unsupported type throws ArgumentException
		/// from TransmisionType.
		/// </summary>
		public static object GetDefault(Type type)
		{
			return Transform.GetDefault(Transform.TransmisionType(type));
		}

		/// <summary>
		/// Returns a boxed empty value of the exact type that LocalType gives for the code.
		/// </summary>
		public static object GetDefault(DataType dataType)
		{
			object value = null;

			switch(dataType)
			{
				case DataType.Boolean:
					value = false;
					break;

				case DataType.Byte:
					value = (byte)0;
					break;

				case DataType.SByte:
					value = (sbyte)0;
					break;

				case DataType.Char:
					// The default char is a space, not the null character.
					value = ' ';
					break;

				case DataType.DateTime:
					value = DateTime.MinValue;
					break;

				case DataType.Decimal:
					value = new decimal(0);
					break;

				case DataType.Single:
					value = 0f;
					break;

				case DataType.Double:
					value = 0.0d;
					break;

				case DataType.Int16:
					value = (short)0;
					break;

				case DataType.Int32:
					value = 0;
					break;

				case DataType.Int64:
					value = (long)0;
					break;

				case DataType.UInt16:
					value = (ushort)0;
					break;

				case DataType.UInt32:
					value = (uint)0;
					break;

				case DataType.UInt64:
					value = (ulong)0;
					break;

				case DataType.String:
					value = string.Empty;
					break;

				case DataType.Guid:
					value = Guid.Empty;
					break;

				case DataType.Binary:
					// Each call returns a new empty array, so callers do not share one instance.
					value = new byte[0];
					break;

				default:
					throw new ArgumentException(string.Format("The parameter data type of {0} is invalid.", dataType.ToString()));
			}

			return value;
		}
	}
}
