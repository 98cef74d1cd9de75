using System;

namespace ObleVex.Base
{
  public struct SynchronizationInfo
  {
    /// <summary>
    /// Eight bytes, one Int64 timestamp.
    /// </summary>
    public const int SizeOf = 8;      // the size of this structure for binary read and write operations

    // we keep track of Kinect 2 timestamps in relative time format actually
    public readonly long Timestamp;

    // we keep track of a standard buffer
    internal readonly byte[] Bytes;

    public SynchronizationInfo(long timestamp)
    {
      Bytes = new byte[SizeOf];   // preallocate memory
      Timestamp = timestamp;
      var bytes = BitConverter.GetBytes(timestamp);
      // The timestamp bytes use machine byte order, the same order the byte-array constructor
      // reads them back in.
      Buffer.BlockCopy(bytes, 0, Bytes, 0, bytes.Length);
    }

    internal SynchronizationInfo(byte[] buffer)
    {
      // The buffer is kept as given, not copied, and it must hold at least eight bytes.
      Bytes = buffer ;
      Timestamp = BitConverter.ToInt64(buffer, 0);
    }

    // implicit conversion operators
    public static implicit operator SynchronizationInfo(long timestamp)
    {
      return new SynchronizationInfo(timestamp);
    }

    public static implicit operator long(SynchronizationInfo info)
    {
      return info.Timestamp;
    }
  }
}
