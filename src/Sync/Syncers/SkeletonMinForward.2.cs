using System;
using System.Linq;
using ObleVex.Base;
using ObleVex.Skeleton;

namespace ObleVex.Sync.Syncers
{
    /// <summary>
    /// Picks, each round, the mix of last and newly grabbed skeleton timestamps with the smallest
    /// spread, and lets only the cameras whose new frame was chosen advance.
    /// </summary>
    internal sealed class SkeletonMinForward : ISyncer<SkeletonHeader>
    {
        private readonly long[][] candidates;
        private readonly long[] offsets;
        private readonly long[] latest;
        private readonly long[] incoming;

        private bool[] success;

        private TimeSpan max, min;

        public SkeletonMinForward(long[] offsets)
        {
            this.offsets = offsets;
            latest = new long[this.offsets.Length];
            success = new bool[this.offsets.Length];
            incoming = new long[this.offsets.Length];

            // One candidate row per non-empty subset of cameras, 2^n - 1 rows; with 4 cameras that
            // is 15.
            candidates = new long[(1 << this.offsets.Length) - 1][];

            for (var i = 0; i < candidates.Length; i++)
            {
                candidates[i] = new long[this.offsets.Length]; // initialized all to  zero
            }
        }

        public bool MasterQuery(int id, ref SkeletonHeader next)
        {
            // The per-camera offset is subtracted here, so every timestamp stored later is already
            // on the shared time base.
            next = new SkeletonHeader(next.Timestamp - offsets[id]);
            // A zero latest means nothing was reported since construction or Resync, so the camera
            // must grab to get started.
            return latest[id] == 0 || success[id];
        }

        public bool SlaveQuery(int id, SkeletonHeader next)
        {
            // Slaves are never allowed to advance under this syncer.
            return false;
        }


        public void MasterReport(int id, SkeletonHeader last, SkeletonHeader next)
        {
            latest[id] = last.Timestamp;
            incoming[id] = next.Timestamp;
        }

        public void SlaveReport(int id, SkeletonHeader last)
        {
        }

        /// <summary>
        /// Zeroing latest makes every MasterQuery return true on the next round.
        /// </summary>
        public void Resync()
        {
            for (var i = 0; i < latest.Length; i++)
            {
                latest[i] = 0;
            }
            
        }

        public SyncResult Sync()
        {
            for (var j = 0; j < offsets.Length; j++)
            {
                // Row 0 takes every camera's new frame.
                candidates[0][j] = incoming[j];
            }
            var len = candidates.GetLength(0);

            // Rows 1..n keep one camera on its last frame and advance all the others.
            for (var i = 1; i < offsets.Length + 1; i++)
            {
                for (var j = 0; j < offsets.Length; j++)
                {
                    candidates[i][j] = (i - 1) == j ? latest[j] : incoming[j];
                }
            }

            // Rows n+1..2n advance exactly one camera; with 2 cameras there are only 3 rows and
            // these would overrun.
            if (len > 3)
            {
                for (var i = 1 + offsets.Length; i < 1 + offsets.Length * 2; i++)
                {
                    for (var j = 0; j < offsets.Length; j++)
                    {
                        candidates[i][j] = (i - 1 - offsets.Length) == j ? incoming[j] : latest[j];
                    }
                }
            }

            // The six rows that advance exactly two of four cameras, filled by hand; other counts
            // above four leave rows zeroed.
            if (len == 15)
            {
                candidates[9][0] = incoming[0];
                candidates[9][1] = incoming[1];
                candidates[9][2] = latest[2];
                candidates[9][3] = latest[3];

                candidates[10][0] = incoming[0];
                candidates[10][1] = latest[1];
                candidates[10][2] = incoming[2];
                candidates[10][3] = latest[3];

                candidates[11][0] = incoming[0];
                candidates[11][1] = latest[1];
                candidates[11][2] = latest[2];
                candidates[11][3] = incoming[3];

                candidates[12][0] = latest[0];
                candidates[12][1] = latest[1];
                candidates[12][2] = incoming[2];
                candidates[12][3] = incoming[3];

                candidates[13][0] = latest[0];
                candidates[13][1] = incoming[1];
                candidates[13][2] = incoming[2];
                candidates[13][3] = latest[3];

                candidates[14][0] = latest[0];
                candidates[14][1] = incoming[1];
                candidates[14][2] = latest[2];
                candidates[14][3] = incoming[3];
            }

            var deltatime = candidates.Select(candidate => candidate.Max() - candidate.Min()).ToArray();
            var mindt = deltatime.Min();
            // Ties go to the lowest row, so "all advance" wins when spreads are equal.
            var result = deltatime.Select((dt, i) => new { Index = i, Delta = dt }).First(dt => dt.Delta.Equals(mindt));
            // A camera counts as advancing when its chosen value equals its incoming one, which
            // also holds if last and incoming are equal.
            success = candidates[result.Index].Select((candidate, i) => candidate == incoming[i]).ToArray();
            max = new TimeSpan(latest.Max());
            min = new TimeSpan(latest.Min());

            // Milliseconds is only the ms component of the spread, so 1.05 s gives 50 / 33.3,
            // about 1.5, not 31.5.
            return new SyncResult(
                    new TimeSpan(mindt).Milliseconds / 33.3f,
                    success.Aggregate(0f, (seed, flag) => seed += flag ? 1f : 0f) / success.Length,
                    candidates[result.Index]);
        }

    }
}
