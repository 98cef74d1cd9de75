/*
 * Aligns several face streams by deciding, after each round, which streams may advance. Each
 * stream reports the timestamp it left and the one it just read. Sync tries combinations of those,
 * keeps the one with the smallest spread and marks which streams advanced in it. MasterQuery then
 * lets a stream move only if it advanced there or has not reported yet, and it subtracts the
 * stream's offset from the header.
 */
using System;
using System.Linq;
using ObleVex.Base;

using ObleVex.Face;

namespace ObleVex.Sync.Syncers
{
  internal sealed class FaceMinForward : ISyncer<FaceHeader> 
  {
    /// <summary>
    /// There is one candidate per non-empty set of advancing streams, giving 2^n - 1 arrays: 3 for
    /// two streams, 7 for three, 15 for four.
    /// </summary>
    public FaceMinForward(long[] offsets) 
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

    #region ISyncer<Face>
    /// <summary>
    /// A latest of 0 means nothing was reported since construction or Resync, and a real timestamp
    /// of 0 counts the same. On refusal next keeps its unshifted timestamp.
    /// </summary>
    public bool MasterQuery(int id, ref FaceHeader next)
    {
      if (latest[id] == 0) 
      { 
        next = new FaceHeader(next.Timestamp - offsets[id]);
        return true; 
      }
      else if (success[id])
      {
        next = new FaceHeader(next.Timestamp - offsets[id]);
        return true;
      }
      return false;
    }

    public bool SlaveQuery(int id, FaceHeader next)
    {
      return false;
    }

    /// <summary>
    /// last becomes latest and next becomes incoming in this stream's slot, and Sync reads both.
    /// </summary>
    public void MasterReport(int id, FaceHeader last, FaceHeader next)
    {
      latest[id] = last.Timestamp;
      incoming[id] = next.Timestamp;
    }

    public void SlaveReport(int id, FaceHeader last)
    {}

    public SyncResult Sync()
    {
      for (int i = 0; i < offsets.Length; i++)
        candidates[0][i] = incoming[i];
      var total = candidates.GetLength(0);
      // Rows 1..n each hold back exactly one stream at its latest timestamp.
      for (int i = 1; i < offsets.Length + 1; i++)
        for (int j = 0; j < offsets.Length; j++)
          candidates[i][j] = ((i - 1) == j) ? latest[j] : incoming[j];
      // From three streams on, rows n+1..2n each let exactly one stream advance; with three
      // streams this fills all seven rows.
      if (total > 3)
        for (int i = 1 + offsets.Length; i < 1 + offsets.Length * 2; i++)
          for (int j = 0; j < offsets.Length; j++)
            candidates[i][j] = ((i - 1 - offsets.Length) == j) ? incoming[j] : latest[j];

      // Fifteen rows means four streams; these six rows cover every pair of advancing streams.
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
      // The first smallest spread wins, so ties go to the lowest row, and row 0, where all streams
      // advance, is preferred.
      var minIndex = spreads.Select((dt, i) => new { Delta = dt, Index = i }).First(dt => dt.Delta == mindt).Index;
      // A stream counts as advancing when the chosen row holds its incoming timestamp, which is
      // also true when latest equals incoming.
      success = candidates[minIndex].Select((candidate, i) => candidate == incoming[i]).ToArray();

      max = TimeSpan.FromTicks(latest.Max());
      min = TimeSpan.FromTicks(latest.Min());

      // The spread in milliseconds divided by 33.3: 50 ms gives about 1.5. The share of advancing
      // streams: 2 of 4 gives 0.5.
      return new SyncResult((float)TimeSpan.FromTicks(mindt).TotalMilliseconds / 33.3f, success.Aggregate(0f, (seed, flag) => seed += (flag) ? 1 : 0) / success.Length, candidates[minIndex]);
    }

    /// <summary>
    /// Zeroing latest sends every stream through the first-frame branch of MasterQuery; success is
    /// left as it was.
    /// </summary>
    public void Resync()
    {
      for (int i = 0; i < latest.Length; i++)
        latest[i] = 0;
    }
    #endregion

    #region props
    long[][] candidates;
    long[] offsets;
    long[] latest;
    long[] incoming;
    bool[] success;
    TimeSpan max;
    TimeSpan min;
    #endregion
  }
}
