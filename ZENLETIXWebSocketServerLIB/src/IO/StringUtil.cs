using System.Text;

namespace ZENLETIX.SimplSharp.Library.IO.Utilities
{
    /// <summary>
    /// Text helpers; bytes are read and written as UTF-8.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Returns the text between the first Start and the next End after it, or null when either
        /// is missing.
        /// </summary>
        public static string getBoundString(string Text, string Start, string End)
        {
            int begin = Text.IndexOf(Start);
            if (begin < 0) return null;
            begin += Start.Length;

            int end = Text.IndexOf(End, begin);
            if (end < 0) return null;

            return Text.Substring(begin, end - begin);
        }

        public static string toString(byte[] Data)
        {
            return Encoding.UTF8.GetString(Data);
        }

        public static byte[] toByteArray(string Text)
        {
            return Encoding.UTF8.GetBytes(Text);
        }
    }
}
