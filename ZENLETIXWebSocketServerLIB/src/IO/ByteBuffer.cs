using System;
using System.Collections.Generic;
using ZENLETIX.SimplSharp.Library.IO.Utilities;

namespace ZENLETIX.SimplSharp.Library.IO.Common
{
    /// <summary>
    /// A growing byte store: data is appended at the end and removed from any position.
    /// </summary>
    public class ByteBuffer
    {
        private List<byte> bytes = new List<byte>();

        /// <summary>
        /// Appends the first Length bytes of Data.
        /// </summary>
        public void Append(byte[] Data, int Length)
        {
            bytes.AddRange(new ArraySegment<byte>(Data, 0, Length));
        }

        /// <summary>
        /// Position of the first occurrence of Text's UTF-8 bytes, or -1 when absent.
        /// </summary>
        public int IndexOf(string Text)
        {
            byte[] pattern = StringUtil.toByteArray(Text);
            for (int start = 0; start + pattern.Length <= bytes.Count; start++)
            {
                int i = 0;
                while (i < pattern.Length && bytes[start + i] == pattern[i]) i++;
                if (i == pattern.Length) return start;
            }
            return -1;
        }

        public override string ToString()
        {
            return StringUtil.toString(ToArray());
        }

        public byte[] ToArray()
        {
            return bytes.ToArray();
        }

        public int Length()
        {
            return bytes.Count;
        }

        public void Delete(int Start, int Count)
        {
            bytes.RemoveRange(Start, Count);
        }

        public void Clear()
        {
            bytes.Clear();
        }
    }
}
