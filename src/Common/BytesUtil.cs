/*
 * Extension helpers that search a bounded window of a list for one element or a sequence, copy a
 * sub-range into a new array, and convert bytes to and from uppercase hex text or eight-digit
 * binary text. The string converters without a separator pass an empty one to their separator
 * overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PritaLia.Common
{
    public static class BytesUtil
    {

        /// <summary>
        /// Scans indexes pos through pos + length - 1 and returns the absolute index of the first
        /// equal element, or -1; pos + length must not exceed the list's count.
        /// </summary>
        public static int IndexOf<T>(this IList<T> source, T target, int pos,  int length) where T : IEquatable<T>
        {
            for (int i = pos; i < pos + length; i++)
            {
                if (source[i].Equals(target)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the absolute start index of the first full match inside the window, or -1; an
        /// empty target matches at pos.
        /// </summary>
        public static int IndexOf<T>(this IList<T> source, T[] target, int pos, int length) where T : IEquatable<T>
        {
            // Every start whose match still fits in the window is tried, including one that ends at
            // its last element. Example: pos 0, length 4, target of 2 tries starts 0, 1 and 2.
            for (int i = pos; i + target.Length <= pos + length; i++)
            {
                // Stays true only while each target element matches; the first mismatch breaks out
                // and moves on to the next start.
                bool flag = true;
                for (int j = 0; j < target.Length; j++)
                {
                    if (!source[i + j].Equals(target[j]))
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return i;
                }
            }
            return -1;
        }

        public static T[] CloneRange<T>(this IList<T> source, int offset, int length)
        {
            // Arrays are copied with Array.Copy; any other IList is copied element by element
            // through its indexer.
            var array = source as T[];
            if (array != null)
            {
                var tmp = new T[length];
                Array.Copy(array, offset, tmp, 0, length);
                return tmp;
            }
            else
            {
                var tmp = new T[length];
                for (int i = 0; i < length; i++)
                {
                    tmp[i] = source[offset + i];
                }
                return tmp;
            }
        }

        /// <summary>
        /// byte[]转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            return ToHexString(bytes, "");
        }
        /// <summary>
        /// byte[]转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="separator">每个字节的分隔符</param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes,string separator)
        {
            string hexString = string.Empty;
            // A null array yields an empty string rather than null.
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // The separator follows every byte, including the last, so {0x0A, 0xFF} with
                    // "-" gives "0A-FF-".
                    strB.Append(bytes[i].ToString("X2") + separator);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }
        public static byte[] FromHexString(this string hexString)
        {
            // Spaces are removed and letters uppercased first, so "0a 1B" becomes "0A1B" and
            // parses to {0x0A, 0x1B}.
            hexString = hexString.Replace(" ", "");
            hexString = hexString.ToUpper();
            // Each byte needs two digits, so an odd count such as "ABC" returns null.
            if (hexString.Length % 2 != 0) return null;
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length / 2; i++)
            {
                string tmpStr = hexString.Substring(i * 2, 2);
                // A chunk with any non-hex character makes the whole result null rather than a
                // partial array.
                if (Regex.IsMatch(tmpStr, @"[A-F0-9]{2}"))
                    returnBytes[i] = Convert.ToByte(tmpStr, 16);
                else return null;
            }
            return returnBytes;
        }

        /// <summary>
        /// byte[]转2进制字符串
        /// 一个字节用8位二进制数表示
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToBitString(this byte[] bytes)
        {
            return ToBitString(bytes, "");
        }
        /// <summary>
        /// byte[]转2进制字符串
        /// 一个字节用8位二进制数表示
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="separator">每个字节的分隔符</param>
        /// <returns></returns>
        public static string ToBitString(this byte[] bytes,string separator)
        {
            string bitString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Convert.ToString drops leading zeros, so padding keeps each byte at eight
                    // digits: 5 becomes "00000101".
                    strB.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0') + separator);
                }
                bitString = strB.ToString();
            }
            return bitString;
        }
    }
}
