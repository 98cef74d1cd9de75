using System;
using System.IO;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

using ObleVex.Base;
using PropertyTools.DataAnnotations;
using ObleVex.Commands;
using ObleVex.Sync.Syncers;

namespace ObleVex.Skeleton
{
  /// <summary>
  /// Plays several file trackers in step. The shared syncer decides at each step which of them may
  /// advance.
  /// </summary>
  public sealed class TrackerGroup : FrameGenerator<GroupSkeletonFrame>, IPlayer, IRecorder, IDisposable
  {
    TrackerGroup(IEnumerable<Tracker> trackers)
    {
      Trackers = trackers.ToArray();
    }

    #region IPlayer
    #region props
    public Tracker[] Trackers { get; set; }
    PlayerCommands player;
    public PlayerCommands Player
    {
      get { return player; }
      set
      {
        player = value;
        // Inside a setter the method name is set_Player, so Substring(4) yields Player, the
        // property name. The other setters rely on the same prefix.
        OnPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4));
      }
    }

    public int Max
    {
      get
      {
        // The group can play only as far as its shortest recording: lengths 900 and 750 give 750.
        // Enumerable.Min throws InvalidOperationException on an empty Trackers array.
        return Trackers.Min(tracker => tracker.Max);
      }
    }

    public bool CanPlay
    {
      get
      {
        return Trackers.All(tracker => tracker.CanPlay);
      }
    }

    public bool CanSeek
    {
      get
      {
        return Trackers.All(tracker => tracker.CanSeek);
      }
    }

    bool isPlaying;
    public bool IsPlaying
    {
      get { return isPlaying; }
      set
      {
        isPlaying = value;
        OnPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4));
      }
    }

    public bool Paused
    {
      get { return false; }
      set {}
    }
    #endregion

    #region methods
    public bool TryNext()
    {
      var playing = false;
      // |= does not short-circuit, so every tracker gets its TryNext call even after another has
      // advanced. The group frame is rebuilt when at least one advanced.
      if (playing = Trackers.Aggregate(false, (seed, tracker) => seed |= tracker.TryNext()))
        Frame = new GroupSkeletonFrame(syncer.Sync(), Trackers.Select(tracker => tracker.Frame).ToArray());
      return playing;
    }

    public bool Seek(int seekTo)
    {
      // Clearing the syncer first makes each tracker's next query count as a first frame, so all
      // streams start again together after the jump.
      syncer.Resync();
      // &= does not short-circuit, so every tracker is moved even after one Seek returns false.
      return Trackers.Aggregate(true, (seed, tracker) => seed &= tracker.Seek(seekTo));
    }
    #endregion
    #endregion

    #region IRecorder
    #region props
    public bool CanRecord
    {
      get 
      {
        return Trackers.All(tracker => tracker.CanRecord);
      }
    }

    bool isRecording;
    public bool IsRecording
    {
      get { return isRecording; }
      private set
      {
        isRecording = value;
        OnPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4));
      }
    }
    #endregion

    /// <summary>
    /// The group records nothing itself. Both Start overloads report failure and Finish does
    /// nothing.
    /// </summary>
    public bool Start(string uri) { return false; }

    public bool Start(Stream stream) { return false; }

    public void Finish() {}
    #endregion

    #region IDisposable
    public void Dispose()
    {
      foreach (var item in Trackers)
      {
        item.Dispose();
      }
    }
    #endregion

    #region props
    ISyncer<SkeletonHeader> syncer;
    #endregion

    public static class Factory
    {
      public static bool Create(GroupCreationParameters creation, out TrackerGroup group)
      {
        var created = false;
        group = null;
        switch (creation.Type)
        {
          case TrackerType.Virtual:
            var syncer = new SkeletonMinForward(Enumerable.Repeat(0L, creation.Uris.Length).ToArray());
            Tracker[] trackers;
            if (Tracker.Factory.CreateGroup(creation, out trackers, syncer))
            {
              group = new TrackerGroup(trackers) { syncer = syncer };
            }
            created = group != null && group.Trackers.Length > 0 && group.CanPlay;
            break;
        }
        return created;
      }

      public static bool Create(GroupCreationParameters creation, SyncCreation sync, out TrackerGroup group)
      {
        var created = false;
        group = null;
        switch (creation.Type)
        {
          case TrackerType.Virtual:
            // The sync file is space-separated: field 0 is a recording name and field sync.Index
            // is its offset. With index 1, the line "a 0 120" gives offset 120 to any uri whose
            // file name without extension is a.
            var syncfile = File.ReadAllLines(sync.Uri).Select(line =>
            {
              var split = line.Split(' ');
              // long.Parse throws on a non-numeric field, and a line with too few fields throws
              // IndexOutOfRangeException.
              return new { Name = split[0], Offset = long.Parse(split[sync.Index]) };
            }).ToArray();
            var syncer = new SkeletonMinForward(creation.Uris.Select(uri =>
            {
              var name = Path.GetFileNameWithoutExtension(uri);
              // SingleOrDefault throws if two lines share a name. A name with no line gives offset
              // 0, so every tracker keeps the offset slot of its own position.
              var which = syncfile.SingleOrDefault(w => w.Name == name);
              return which == null ? 0 : which.Offset;
            }).ToArray());
            Tracker[] trackers;
            if (Tracker.Factory.CreateGroup(creation, out trackers, syncer))
            {
              group = new TrackerGroup(trackers);
              // The group holds the same syncer instance its trackers report to, so its Sync and
              // Resync act on their state.
              group.syncer = syncer;
            }
            // Creation succeeds only if at least one tracker was built and every tracker can read.
            created = group != null && group.Trackers.Length > 0 && group.CanPlay;
            break;
        }
        return created;
      }
    }
  }

  public struct SyncCreation
  {
    /// <summary>
    /// Synchronization method
    /// </summary>
    readonly internal ScannerSync Type;

    /// <summary>
    /// Each capture can be sourced from a valid uri. If the synchronizer cannot resolve the uri specified to a valid
    /// resource no sync will be performed.
    /// </summary>
    readonly internal string Uri;

    /// <summary>
    /// A synchronization file can provide alignable offsets for more than a single device. This index
    /// matches an aligment from a tagged device.
    /// </summary>
    readonly internal int Index;

    /// <summary>
    ///  Creates a object describing a syncer creation.
    /// </summary>
    ///  <param name="uri">If the type of the syncer is from file then the uri must be valid.</param>
    ///  <param name="index">Because of how a sync file works, it stores offsets per line for every kinect device
    /// it can contain in total more line than total devices. All we need from this file is the line corresponding
    /// to the index of a kinect device stored in it</param>
    /// <param name="type">Type of the syncer.</param>
    public SyncCreation(string uri, int index, ScannerSync type)
    {
      Uri = uri;
      Type = type;
      // Offset columns follow the name column, so device index 0 reads field 1.
      Index = index + 1;
    }
  }

  /// <summary>
  /// Represents a tracker group creation parameters
  /// </summary>
  public struct GroupCreationParameters
  {
    /// <summary>
    /// Stores whether the trackers will use live devices or a virtual devices with the tracking data stored in files.
    /// </summary>
    readonly internal TrackerType Type;

    /// <summary>
    /// Every individual trackable capture can be sourced from a valid uri. If the system cannot resolve the uri specified to a valid
    /// resource no capture will be performed.
    /// </summary>
    readonly internal string[] Uris;

    /// <summary>
    /// Stores how a tracker will generate the skeleton data.
    /// </summary>
    readonly internal TrackerMode Mode;

    /// <summary>
    /// Creates a object describing a group tracker creation.
    /// </summary>
    /// <param name="uris">If the type of the tracker is virtual then the uri must be valid and could be a file or network resource.</param>
    /// <param name="type">Type of the trackers</param>
    /// <param name="mode">merged or detailed</param>
    public GroupCreationParameters(string[] uris, TrackerType type, TrackerMode mode)
    {
      Uris = uris;
      Type = type;
      Mode = mode;
    }
  }
}
