using System;

namespace Kernel.Message.Exceptions
{
  /// <summary> Generic FrameBaseComparer exception.</summary>
  internal class FrameBaseComparationException : System.ApplicationException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FrameBaseComparationException"/> class.
    /// </summary>
    public FrameBaseComparationException() 
      : base(){}

    /// <summary>
    /// Initializes a new instance of the <see cref="FrameBaseComparationException"/> class.
    /// </summary>
    /// <param name="message">The exception error message.</param>
    public FrameBaseComparationException(string message)
      : base(message){}

    /// <summary>
    /// Initializes a new instance of the <see cref="FrameBaseComparationException"/> class.
    /// </summary>
    /// <param name="message">The exception error message.</param>
    /// <param name="inner">The exception that caused the current exception.</param>
    public FrameBaseComparationException(string message, Exception inner)
      : base(message, inner){}
  }
}
