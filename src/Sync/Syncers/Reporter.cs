/*
 * Diagnostic syncer that never holds a stream back. It prints each query's offset-corrected depth
 * time and records each stream's last corrected depth time. On Sync it prints their maximum,
 * minimum and difference, and returns a fixed result.
 */
using System;
using System.Linq;
using ObleVex.Base;
using ObleVex.Scan;

namespace ObleVex.Sync.Syncers
{
    internal sealed class Reporter : ISyncer<PayloadHeader>
    {
        private readonly long[] offsets;
        private readonly long[] headers;

        public Reporter(long[] offsets)
        {
            this.offsets = offsets;

            headers = new long[this.offsets.Length];
        }

        public bool MasterQuery(int id, ref PayloadHeader next)
        {
            var t = new TimeSpan(next.DepthTimestamp - offsets[id]);
            // Prints only the seconds and milliseconds components, so 61.25 s appears as 1 and
            // 250.
            Console.WriteLine(id + "\t" + t.Seconds + "\t" + t.Milliseconds);
            return true;
        }

        public bool SlaveQuery(int id, PayloadHeader next)
        {
            return true;
        }

        public void MasterReport(int id, PayloadHeader last, PayloadHeader next)
        {
            headers[id] = last.DepthTimestamp - offsets[id];
        }

        public void SlaveReport(int id, PayloadHeader last)
        {
        }

        public SyncResult Sync()
        {
            
            var max = new TimeSpan(headers.Max());
            var min = new TimeSpan(headers.Min());
            // The printed diff is the milliseconds component of the spread, so a 1.25 s spread
            // prints 250.
            Console.WriteLine("max = " + max + " min = " + min + " diff = " + (max - min).Milliseconds);
           
            return new SyncResult(0.0f, 1.0f);
        }

        public void Resync()
        {
            Console.Write("----------     Resync   ------------");
        }
    }
}
