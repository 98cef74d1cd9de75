using System;
using System.Linq;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton
{
  /// <summary>
  /// The skeletons tracked at one moment, with the floor clip plane.
  /// </summary>
  public struct SkeletonFrame
  {
    public readonly int Index;

    public readonly TimeSpan RelativeTime;

    public readonly Skeleton[] Skeletons;

    public readonly int UserCount;

    public readonly K2.Vector4 Floor;

    /// <summary>
    /// Constructs a frame from the tracked bodies of a sensor frame.
    /// </summary>
    public SkeletonFrame(int index, K2.Body[] tracked, K2.Vector4 floor, TimeSpan relativeTime)
      : this(index, tracked.Select(body => new Skeleton(body)).ToArray(), new[] { floor.X, floor.Y, floor.Z, floor.W }, relativeTime.Ticks)
    {
    }

    /// <summary>
    /// Constructs a frame from skeletons and the floor plane as X, Y, Z and W.
    /// </summary>
    public SkeletonFrame(int index, Skeleton[] skeletons, float[] floor, long ticks)
    {
      Index = index;
      RelativeTime = new TimeSpan(ticks);
      Skeletons = skeletons;
      UserCount = skeletons.Length;
      Floor = new K2.Vector4 { X = floor[0], Y = floor[1], Z = floor[2], W = floor[3] };
    }
  }

  /// <summary>
  /// One skeleton frame of each tracker in a group, with their synchronization.
  /// </summary>
  public struct GroupSkeletonFrame
  {
    /// <summary>
    /// The smallest index of the frames.
    /// </summary>
    public readonly int Index;

    public readonly Base.SyncResult Sync;

    public readonly SkeletonFrame[] Frames;

    public GroupSkeletonFrame(Base.SyncResult sync, SkeletonFrame[] frames)
    {
      Sync = sync;
      Frames = frames;
      // With no frames the index falls back to zero rather than throwing from Min.
      Index = frames.Any() ? frames.Min(frame => frame.Index) : 0;
    }
  }
}
