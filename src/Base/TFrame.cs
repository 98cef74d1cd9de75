/*
 * Immutable pair of a timestamp and a byte payload, held by reference.
 */
namespace ObleVex.Base
{
  public struct TFrame
  {
    public readonly long Timestamp;
    public readonly byte[] Data;

    public TFrame(long timestamp, byte[] data)
    {
      Timestamp = timestamp;
      Data = data;
    }
  }
}
