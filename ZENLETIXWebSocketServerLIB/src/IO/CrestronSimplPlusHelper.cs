namespace ZENLETIX.SimplSharp.Library.IO.Utilities
{
    /// <summary>
    /// Converts between bool and the 1/0 ushort that the control program uses for digitals.
    /// </summary>
    public static class CrestronSimplPlusHelper
    {
        public static ushort ToCrestronBool(this bool Value)
        {
            return (ushort)(Value ? 1 : 0);
        }

        /// <summary>
        /// Any nonzero value is true.
        /// </summary>
        public static bool FromCrestronBool(this ushort Value)
        {
            return Value != 0;
        }
    }
}
