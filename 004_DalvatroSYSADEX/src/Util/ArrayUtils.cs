/*
 * Static helpers over arrays: membership testing where null matches null, brace-wrapped text that
 * recurses into nested arrays, concatenation, in-place reversal, int/byte conversion with an
 * endianness switch, joining a list of arrays with a delimiter, and copying a slice. Reverse is
 * shared by the two byte conversions; the other helpers do not call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Util
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Walks aoList in order and returns at the first match; a null entry matches only a null
        /// aoValue and other entries use their Equals, so {1,null} holds null but not 2.
        /// </summary>
        public static bool In(Object aoValue, Object[] aoList)
        {
            for (int i = 0; i < aoList.Length; i++)
                if (aoList[i] != null)
            {
                if (aoList[i].Equals(aoValue))
                    return true;
            }
                else
            {
                if (aoValue == null)
                    return true;
            }
            return false;
        }
        
        public static Boolean IsEmpty(Object[] loArray)
        {
            return (loArray == null || loArray.Length == 0);
        }
        
        public static String ToString(Array loArray)
        {
            return ToString(loArray, ",");
        }
        
        /// <summary>
        /// A null array gives null. Null elements print as Null and nested arrays recurse with the
        /// same separator, so {1,null,{2,3}} with "," gives "{1,Null,{2,3}}".
        /// </summary>
        public static String ToString(Array loArray, String asSep)
        {
            if (loArray == null)
                return null;
            StringBuilder loString = new StringBuilder();
            loString.Append("{");
            for (int i = 0; i < loArray.Length; i++)
            {
                if (loArray.GetValue(i) == null)
                    loString.Append("Null");
                else
                {
                    Object loElem = loArray.GetValue(i);
                    
                    if (loElem is Array)
                        loString.Append(ToString((Array)loElem, asSep));
                    else
                        loString.Append(loElem);
                    
                }
                if (i < loArray.Length - 1)
                    loString.Append(asSep);
             }
              loString.Append("}");
              return loString.ToString();
          }
        
        public static T[] Concatenate<T>(T[] aoArrayA, T[] aoArrayB)
        {
            List<T> loList = new List<T>(aoArrayA);
            loList.AddRange(new List<T>(aoArrayB));
            return loList.ToArray();
        }

        /// <summary>
        /// Swaps each element in the first half with its mirror; with 5 items, indexes 0-4 and 1-3
        /// swap and 2 stays where it is.
        /// </summary>
        public static void Reverse<T>(T[] aoArray)
        {
            if (aoArray.Length < 2)
                return;

            for (int i = 0; i < aoArray.Length / 2; i++)
            {
                T loItem = aoArray[i];
                aoArray[i] = aoArray[aoArray.Length - i - 1];
                aoArray[aoArray.Length - i - 1] = loItem;
            }
        }

        /// <summary>
        /// BitConverter yields machine byte order; reversal happens only when little-endian is
        /// requested on a big-endian machine.
        /// </summary>
        public static byte[] IntToByteArray(int aiInt, bool abLittleEndian)
        {
            var aoBytes = BitConverter.GetBytes(aiInt);
            if (abLittleEndian && !BitConverter.IsLittleEndian)
                ArrayUtils.Reverse<byte>(aoBytes);
            return aoBytes;
        }

        /// <summary>
        /// Under the same condition the caller's array is reversed in place before the first four
        /// bytes are read.
        /// </summary>
        public static int ByteArrayToInt(byte[] aoInt, bool abLittleEndian)
        {
            if (abLittleEndian && !BitConverter.IsLittleEndian)
                ArrayUtils.Reverse(aoInt);
            return BitConverter.ToInt32(aoInt, 0);
        }
        
        /// <summary>
        /// Sizes the result first as all element counts plus one delimiter between each pair: for
        /// {a,b} and {c} with delimiter {x} that is 3 + 1 = 4 slots, filled as a,b,x,c.
        /// </summary>
        public static T[] Join<T>(List<T[]> aoArrays, T[] aoDelimiter)
        {
            var liCount = 0;
            
            aoArrays.ForEach(x => liCount += x.Length);
            
            if (aoDelimiter != null)
                liCount += (aoArrays.Count - 1) * aoDelimiter.Length;

            var loResult = new T[liCount];
            var liPos = 0;

            foreach (var f in aoArrays)
            {
                foreach (var c in f)
                    loResult[liPos++] = c;

                // The position check keeps a delimiter from following the last array, since by
                // then liPos has reached liCount.
                if (aoDelimiter != null && liPos < liCount)
                {
                    foreach (var s in aoDelimiter)
                        loResult[liPos++] = s;
                }
            }

            return loResult;
        }

        /// <summary>
        /// Copies aiLength items starting at aiStartIndex, so GetRange(x, 2, 3) returns x[2], x[3],
        /// x[4]; indexes past the end throw.
        /// </summary>
        public static T[] GetRange<T>(T[] aoArray, int aiStartIndex, int aiLength)
        {
            var loElems = new T[aiLength];
            for (int i = 0; i < aiLength; i++)
            {
                loElems[i] = aoArray[i + aiStartIndex];
            }
            return loElems;
        }
    }
}
