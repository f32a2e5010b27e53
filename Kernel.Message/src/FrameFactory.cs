/*
 * Turns a frame type identifier into an empty frame object ready to be filled: Build takes the
 * four-character tag read from a frame header, and BuildFromName takes a readable type name.
 */
using System;

namespace Kernel.Message
{

  internal sealed class FrameFactory
  {
    private static FrameFactory _instance = new FrameFactory();
    private FrameFactory()
    {}

    public static FrameBase Build(string tag)
    {
      FrameBase fb;

      switch(tag)
      {
        case "STBL":
          fb = new Table();
          break;
        case "CPST":
          fb = new Composite();
          break;
        case "BLOB":
          fb = new Binary();
          break;       
        case "COLL":
          fb = new Collection();
          break;
        // An unrecognised tag still yields a frame, FrameUnknown, so a message with a foreign
        // frame type can be read and written back rather than rejected.
        default:
          fb = new FrameUnknown(tag);
          break;
      }

      return fb;
    }

    public static FrameBase BuildFromName(string name)
    {
      FrameBase fb;

      // Matching ignores case, so "Table" and "TABLE" both give a Table; unlike Build, an unknown
      // name throws.
      switch(name.ToLower())
      {
        case "table":
          fb = new Table();
          break;
        case "composite":
          fb = new Composite();
          break;
        case "binary":
          fb = new Binary();
          break;     
        case "collection":
          fb = new Collection();
          break;          
        default:
          throw new ApplicationException("Invalid element type");
      }

      return fb;
    }
  }
}
