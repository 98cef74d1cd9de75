/*
 * Carries one frame's timestamp, in ticks, for peeking without reading the frame.
 */
namespace ObleVex.Skeleton
{
  internal struct SkeletonHeader
  {
    internal readonly long Timestamp;

    public SkeletonHeader(long timestamp)
    {
      Timestamp = timestamp;
    }
  }
}
