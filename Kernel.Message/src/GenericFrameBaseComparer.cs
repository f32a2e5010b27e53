/*
 * Static shortcuts for comparing frames: each call hands the frames to an IFrameBaseComparer and
 * returns that comparer's string array unchanged.
 */
using System.Collections;

namespace Kernel.Message
{
  /// <summary>
  /// This class provides an easy way to compare frames.
  /// </summary>
  public class GenericFrameBaseComparer
  {
    public static string[] Compare(FrameBase a, FrameBase b, IFrameBaseComparer comparer)
    {
      return comparer.Compare(a, b);
    }

    public static string[] DataCompare(FrameBase a, FrameBase b)
    {
      return DataCompare(a, b, null);
    }

    public static string[] DataCompare(FrameBase a, FrameBase b, IEnumerable excludePaths)
    {
      // Without exclusions, the shared DataFrameBaseComparer.Default is reused; a list of paths to
      // exclude needs its own comparer built around that list.
      if (excludePaths != null)
      {
        DataFrameBaseComparer comparer = new DataFrameBaseComparer(excludePaths);
        return comparer.Compare(a, b);
      }
      else
        return DataFrameBaseComparer.Default.Compare(a, b);
    }

    public static string[] DataCompare(FrameBase[] models)
    {
      return DataCompare(models, null);
    }

    /// <summary>
    /// Makes the same choice as the two-frame overload, applied to a whole array of frames compared
    /// in one call.
    /// </summary>
    public static string[] DataCompare(FrameBase[] models, IEnumerable excludePaths)
    {
      if (excludePaths != null)
      {
        DataFrameBaseComparer comparer = new DataFrameBaseComparer(excludePaths);
        return comparer.Compare(models);
      }
      else
        return DataFrameBaseComparer.Default.Compare(models);
    }
  }
}
