/*
 * Chooses which depth streams should advance to their next frame so that the set of depth
 * timestamps sits as close together as possible. MasterReport records each stream's last and next
 * depth time. Sync then scores every mix of last and next times that advances at least one stream,
 * picks the mix with the smallest max minus min spread, and remembers which streams advanced.
 * MasterQuery shifts a stream's header by its offset and accepts it only if that stream advanced
 * in the chosen mix or its stored last time is 0, as after Resync.
 */
using System;
using System.Linq;
using ObleVex.Base;
using ObleVex.Scan;

namespace ObleVex.Sync.Syncers
{
    internal sealed class MinForward : ISyncer<PayloadHeader>
    {
        /// <summary>
        /// One row per mix of last and next times: 2^n − 1 rows for n streams, each n long; the
        /// all-last mix is never a row.
        /// </summary>
        private readonly long[][] candidates;
        private readonly long[] offsets;
        private readonly long[] latest;
        private readonly long[] incoming;
        private readonly int[] range, masks;

        /// <summary>
        /// Per stream, whether it took its next time in the mix Sync last picked; starts all false.
        /// </summary>
        private bool[] success;

        private TimeSpan max, min;

        public MinForward(long[] offsets)
        {
            this.offsets = offsets;
            latest = new long[this.offsets.Length];
            success = new bool[this.offsets.Length];
            incoming = new long[this.offsets.Length];

            // All bitmasks 0..2^n−1; for five or more streams Sync skips mask 0 and uses each
            // other mask as the set of streams that advance.
            masks = Enumerable.Range(0, 1 << this.offsets.Length).ToArray();
            range = Enumerable.Range(0, this.offsets.Length).ToArray();

            candidates = new long[(int)Math.Pow(2, this.offsets.Length) - 1][];

            for (var i = 0; i < candidates.Length; i++)
            {
                candidates[i] = new long[this.offsets.Length];
            }
        }
        /// <summary>
        /// We receive as input for a particular master, its associated next header.
        /// We return true if nothing was reported for its id yet or its id was part of the past solution.
        /// We make the applied offset part of the returned header.
        /// </summary>

        public bool MasterQuery(int id, ref PayloadHeader next)
        {
            // Subtracts this stream's offset from both timestamps to put every stream on a common
            // base; the caller sees the shifted header through ref.
            next = new PayloadHeader(next.FrameIndex, next.ColorTimestamp - offsets[id], next.DepthTimestamp - offsets[id]);
            // Before any Sync, success is all false, so only streams whose latest is still 0 are
            // accepted.
            return latest[id] == 0 || success[id];
        }

        public bool SlaveQuery(int id, PayloadHeader next)
        {
            return false;
        }

        public void MasterReport(int id, PayloadHeader last, PayloadHeader next)
        {
            // Only depth timestamps take part in the choice; color times are ignored.
            latest[id] = last.DepthTimestamp;
            incoming[id] = next.DepthTimestamp;
        }

        public void SlaveReport(int id, PayloadHeader last)
        {
        }

        public SyncResult Sync()
        {
            for (var j = 0; j < offsets.Length; j++)
            {
                // Row 0 advances every stream; because First picks the lowest index on a tie, this
                // mix wins any tie.
                candidates[0][j] = incoming[j];
            }
            var len = candidates.GetLength(0);

            // Rows 1..n each hold back exactly one stream: row i keeps stream i−1 at its last
            // time.
            for (var i = 1; i < offsets.Length + 1; i++)
            {
                for (var j = 0; j < offsets.Length; j++)
                {
                    candidates[i][j] = (i-1) == j ? latest[j] : incoming[j];
                }
            }
            
            /// in the case where we have three or more kinects
            if(len > 3)
            {
                // Rows n+1..2n each advance exactly one stream; with three streams this fills all
                // 7 rows.
                for (var i = 1 + offsets.Length; i < 1 + offsets.Length*2; i++)
                {
                    for (var j = 0; j < offsets.Length; j++)
                    {
                        candidates[i][j] = (i - 1 - offsets.Length) == j ? incoming[j] : latest[j];
                    }
                }
            }

            // Four streams give 15 rows; rows 9 to 14 are the six mixes that advance exactly two
            // streams.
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
            else if (len > 15)
            {
                // Five or more streams: every row is rewritten from masks 1..2^n−1, copying all
                // last times and then advancing the masked streams, so mask 5 advances streams 0
                // and 2.
                var index = 0;
                foreach (var advancing in masks.Select((m) => range.Where(n => ((m & (1 << n))) != 0)).Skip(1))
                {
                    Array.Copy(latest, candidates[index], latest.Length);
                    foreach (var n in advancing)
                    {
                        candidates[index][n] = incoming[n];
                    }
                    index++;
                }
            }

            // Example with two streams, times in ms: latest {100,120} and incoming {133,153} give
            // rows {133,153}, {100,153} and {133,120} with spreads 20, 53 and 13, so row 2 wins
            // and only stream 0 advances.
            var deltatime = candidates.Select(candidate => candidate.Max() - candidate.Min()).ToArray();
            var mindt = deltatime.Min();
            var result = deltatime.Select((dt, i) => new { Index = i, Delta = dt }).First(dt => dt.Delta.Equals(mindt));
            // Compares values, so a stream whose last and next times are equal counts as advancing
            // either way; success also gives the result's share of advancing streams, 1 of 2
            // giving 0.5.
            success = candidates[result.Index].Select((candidate, i) => candidate == incoming[i]).ToArray();
            max = new TimeSpan(latest.Max());
            min = new TimeSpan(latest.Min());

            // The spread in milliseconds over 33.3 ms, one frame at 30 fps.
            return new SyncResult(
                    (float)new TimeSpan(mindt).TotalMilliseconds / 33.3f,
                    success.Aggregate(0f, (seed, flag) => seed += flag ? 1f : 0f) / success.Length,
                    candidates[result.Index]);
        }

        /// <summary>
        /// Clears only the last times, so MasterQuery accepts every stream until it reports again;
        /// incoming and success keep their values.
        /// </summary>
        public void Resync()
        {
            for (var i = 0; i < latest.Length; i++)
            {
                latest[i] = 0;
            }
        }

    }
}
