/*
 * Accepts a stream's next frame once that stream has reported only if its offset-corrected depth
 * time is under a window past the newest time seen at the last Sync, and logs each step.
 * MasterReport stores each stream's offset-corrected last header. Sync updates the newest and
 * oldest stored times, sizes the next window from how far the newest time moved, and returns the
 * spread scaled by 50 ms.
 */
using System;
using System.Linq;
using ObleVex.Base;
using ObleVex.Scan;

namespace ObleVex.Sync.Syncers
{
    internal sealed class Virtual : ISyncer<PayloadHeader>
    {
        private readonly PayloadHeader[] headers;
        private readonly long[] offsets;

        private TimeSpan min, max;
        /// <summary>
        /// Acceptance window in ms, set by Sync; it is 0 until the first Sync.
        /// </summary>
        private long diff;

        internal Virtual(long[] offsets)
        {
            headers = new PayloadHeader[offsets.Length];
            this.offsets = offsets;

            min = new TimeSpan(this.offsets.Min());

            foreach (var offset in this.offsets)
            {
                Console.WriteLine(new TimeSpan(offset).ToString() + " " + offset);
            }

            Console.WriteLine("\t\t\t\t\t\t\t--------");
        }

        public bool MasterQuery(int id, ref PayloadHeader next)
        {
            var t = new TimeSpan(next.DepthTimestamp - offsets[id]);
            // Until the first Sync, max and diff are zero, so a stream that has already reported
            // is accepted only if its corrected time is negative.
            var dt_max = t - max;

            // The whole gap counts, so a gap of 1.005 s compares as 1005 ms.
            var withinWindow = dt_max.TotalMilliseconds < diff;

            Console.WriteLine("QUERY  Kinect\t" + id + " " + withinWindow + "\tnext t = " + t + " dt_max = " + dt_max);

            // A stored depth time of 0 means no report yet, so such a stream is always accepted.
            return headers[id].DepthTimestamp != 0 ? withinWindow : true;
        }

        public bool SlaveQuery(int id, PayloadHeader next)
        {
            
            return true;
        }

        public void MasterReport(int id, PayloadHeader last, PayloadHeader next)
        {
            var t = new TimeSpan(last.DepthTimestamp - offsets[id]);
            var hdr = new TimeSpan(headers[id].DepthTimestamp);
            // On a stream's first report the stored time is 0, so the printed interval is the
            // whole corrected timestamp.
            var dt = t - hdr;

            Console.WriteLine("REPORT Kinect\t" + id + "\t\t\t\t\t grab DT = " + dt);

            headers[id] = new PayloadHeader(last.FrameIndex, last.ColorTimestamp - offsets[id], last.DepthTimestamp - offsets[id]);
        }

        public void SlaveReport(int id, PayloadHeader last)
        {
        }

        public SyncResult Sync()
        {
            var oldmax = max;
            max = new TimeSpan(headers.Max(header => header.DepthTimestamp));
            var step = max - oldmax;

            // A 15 ms step gives a 40 ms window, and a step of 30 ms or more falls back to 20.
            diff = step.TotalMilliseconds < 10 ? 20 : step.TotalMilliseconds < 20 ? 40 : step.TotalMilliseconds < 30 ? 60 : 20;
            min = new TimeSpan(headers.Min(header => header.DepthTimestamp));

            var avg = new TimeSpan(headers.Aggregate(0L, (seed, time) => seed += time.DepthTimestamp) / headers.Length);
            Console.WriteLine("step = " + ((max - oldmax)) +" diff = " + diff +" avg = " + avg);
            Console.WriteLine("\t\t\t\t\t max = " + max + " min = " + min);
            Console.WriteLine("\t\t minmax = " + ((max - min).Milliseconds));
            Console.WriteLine();
            // Spread over 50 ms: a 25 ms gap between newest and oldest gives 0.5.
            return new SyncResult((float)(max - min).TotalMilliseconds / 50f, 1f);
        }

        public void Resync()
        {
        }
    }
}
