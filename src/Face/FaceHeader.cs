/*
 * Immutable header that holds only a frame timestamp, visible within this assembly.
 */
namespace ObleVex.Face
{
  internal struct FaceHeader
  {
    internal readonly long Timestamp;

    public FaceHeader(long timestamp)
    {
      Timestamp = timestamp;
    }
  }
}
