/*
 * Defines the message library's exception hierarchy: MessageException derives from
 * ApplicationException, and InvalidMessageException narrows it for malformed input, such as the
 * header readers' tag, version and size checks, so callers can catch either level.
 */
using System;

namespace Kernel.Message.Exceptions
{
  /// <summary>
  /// Base exception for all FrameBase Exceptions  
  /// </summary>
  public class MessageException : System.ApplicationException 
  {
    public MessageException() 
      : base(){}
    public MessageException(string message)
      : base(message){}
    public MessageException(string message, Exception inner)
      : base(message, inner){}
  }

  public class InvalidMessageException : MessageException 
  {
    public InvalidMessageException() 
      : base(){}
    public InvalidMessageException(string message)
      : base(message){}
    public InvalidMessageException(string message, Exception inner)
      : base(message, inner){}
  }  
}
