using System;
using System.Runtime.InteropServices;

namespace Kernel.Message
{
	#region interface IFrameBaseComparer

	/// <summary>
	/// Defines the interface used to compare FrameBase objects.
	/// </summary>
	public interface IFrameBaseComparer
	{
		/// <summary>
		/// Compares two FrameBase objects.
		/// </summary>
		/// <param name="left">Left FrameBase object.</param>
		/// <param name="right">Right FrameBase object.</param>
		/// <returns>Array of string values representing a compairison of the two frames.</returns>
		string[] Compare(FrameBase left, FrameBase right);

		/// <summary>
		/// Compares and sorts and array of FrameBase objects.
		/// </summary>
		/// <param name="frames">Array of FrameBase objects.</param>
		/// <returns>Array of string values representing a compairison of the two frames.</returns>
		string[] Compare(FrameBase[] frames);
	}

	#endregion

	#region Enum DataType

	/// <summary>
	/// Byte-sized type codes used in messages. Members without a value count up from the one
	/// before, so Boolean is 0x03 and DateTime is 0x10. Codes 0x11 is unused, and String restarts
	/// the sequence at 0x12, making Guid 0x13 and Binary 0x14.
	/// </summary>
	public enum DataType : byte
	{
		Boolean = 0x03,
		/// <summary>
		/// Inserting or reordering members here shifts every later implicit code up to DateTime.
		/// </summary>
		Char,
		SByte,
		Byte,
		Int16,
		UInt16,
		Int32,
		UInt32,
		Int64,
		UInt64,
		Single,
		Double,
		Decimal,
		DateTime,
		String = 0x12,
		Guid,
		Binary
	}

	#endregion

}
