/*
 * Keeps several skeleton streams in step. Each tracker reports the timestamp it left and the one
 * it read. Sync tries combinations in which every stream takes one of the two, keeps the tightest,
 * and records which streams moved forward in it. A stream may then advance only if it moved
 * forward there or has nothing reported yet, and every queried header is shifted by the stream's
 * offset.
 */
using System;
using System.Linq;
using ObleVex.Base;
using ObleVex.Skeleton;

namespace ObleVex.Sync.Syncers
{
  internal sealed class SkeletonMinForward : ISyncer<SkeletonHeader> 
  {
    #region Public
    /// <summary>
    /// offsets is indexed by stream ID and its length fixes the stream count. There are 2^n - 1
    /// candidate rows, one per non-empty set of advancing streams.
    /// </summary>
    internal SkeletonMinForward(long[] offsets)
    {
      this.offsets = offsets;

      latest = new long[this.offsets.Length];
      success = new bool[this.offsets.Length];
      incoming = new long[this.offsets.Length];

      candidates = new long[(1 << this.offsets.Length) - 1][];
      for (var id = 0; id < candidates.Length; id++) 
      {
        candidates[id] = new long[this.offsets.Length];
      }
    }
    #endregion

    #region ISyncer<Skeleton>
    /// <summary>
    /// next is shifted before the test, and it stays shifted even when the query is refused. latest
    /// holds the shifted timestamps the tracker reported, so the comparison uses the same timebase.
    /// </summary>
    public bool MasterQuery(int id, ref SkeletonHeader next) 
    {
      next = new SkeletonHeader(next.Timestamp - offsets[id]); 
      return  // if this is the last frame then there is no next one and we should not be stucked
                  // on that slave.
              (latest[id] != next.Timestamp) &&
              ( // If is the first frame then we can sync to all the trackers starting 
                // at the same point, even when the timestamp is smaller.
                latest[id] == 0  
                ||
                // If any slave is lagging behind same as I am then I can sync regardless so all streams 
                // can be in the same interval.
                success[id]         
              );
    }

    public bool SlaveQuery(int id, SkeletonHeader next) 
    {
      return false;
    }

    public void MasterReport(int id, SkeletonHeader last, SkeletonHeader next) 
    {
      latest[id] = last.Timestamp;
      incoming[id] = next.Timestamp;
    }

    public void SlaveReport(int id, SkeletonHeader last) {}

    /// <summary>
    /// Example with two streams, in ms: latest [100, 120], incoming [133, 153]. The rows are [133,
    /// 153] with spread 20, [100, 153] with spread 53 and [133, 120] with spread 13. Row 2 wins, so
    /// stream 0 advances and stream 1 is refused on its next query. The first value is 13 / 33.3,
    /// about 0.39.
    /// </summary>
    public SyncResult Sync() 
    {
     for (int i = 0; i < offsets.Length; i++)
       candidates[0][i] = incoming[i];

     var total = candidates.GetLength(0);

     for (int i = 1; i < offsets.Length + 1; i++)
       for (int j = 0; j < offsets.Length; j++)
         candidates[i][j] = ((i - 1) == j) ? latest[j] : incoming[j];

     // Only with more than two streams, that is seven or fifteen rows, are rows n+1..2n filled,
     // each letting exactly one stream advance.
     if (total > 3)
       for (int i = 1 + offsets.Length; i < 1 + offsets.Length * 2; i++)
         for (int j = 0; j < offsets.Length; j++)
           candidates[i][j] = ((i - 1 - offsets.Length) == j) ? incoming[j] : latest[j];

      // With four streams, the remaining six rows let each pair of streams advance while the other
      // two hold.
      if (total == 15)
      {
        candidates[1 + offsets.Length + offsets.Length][0] = incoming[0];
        candidates[1 + offsets.Length + offsets.Length][1] = incoming[1];
        candidates[1 + offsets.Length + offsets.Length][2] = latest[2];
        candidates[1 + offsets.Length + offsets.Length][3] = latest[3];
        candidates[1 + offsets.Length + offsets.Length + 1][0] = incoming[0];
        candidates[1 + offsets.Length + offsets.Length + 1][1] = latest[1];
        candidates[1 + offsets.Length + offsets.Length + 1][2] = incoming[2];
        candidates[1 + offsets.Length + offsets.Length + 1][3] = latest[3];
        candidates[1 + offsets.Length + offsets.Length + 2][0] = incoming[0];
        candidates[1 + offsets.Length + offsets.Length + 2][1] = latest[1];
        candidates[1 + offsets.Length + offsets.Length + 2][2] = latest[2];
        candidates[1 + offsets.Length + offsets.Length + 2][3] = incoming[3];
        candidates[1 + offsets.Length + offsets.Length + 3][0] = latest[0];
        candidates[1 + offsets.Length + offsets.Length + 3][1] = latest[1];
        candidates[1 + offsets.Length + offsets.Length + 3][2] = incoming[2];
        candidates[1 + offsets.Length + offsets.Length + 3][3] = incoming[3];
        candidates[1 + offsets.Length + offsets.Length + 4][0] = latest[0];
        candidates[1 + offsets.Length + offsets.Length + 4][1] = incoming[1];
        candidates[1 + offsets.Length + offsets.Length + 4][2] = incoming[2];
        candidates[1 + offsets.Length + offsets.Length + 4][3] = latest[3];
        candidates[1 + offsets.Length + offsets.Length + 5][0] = latest[0];
        candidates[1 + offsets.Length + offsets.Length + 5][1] = incoming[1];
        candidates[1 + offsets.Length + offsets.Length + 5][2] = latest[2];
        candidates[1 + offsets.Length + offsets.Length + 5][3] = incoming[3];
      }

      var spreads = candidates.Select(candidate => candidate.Max() - candidate.Min()).ToArray();
      var mindt = spreads.Min();
      // Ties resolve to the first row, so when all streams advancing is as tight as any other
      // choice, all of them advance.
      var minIndex = spreads.Select((dt, i) => new { Delta = dt, Index = i }).First(dt => dt.Delta == mindt).Index;
      // A stream whose latest equals its incoming counts as advancing in any row.
      success = candidates[minIndex].Select((candidate, i) => candidate == incoming[i]).ToArray();

      max = TimeSpan.FromTicks(latest.Max());
      min = TimeSpan.FromTicks(latest.Min());

     // The spread in milliseconds divided by 33.3, and the share of advancing streams, 1 of 2 in
     // the example, giving 0.5.
     return new SyncResult((float)TimeSpan.FromTicks(mindt).TotalMilliseconds/33.3f, success.Aggregate(0f, (seed, flag) => seed += (flag) ? 1 : 0)/success.Length, candidates[minIndex]);
    }

    /// <summary>
    /// Clearing latest makes each stream's next query pass the first-frame test; success keeps its
    /// values.
    /// </summary>
    public void Resync() 
    {
      for (int i = 0; i < latest.Length; i++)
        latest[i] = 0;
    }
    #endregion

    #region props
    long[][] candidates;
    long[] incoming;
    long[] offsets;
    long[] latest;
    bool[] success;
    TimeSpan max;
    TimeSpan min;
    #endregion
  }
}
