using System.IO;
using System.Linq;
using System.Windows.Media;
using ObleVex.Base;
using ObleVex.Commands;
using ObleVex.Face.Readers;
using ObleVex.Face.Writers;
using ObleVex.Sync;

namespace ObleVex.Face
{
  /// <summary>
  /// A face detector control class. The unit of observation.
  /// </summary>
  public sealed class Detector : FrameGenerator<FaceFrame>, IPlayer, IRecorder, System.IDisposable
  {
    Device device;
    DeviceProperties properties;
    PlayerCommands player;
    RecorderCommands recorder;
    FaceHeader next;
    IReader<FaceFrame, FaceHeader> reader;
    IWriter<FaceFrame, FaceHeader> writer;
    ISynced<FaceHeader> syncer;
    bool isRecording;
    bool isPlaying;    
    int max;

    Detector() { }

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

    /// <summary>
    /// Gets or sets the <see cref="RecorderCommands"/>.
    /// </summary>
    public RecorderCommands Recorder
    {
      get { return recorder; }
      set
      {
        recorder = value;
        OnPropertyChanged( "Recorder" );
      }
    }

    #region IPlayer
    /// <summary>
    /// Gets the total number of frames..
    /// </summary>
    public int Max { get { return max; } private set { max = value; } }

    /// <summary>
    /// Gets if the player is valid.
    /// </summary>
    public bool CanPlay { get { return reader.CanRead; } }    

    /// <summary>
    /// Gets a boolean value specifying if the player is able to seek forwards and backwards over the stream.
    /// </summary>
    public bool CanSeek { get { return reader.CanSeek; } }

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
    public bool Paused { get { return false; } set{ } }

    /// <summary>
    /// Attempts to move the player on the stream, one frame ahead.
    /// </summary>
    /// <returns>True if the next frame is available , false otherwise.</returns>
    public bool TryNext()
    {
      bool succeed = false;
      var last = next;
      // The next header is peeked and checked against the syncer before the frame is consumed, so
      // a held-back recording does not advance.
      if ( succeed = reader.PeekNext( ref next ) && syncer.Query( ref next ) && reader.Read( ref frame ) ) 
      {
        Frame = frame;
        // The syncer gets the previous and new headers only after a successful read.
        syncer.Report( last, next );
      }
      return succeed;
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
      int position = reader.Position;
      // A negative seekTo moves back relative to the current position, clamped at 0; for example,
      // position 5 with -8 gives 0.
      reader.Position = seekTo >= 0 ? seekTo : ( position + seekTo ) > 0 ?  position + seekTo : 0;
      // A clamped relative seek reports false, because 0 differs from the requested position.
      return seekTo < 0 ? reader.Position == position + seekTo : reader.Position == seekTo;
    }
    #endregion

    #region IRecorder
    /// <summary>
    /// Gets if the device is in a valid state to record data.
    /// </summary>
    public bool CanRecord { get { return writer != null && writer.CanWrite; } }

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
      // The writer subscribes to this detector, so each frame set through Frame is forwarded while
      // recording.
      writer = FacextWriter.Constructor
              .Start()
              .New( uri )
              .Subscribe( this )
              .Construct();
      writer.Start( null );
      return IsRecording = writer.CanWrite;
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
    /// Finishes recording and displays the number of frames captured so far.
    /// </summary>
    public void Finish()
    {
      // Elapsed is the count returned by Stop, which is why Finish shows the frames captured.
      Elapsed = writer.Stop();
      IsRecording = false;
    }    
    #endregion
   

    /// <summary>
    /// Releases all resources. Crucial if files are opened.
    /// </summary>
    public void Dispose()
    {
      // A recording started by Start has its own writer, which Finish stops; otherwise the reader
      // and writer are the device itself through the casts.
      if ( IsRecording ) Finish();
      if ( device is System.IDisposable ) (device as System.IDisposable).Dispose();
    }    
    
    /// <summary>
    /// Creates face detectors.
    /// </summary>
    public static class Factory
    {
      /// <summary>
      /// Attempts to create a face detectors.
      /// </summary>
      /// <param name="creation">The creation parameters.</param>
      /// <param name="detector">The detector just created.</param>
      /// <returns>True if people are being detected, false otherwise.</returns>
      /// <remarks>Crucial to handle <paramref name="detector"/> disposal.</remarks>
      public static bool Create( CreationParameters creation, out Detector detector )
      {
        bool running = false; detector = null;
        switch ( creation.Type )
        {
          case DetectorType.Live:
            detector = new Detector();
            detector.device = new Kinect2Reader();
            // The same device object serves as reader, and for files also as writer; the cast
            // gives null if an interface is missing.
            detector.reader = detector.device as IReader<FaceFrame, FaceHeader>;
            detector.Max = detector.reader.Start( null );
            detector.syncer = new NotSyncedFace();
            running = true;
            break;
          case DetectorType.Virtual:
            // A missing file leaves detector null and returns false.
            if ( File.Exists( creation.Uri ) ) 
            {
              detector = new Detector();
              detector.device = new FacextReader( creation.Uri );
              detector.reader = detector.device as IReader<FaceFrame, FaceHeader>;
              detector.Max = detector.reader.Start( null );
              detector.writer = detector.device as IWriter<FaceFrame, FaceHeader>;
              detector.syncer = new NotSyncedFace();
              running = true;
            }
            break;
        }
        return running;
      }

      internal static bool CreateGroup( GroupCreationParameters creation, out Detector[] detectors, ISyncer<FaceHeader> syncer )
      {
        bool running = false;
        detectors = null;
        switch ( creation.Type )
        {
          case DetectorType.Virtual:
            detectors = creation.Uris
              .Select
              ( 
                ( uri, index ) => 
                {
                  Detector detector = new Detector();
                  detector.device = new FacextReader( uri );
                  detector.reader = detector.device as IReader<FaceFrame, FaceHeader>;
                  detector.Max = detector.reader.Start( null );
                  detector.writer = detector.device as IWriter<FaceFrame, FaceHeader>;
                  // The index ties each detector to its slot in the shared syncer.
                  detector.syncer = new FaceAlignedSynced( index, syncer );
                  return detector;
                } 
              )
              .Where( tracker => tracker != null ).ToArray();
            running = detectors.Any();
            break;
          case DetectorType.Live:
            break;
        }
        return running;
      }

      private static System.Windows.Media.Color[] DeviceColors =
      {
        Colors.Red, Colors.Green, Colors.Blue, Colors.Magenta, Colors.Yellow, Colors.Cyan, Colors.Silver
      };
    }   
  } 
}
