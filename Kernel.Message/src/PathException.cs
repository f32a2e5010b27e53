using System;

namespace Kernel.Message
{
	/// <summary>
	/// This exception is thrown when a path is given within the kernelmessage
	/// and the structure can not continue down the path.
	/// </summary>
	[Serializable]
	public class PathNotFoundException : Exception
	{
		public PathNotFoundException()
		{}

		/// <summary>
		/// The message begins with a space before "Path not found", and the path text is appended
		/// to it.
		/// </summary>
		public PathNotFoundException(string path)
			:base(" Path not found, seeking " + path)
		{}

		public PathNotFoundException(string path, Exception innerException)
			:base(" Path not found, seeking " + path, innerException)
		{}
	}

	/// <summary>
	/// This exception is thrown when path are not valid against the kernelmessage's object structure.
	/// </summary>
	[Serializable]
	public class InvalidPathException : Exception
	{
		public InvalidPathException()
		{}

		public InvalidPathException(string message)
			:base(message)
		{}

		public InvalidPathException(string message, Exception innerException)
			:base(message, innerException)
		{}
	}
}
