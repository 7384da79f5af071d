/*
 * Packs an object id and a signal index into one join, with the id in the upper bits and the index
 * in the low 12 bits. Object 3 with index 5 gives 12293, which unpacks back to both values.
 * Indexes above 4095 overlap the id bits.
 */
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using System;

namespace ZENLETIX.WebSocketServerLIB.Utlities
{
    public class JoinUtil
    {
        public static uint BuildJoin(ushort ObjectId, ushort Index)
        {
            return Convert.ToUInt32((ObjectId << 12) | Index);
        }

        public static ushort GetObjectId(uint Join)
        {
            return Convert.ToUInt16(Join >> 12);
        }

        public static ushort GetIndex(uint Join)
        {
            return Convert.ToUInt16(Join & 0xfff);
        }
    }
}
