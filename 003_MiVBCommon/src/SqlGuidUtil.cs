using System;
using System.Threading;

namespace MiVBCommon
{
    /// <summary>
    /// Makes ids that rise in the order SQL Server sorts uniqueidentifier values (its last six
    /// bytes weigh most), so rows inserted one after another stay in index order.
    /// </summary>
    public static class SqlGuidUtil
    {
        private static long lastStamp;

        public static Guid NewSequentialId()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            long stamp, last;
            do
            {
                // Ticks go in unless two ids would share one; then the next stamp up is taken.
                last = Interlocked.Read(ref lastStamp);
                stamp = Math.Max(DateTime.UtcNow.Ticks, last + 1);
            } while (Interlocked.CompareExchange(ref lastStamp, stamp, last) != last);

            var stampBytes = BitConverter.GetBytes(stamp);
            for (int i = 0; i < 6; i++)
            {
                // Big-endian into bytes 10-15 from the low six bytes of the stamp.
                bytes[15 - i] = stampBytes[i];
            }
            return new Guid(bytes);
        }
    }
}
