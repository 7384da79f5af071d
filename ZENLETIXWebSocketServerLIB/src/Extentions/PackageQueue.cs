/*
 * Gives a list a batch-removal operation that takes items from the front in order.
 */
using System;
using System.Collections.Generic;


namespace ZENLETIX.WebSocketServerLIB.Extentions
{
    public class PackageQueue<T> : List<T>
    {
        public List<T> DequeueMax(Int32 MaxCount)
        {
            List<T> ReturnVal = new List<T>();
            // With Count 5 and MaxCount 3, the first three are returned and two stay. When Count
            // equals MaxCount, the else branch runs and empties the list.
            if (this.Count > MaxCount)
            {
                ReturnVal.AddRange(this.GetRange(0, MaxCount));
                this.RemoveRange(0, MaxCount);
                return ReturnVal;
            }
            else
            {
                ReturnVal.AddRange(this);
                this.Clear();
                return ReturnVal;
            }

        }
    }
}
