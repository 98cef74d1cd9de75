/*
 * Holds the state all Tracker members share: device, its properties, frame reader, frame writer
 * and syncer handle.
 */
using ObleVex.Base;

using ObleVex.Skeleton.Readers;

namespace ObleVex.Skeleton
{
  public partial class Tracker : FrameGenerator<SkeletonFrame>
  {
    Tracker() {}

    Device device;
    DeviceProperties properties;

    IReader<SkeletonFrame, SkeletonHeader> reader;
    IWriter<SkeletonFrame, SkeletonHeader> writer;

    ISynced<SkeletonHeader> syncer;
  }
}
