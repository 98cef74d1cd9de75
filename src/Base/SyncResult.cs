/*
 * Immutable result that pairs a confidence with an advance, and can also carry synced timestamps.
 */
namespace ObleVex.Base {
  public struct SyncResult
  {
    public readonly float Confidence;
    public readonly float Advance;
    public readonly long[] SyncedTimestamps;

    public SyncResult(float confidence, float advance) {
      Confidence = confidence;
      Advance = advance;
      // The two-argument constructor leaves this null, so callers must null-check
      // SyncedTimestamps.
      SyncedTimestamps = null;
    }

    public SyncResult(float confidence, float advance, long[] syncedTimestamps) {
      Confidence = confidence;
      Advance = advance;
      SyncedTimestamps = syncedTimestamps;
    }
  }
}
