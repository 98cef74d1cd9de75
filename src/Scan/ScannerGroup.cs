using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObleVex.Base;
using ObleVex.Commands;
using ObleVex.Sync.Syncers;
namespace ObleVex.Scan
{
  #region ScannerGroup
  /// <summary>
  /// A container for <see cref="ObleVex.Scan.Scanner"/> objects.
  /// </summary>
  public sealed class ScannerGroup : FrameGenerator<GroupFrame>, IPlayer, IRecorder
  { 
    #region static members
    /// <summary>
    /// Factory encapsulates the construction of <see cref="ObleVex.Scan.ScannerGroup"/> objects.
    /// </summary> 
    public static class Factory 
    {
      #region static members
      /// <summary>
      /// Creates a possible unsynchronized group off <see cref="Scanner"/> devices.
      /// </summary> 
      /// <param name="creation">Specifies how to create the group.</param>
      /// <param name="group">The group.</param>
      public static bool Create(GroupCreationParameters creation, out ScannerGroup group)
      {
        bool created = false;
        group = null;
        switch (creation.Type)
        {
          case ScannerType.Virtual:
            Scanner[] scanners;
            // Virtual groups without a sync file get one zero offset per uri.
            var syncer = new Reporter(Enumerable.Repeat(0L, creation.Uris.Length).ToArray());
            if (Scanner.Factory.CreateGroup(creation, out scanners, syncer)) 
            {
              group = new ScannerGroup(scanners) { syncer = syncer };
            }
            // A group counts as created only when it has at least one scanner and every scanner
            // can play. Live groups are never created.
            created = group != null && group.Scanners.Length > 0 && group.CanPlay;
            break;
          case ScannerType.Live:
            break;
        }
        return created;
      }

      /// <summary>
      /// Creates a sync group from <see cref="Scanner"/> devices.
      /// </summary> 
      /// <param name="creation">Specifies how to create the group.</param>
      /// <param name="sync">Specifies how to create the group syncer.</param>
      /// <param name="group">The group.</param>
      public static bool Create(GroupCreationParameters creation, SyncCreation sync, out ScannerGroup group)
      {
        bool created = false;
        group = null;
        switch (creation.Type)
        {
          case ScannerType.Virtual:
            var syncfile = File.ReadAllLines(sync.Uri).Select(
              line => 
                {
                  var data = line.Split(' ');
                  // Each sync file line is space separated: the first token is a name and column
                  // Index holds an offset in that row; rows with too few columns get offset 0.
                  // long.Parse throws on a non-numeric entry.
                  return new { Name = data[0], Offset = data.Length - 1 >= sync.Index ? long.Parse(data[sync.Index]) : 0 };
                }
              ).ToArray();
            // A single-uri group or the default sync type never syncs and uses NullSyncer.
            var syncer = sync.Type != default(ScannerSync) && creation.Uris.Length != 1 ? 
                (ISyncer<PayloadHeader>)new MinForward(creation.Uris.Select(uri =>
                  {
                    var name = Path.GetFileNameWithoutExtension(uri);
                    // A recording matches a row when its file name contains that row's name;
                    // of several such rows the longest name wins, so cam10 is not taken for cam1.
                    var which = syncfile.Where(x => name.Contains(x.Name)).OrderByDescending(x => x.Name.Length).FirstOrDefault(); 
                    if (which == null) { return 0; }
                    return which.Offset;
                  }
                  ).ToArray()
                ) :
                new NullSyncer();
            Scanner[] scanners;
            if (Scanner.Factory.CreateGroup(creation, out scanners, syncer))
            {
              group = new ScannerGroup(scanners) { syncer = syncer };
            }
            created = group != null && group.Scanners.Length > 0 && group.CanPlay;
            break;
          case ScannerType.Live:
            break;
        }
        return created;
      }
      #endregion
    }
    #endregion

    #region fields
    private PlayerCommands player;
    private bool isPlaying;
    private bool isRecording;
    private ISyncer<PayloadHeader> syncer;
    #endregion

    #region ctor
    private ScannerGroup(IEnumerable<Scanner> scanners)
    {
      this.Scanners = scanners.ToArray();
    }
    #endregion

    #region public properties
    /// <summary>
    /// Gets the scanner devices in this group
    /// </summary>
    /// <value>The scanners contained in this group</value>
    public Scanner[] Scanners { get; set; }

    /// <summary>
    /// Gets or sets the player.
    /// </summary>
    /// <value>The player.</value>
    public PlayerCommands Player
    {
      get { return player; }
      set 
      { 
        player = value;
        this.OnPropertyChanged("Player");
      }
    }

    /// <summary>
    /// Gets the total of frames of this scanner.
    /// </summary>
    /// <value>The total frames.</value>
    public int Max { get { return Scanners.Min(scanner => scanner.Max); } }

    /// <summary>
    /// Gets a value indicating whether this the generator can play.
    /// </summary>
    /// <value><c>true</c> if this group can play; otherwise, <c>false</c>.</value>
    public bool CanPlay { get { return Scanners.All(scanner => scanner.CanPlay); } }

    /// <summary>
    /// Gets a value indicating whether this this player is able
    /// to seek the internal data structure.
    /// </summary>
    /// <value><c>true</c> if this group can seek; otherwise, <c>false</c>.</value>
    public bool CanSeek { get { return Scanners.All(scanner => scanner.CanSeek); } }

    /// <summary>
    /// Determines whether this instance is playing.
    /// </summary>
    /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
    public bool IsPlaying
    {
      get { return isPlaying; }
      set 
      { 
        isPlaying = value;
        this.OnPropertyChanged("IsPlaying");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ObleVex.Scan.ScannerGroup"/> is paused.
    /// </summary>
    /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
    public bool Paused { get { return false; } set{} }
    #endregion

    #region public methods
    /// <summary>
    /// Tries to move the generator to the next <see cref="GroupFrame"/>.
    /// </summary>
    public bool TryNext()
    {
      bool changed = false;
      // Every scanner is advanced even after one succeeds, because the lambda ORs each result into
      // the seed. A new GroupFrame is built if at least one scanner moved.
      if (changed = Scanners.Aggregate(false, (seed, scanner) => seed |= scanner.TryNext())) 
      {
        Frame = new GroupFrame(this.syncer.Sync(), Scanners.Select(scanner => scanner.Frame).ToArray()); 
      }
      return changed;
    }

    /// <summary>
    /// Attempts to seek to the specified position.
    /// </summary>
    /// <param name="seekTo">Represents the location to which to seek.</param>
    public bool Seek(int seekTo)
    {
      // The syncer is reset before seeking so offsets accumulated before the jump are not applied
      // afterwards.
      syncer.Resync();
      // &= does not short-circuit, so every scanner is moved even after one fails to seek.
      return Scanners.Aggregate(true, (seed, scanner) => seed &= scanner.Seek(seekTo));
    }
    #endregion

    #region IRecorder Members
    /// <summary>
    /// Gets a value indicating whether the recorder supports the record methonds <see cref="Write"/>.
    /// </summary>
    /// <value><c>true</c> if this group can record; otherwise, <c>false</c>.</value>
    public bool CanRecord { get { return Scanners.All(scanner => scanner.CanRecord); } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ScannerGroup"/> is recording.
    /// </summary>
    /// <value><c>true</c> if this instance is recording; otherwise, <c>false</c>.</value>
    public bool IsRecording 
    {
      get { return isRecording; }
      private set 
      { 
        isRecording = value;
        this.OnPropertyChanged("IsRecording");
      }
    }

    /// <summary>
    /// Starts timing this recorder to the specified "fileName".
    /// </summary>
    /// <param name="uri">File name.</param>
    public bool Start(string uri) 
    {
      return false;
    }

    /// <summary>
    /// Starts an async operation returning the header in the internal task response.
    /// </summary>
    /// <returns>A task with the result of the operation.</returns>
    /// <param name="stream">Stream.</param>
    public bool Start(Stream stream) 
    {
      return false; 
    }

    /// <summary>
    /// Stops the recorder flushing its backing stream and releasing internal resources.
    /// </summary>
    public void Finish() 
    {
    }

    /// <summary>
    /// Disposes the <see cref="ScannerGroup"/> flushiing its scanners
    /// and releasing unmanaged resources.
    /// </summary>
    public void Dispose() 
    {
      foreach (var scanner in Scanners) { scanner.Dispose(); }
    }
    #endregion
  }
  #endregion

  #region SyncCreation
  /// <summary>
  /// Sync creation.
  /// </summary>
  public struct SyncCreation
  {
    internal readonly ScannerSync Type;
    internal readonly string Uri;
    internal readonly int Index;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.SyncCreation"/> struct.
    /// </summary>
    /// <param name="uri">Sync file Uri.</param>
    /// <param name="index">Sync file column index.</param>
    /// <param name="type">Type.</param>
    public SyncCreation(string uri, int index, ScannerSync type)
    {
      Uri = uri;
      Type = type;
      Index = index;
    }
  }
  #endregion

  #region GroupCreationParameters
  /// <summary>
  /// Group creation parameters.
  /// </summary>
  public struct GroupCreationParameters
  {
    internal readonly string[] Uris;
    internal readonly ScannerType Type;
    internal readonly ScannerMode Mode;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.GroupCreationParameters"/> struct.
    /// </summary>
    /// <param name="uris">A collection of Uri strings.</param>
    /// <param name="type">A scanner type.</param>
    /// <param name="mode"> A scanner mode.</param>
    public GroupCreationParameters(string[] uris, ScannerType type, ScannerMode mode) 
    {
      Uris = uris;
      Type = type;
      Mode = mode;
    }
  }
  #endregion
}
