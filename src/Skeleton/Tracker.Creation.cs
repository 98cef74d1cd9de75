using System;
using System.IO;
using System.Windows.Media;

using FileHelpers;
using System.Linq;
using ObleVex.Base;
using ObleVex.Commands;

using ObleVex.Skeleton.Readers;
using ObleVex.Skeleton.Sklxt;

namespace ObleVex.Skeleton
{
  public sealed partial class Tracker : FrameGenerator<SkeletonFrame>, 
    IPlayer, IRecorder, IDisposable
  {
    /// <summary>
    /// Trackers are only built here; each factory method leaves its out tracker null when it
    /// returns false. Types other than those handled also return false.
    /// </summary>
    public static class Factory
    {
      /// <summary>
      /// Creates a new tracker.
      /// </summary>
      /// <param name="creation">Creation parameters.</param>
      /// <returns>If the tracker was created or not.</returns>
      public static bool Create(CreationParameters creation, out Tracker tracker)
      {
        var created = false;
        tracker = null;
        switch (creation.Type)
        {
          case TrackerType.Live:
            tracker = new Tracker { device = new Kinect2Reader() };
            tracker.reader = tracker.device as IReader<SkeletonFrame, SkeletonHeader>;
            // Start on the reader returns the length that becomes Max.
            tracker.Max = tracker.reader.Start(null);
            tracker.syncer = new Sync.NotSyncedSkeleton();
            created = true;
            break;
          case TrackerType.Virtual:
            // A virtual tracker needs an existing file. Otherwise nothing is created and false is
            // returned.
            if (File.Exists(creation.Uri))
            {
              tracker = new Tracker { device = new SklxtReader(creation.Uri) };
              tracker.reader = tracker.device as IReader<SkeletonFrame, SkeletonHeader>;
              tracker.Max = tracker.reader.Start(null);
              // The file device serves as both reader and writer. The as-cast yields null for any
              // role it does not support.
              tracker.writer = tracker.device as IWriter<SkeletonFrame, SkeletonHeader>;
              tracker.syncer = new Sync.NotSyncedSkeleton();
              created = true;
            }
            break;
        }
        return created;
      }

      static Color[] DeviceColors = { Colors.Red, Colors.Green, Colors.Blue, Colors.Magenta, Colors.Yellow, Colors.Cyan, Colors.Silver };

      /// <summary>
      /// Builds one file-backed tracker per uri, all sharing one syncer. A uri's position in Uris
      /// becomes its id, which selects its slot in the syncer's offset and timestamp arrays.
      /// </summary>
      internal static bool CreateGroup(GroupCreationParameters creation, out Tracker[] trackers, ISyncer<SkeletonHeader> syncer)
      {
        var created = false;
        trackers = null;

        switch (creation.Type)
        {
          case TrackerType.Virtual:
            trackers = creation.Uris.Select((uri, index) =>
            {
              var tracker = new Tracker
              {
                device = new SklxtReader(uri)
              };
              tracker.reader = tracker.device as IReader<SkeletonFrame, SkeletonHeader>;
              tracker.Max = tracker.reader.Start(null);
              tracker.writer = tracker.device as IWriter<SkeletonFrame, SkeletonHeader>;
              tracker.syncer = new Sync.SkeletonAlignedSynced(index, syncer);
              return tracker;
            }).Where(tracker => tracker != null).ToArray();
            // An empty Uris list yields no trackers and false.
            created = trackers.Any();
            break;
        }
        return created;
      }
    }
  }

  /// <summary>
  /// Represents the creation parameters for a tracker.
  /// </summary>
  public struct CreationParameters
  {
    /// <summary>
    /// Stores whether the tracker will use a live device or a virtual device with the tracking data stored in a file.
    /// </summary>
    readonly internal TrackerType Type;

    /// <summary>
    /// Every trackable capture can be sourced from a valid uri. If the system cannot resolve the uri specified to a valid
    /// resource no capture will be performed.
    /// </summary>
    readonly internal string Uri;

    /// <summary>
    /// Stores how a tracker will generate the skeleton data.
    /// </summary>
    readonly internal TrackerMode Mode;

    /// <summary>
    ///  Creates a object describing a tracker creation.
    /// </summary>
    /// <param name="uri">If the type of the tracker is virtual then the uri must be valid and could be a file or network resource.</param>
    /// <param name="type">Type of the tracker</param>
    /// <param name="mode">merged or detailed</param>
    public CreationParameters(string uri, TrackerType type, TrackerMode mode)
    {
      Uri = uri;
      Type = type;
      Mode = mode;
    }
  }
}
