using System;
using System.IO;
using System.Linq;
using ObleVex.Base;
using ObleVex.Commands;
using ObleVex.Sync.Syncers;

namespace ObleVex.Face
{
  /// <summary>
  /// A face detectors group control class.
  /// </summary>
  public sealed class DetectorGroup : FrameGenerator<GroupFaceFrame>, IPlayer, IRecorder, IDisposable
  {
    PlayerCommands player;
    bool isPlaying;
    bool isRecording;
    ISyncer<FaceHeader> syncer;

    /// <summary>
    /// Private; groups are built only through Factory.
    /// </summary>
    DetectorGroup( System.Collections.Generic.IEnumerable<Detector> detectors ) 
    {      
      Detectors = detectors.ToArray();
    }   
   
    /// <summary>
    /// Gets or sets the detectors.
    /// </summary>
    public Detector[] Detectors { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="PlayerCommands"/>.
    /// </summary>
    public PlayerCommands Player
    {
      get { return player; }
      set
      {
        player = value;
        OnPropertyChanged( "Player" );
      }
    }

    #region IPlayer
    /// <summary>
    /// Gets the total number of frames.
    /// </summary>
    public int Max { get { return Detectors.Min( detector => detector.Max ); } }

    /// <summary>
    /// Gets if the player is valid.
    /// </summary>
    public bool CanPlay { get { return Detectors.All( detector => detector.CanPlay ); } }

    /// <summary>
    /// Gets a boolean value specifying if the player is able to seek forwards and backwards over the stream.
    /// </summary>
    public bool CanSeek { get { return Detectors.All( detector => detector.CanSeek ); } }

    /// <summary>
    /// Gets or sets if the player on the stream is rolling or not.
    /// </summary>
    public bool IsPlaying
    {
      get { return isPlaying; }
      set
      {
        isPlaying = value;
        OnPropertyChanged( "IsPlaying" );
      }
    }

    /// <summary>
    /// Gets or sets if the player is paused.
    /// </summary>
    public bool Paused { get { return false; } set { } }

    /// <summary>
    /// Attempts to move the player on the stream, one frame ahead.
    /// </summary>
    /// <returns>True if the next frame is available , false otherwise.</returns>
    public bool TryNext()
    {      
      var next = false;
      // detectors    
      if ( next = Detectors.Aggregate( false, ( seed, detector ) => seed |= detector.TryNext() ) )
      {
        // The group frame carries the synced header and each detector's current frame, even for
        // detectors that did not advance.
        Frame = new GroupFaceFrame( syncer.Sync(), Detectors.Select( detector => detector.Frame ).ToArray() );
      }
      return next;
    }

    /// <summary>
    /// Attempts to position in the data stream.
    /// </summary>
    /// <param name="seekTo">
    /// The data stream position, if the number is positive, and 
    /// the relative data stream position if the number is negative.
    /// </param>
    /// <returns>True if succed, false otherwise.</returns>
    public bool Seek( int seekTo )
    {
      // The syncer is reset before the detectors move so offsets start again from the new
      // position.
      syncer.Resync();
      // &= does not short-circuit, so every detector is moved even after one fails.
      return Detectors.Aggregate( true, ( seed, detector ) => seed &= detector.Seek( seekTo ) );
    }
    #endregion

    #region IRecorder
    /// <summary>
    /// Gets if the device is in a valid state to record data.
    /// </summary>
    public bool CanRecord { get { return Detectors.All( detector => detector.CanRecord ); } }

    /// <summary>
    /// Gets if the device is being recorded.
    /// </summary>
    public bool IsRecording 
    {
      get { return isRecording; }
      private set
      {
        isRecording = value;
        OnPropertyChanged( "IsRecording" );
      }
    }

    /// <summary>
    /// Starts recording.
    /// </summary>
    /// <param name="uri">The targeted resource.</param>
    /// <returns>True if the device is being recorded, false otherwise.</returns>
    public bool Start( string uri )
    {      
      // Group recording is not implemented; both Start overloads always report false.
      return false;
    }

    /// <summary>
    /// Starts recording.
    /// </summary>
    /// <param name="stream">The targeted resource.</param>
    /// <returns>True if the device is being recorded, false otherwise.</returns>
    public bool Start( Stream stream )
    {            
      return false;
    }

    /// <summary>
    /// Finishes recording.
    /// </summary>
    public void Finish()
    { 
    }    
    #endregion

    /// <summary>
    /// Releases all resources. Crucial if files are opened.
    /// </summary>
    public void Dispose()
    {
      foreach (var detector in Detectors) detector.Dispose();
    }

    /// <summary>
    /// Creates detector groups.
    /// </summary>
    public static class Factory
    {
      /// <summary>
      /// Attempts to create a face detectors.
      /// </summary>
      /// <param name="creation">The creation parameters.</param>
      /// <param name="group">The group just created.</param>
      /// <returns>True if people are being detected, false otherwise.</returns>
      /// <remarks>Crucial to handle <paramref name="group"/> disposal.</remarks>
      public static bool Create( GroupCreationParameters creation, out DetectorGroup group )
      {
        bool running = false; group = null;
        switch ( creation.Type ) 
        {
          case DetectorType.Virtual:           
            var syncer = new FaceMinForward( Enumerable.Repeat( 0L, creation.Uris.Length ).ToArray() );
            Detector[] detectors;
            if ( Detector.Factory.CreateGroup( creation, out detectors, syncer ) )
            {
              group = new DetectorGroup( detectors ) { syncer = syncer };
            }
            running = group != null && group.Detectors.Length > 0 && group.CanPlay;
            break;
          case DetectorType.Live: 
            break;
        }  
        return running;
      }

      /// <summary>
      /// Attempts to create a face detectors.
      /// </summary>
      /// <param name="creation">The creation parameters.</param>
      /// <param name="sync">The synchronization mode to use.</param>
      /// <param name="group">The group just created.</param>
      /// <returns>True if people are being detected, false otherwise.</returns>
      public static bool Create( GroupCreationParameters creation, SyncCreation sync, out DetectorGroup group )
      {
        bool running = false; group = null;
        switch ( creation.Type )
        {
          case DetectorType.Virtual:
            // read the contents of the sync file
            var syncfile = File.ReadAllLines( sync.Uri ).Select(
            line =>
            {
              // Each line must be space-separated: the name, then the offsets; a missing column or
              // a non-number throws.
              var tokens = line.Split( ' ' );
              return new
              {
                Name = tokens[ 0 ],
                Offset = long.Parse( tokens[ sync.Index ] )
              };
            }
            ).ToArray();
            // create the syncer
            var syncer = new FaceMinForward
            ( 
                creation.Uris.Select
                ( 
                  uri => 
                  {
                    var name = System.IO.Path.GetFileNameWithoutExtension( uri );
                      // SingleOrDefault throws if the sync file lists the same name twice. A
                      // name with no line gives offset 0, keeping each detector's slot.
                      var entry = syncfile.SingleOrDefault( which => which.Name == name );             
                      return entry == null ? 0 : entry.Offset;                    
                  } 
                )
              .ToArray() 
            );
            // create all detectors at once      
            Detector[] detectors;
            if ( Detector.Factory.CreateGroup( creation, out detectors, syncer ) )
            {
              group = new DetectorGroup( detectors );
              // Assigned after construction; TryNext and Seek dereference it.
              group.syncer = syncer;
            }        
            // Succeeds only if detectors were created and every one can play.
            running = group != null && group.Detectors.Length > 0 && group.CanPlay;
            break;
          case DetectorType.Live:
            break;
        }
        return running;
      }
    }   
  } 
}
