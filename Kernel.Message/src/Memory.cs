/*
 * Unsafe byte-array helpers that pin the arrays and walk them with pointers, handling four bytes
 * per step as an int and then the remaining zero to three bytes one at a time.
 */
using System;

namespace Kernel.Message
{
  public class Memory
  { 
    public unsafe static void Copy(byte[] src, byte[] dst, int count)
    {
      if (count < 0 || src.Length < count || dst.Length < count)
        throw new ArgumentException();

      fixed(byte* pinnedSrc = src, pinnedDst = dst)
      {
        byte* ps = pinnedSrc;
        byte* pd = pinnedDst;
        
        // count >> 2 is the number of whole four-byte steps; with count 11 that is 2 steps
        // covering 8 bytes, and count &= 3 below leaves 3 bytes for the byte loop.
        for (int n = count >> 2; n != 0; n--)
        {
          *(int*)pd = *(int *)ps;
          pd += 4;
          ps += 4;
        }
  
        count &= 3;

        for (; count != 0; count--)
        {
          *(byte*)pd = *(byte *)ps;
          pd += 1;
          ps += 1;
        }
      }
    }

    public unsafe static void Copy(byte[] src, int srcIndex, byte[] dst, int dstIndex, int count)
    {
      if (src == null || srcIndex < 0 ||
        dst == null || dstIndex < 0 || count < 0)
      {
        throw new ArgumentException();
      }

      // Subtracting the start index checks the room after it: with a 10-byte source, srcIndex 7
      // and count 4 fails because only 3 bytes remain.
      if (src.Length - srcIndex < count || dst.Length - dstIndex < count)
         throw new ArgumentException();

      fixed(byte* pinnedSrc = src, pinnedDst = dst)
      {
        byte* ps = pinnedSrc + srcIndex;
        byte* pd = pinnedDst + dstIndex;
        
        for (int n = count >> 2; n != 0; n--)
        {
          *(int*)pd = *(int *)ps;
          pd += 4;
          ps += 4;
        }
        
        count &= 3;
        for (; count != 0; count--)
        {
          *(byte*)pd = *(byte *)ps;
          pd += 1;
          ps += 1;
        }
      }    
    }

    /// <summary>
    /// True when the first count bytes of both arrays are equal.
    /// </summary>
    public unsafe static bool Compare(byte[] src, byte[] dst, int count)
    {
      if (count < 0 || src.Length < count || dst.Length < count)
        throw new ArgumentException();

      fixed(byte* pinnedSrc = src, pinnedDst = dst)
      {
        byte* ps = pinnedSrc;
        byte* pd = pinnedDst;

        for (int n = count >> 2; n != 0; n--)
        {
          // Returns at the first differing four-byte block or byte, so both loops stop early on a
          // mismatch.
          if (*(int*)pd != *(int *)ps)
            return false;
          pd += 4;
          ps += 4;
        }

        count &= 3;
        for (; count != 0; count--)
        {
          if (*(byte*)pd != *(byte *)ps)
            return false;
          pd += 1;
          ps += 1;
        }
      }
      return true;
    }

    public unsafe static void Clear(byte[] src, int begin, int end)
    {
      // Zeroes the half-open range from begin up to end, so begin 2 and end 9 clears 7 bytes: one
      // int step and three single bytes.
      if (begin > end || begin > src.Length || end > src.Length)
        throw new ArgumentException();

      fixed(byte* pbytes = src)
      {
        byte* p = pbytes + begin;
        int  n = end - begin;

        for(int c = n >> 2; c != 0; c--)
        {
          *(int*)p = 0;
          p += 4;
        }

        n &=3;
        for(; n != 0; n--)
        {
          *(byte*)p = 0;
          p += 1;
        }
      }
    }
  }
}
