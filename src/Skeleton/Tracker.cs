/*
 * Plays a skeleton stream by peeking each header, letting the syncer approve and re-time it, then
 * reading the frame, and reports each step taken back to the syncer. Seeking moves the reader.
 * Recording goes through a writer subscribed to this tracker. Disposal finishes any recording and
 * releases the device.
 */
using System;
using System.IO;
using System.Reflection;
using ObleVex.Base;
using ObleVex.Commands;
using ObleVex.Skeleton.Sklxt;

namespace ObleVex.Skeleton
{
  public sealed partial class Tracker
  {
    #region IPlayer
    #region props
    PlayerCommands player;
    public PlayerCommands Player
    {
      get { return player; }
      set
      {
        player = value;
        // The setter's own method name is "set_Player", so dropping the first four characters
        // raises the change for "Player".
        OnPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4));
      }
    }

    int max;
    public int Max
    {
      get
      {
        return max;
      }
      private set
      {
        max = value;
      }
    }

    public bool CanPlay
    {
      get { return reader.CanRead; }
    }

    public bool CanSeek
    {
      get { return reader.CanSeek; }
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
    SkeletonHeader next;
    /// <summary>
    /// The &amp;&amp; chain stops at the first refusal: with no header the syncer is not asked, and
    /// a refused query reads nothing. Only a frame that was read is published and reported.
    /// </summary>
    public bool TryNext()
    {
      var playing = false;
      // This is captured before PeekNext overwrites next, so Report receives the previous header
      // and the new one.
      var last = next;
      if (playing = reader.PeekNext(ref next) && syncer.Query(ref next)
        && reader.Read(ref frame))
      {
        Frame = frame;
        syncer.Report(last, next);
      }
      return playing;
    }

    /// <summary>
    /// A non-negative seekTo is an absolute position; a negative one steps back from the current
    /// position, clamped at 0. From position 10, -3 lands on 7 and returns true. From position 2,
    /// -5 lands on 0 and returns false, because 0 is not -3.
    /// </summary>
    public bool Seek(int seekTo)
    {
      var current = this.reader.Position;
      this.reader.Position = seekTo >= 0
                       ? seekTo
                       : (current + seekTo) > 0 ? (current + seekTo) : 0;
      return seekTo <0 ? reader.Position == (current + seekTo) : reader.Position == seekTo;
    }
    #endregion
    #endregion

    #region IRecorder
    #region props
    RecorderCommands recorder;
    public RecorderCommands Recorder
    {
      get { return recorder; }
      set
      {
        recorder = value;
        OnPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4));
      }
    }

    public bool CanRecord
    {
      get { return writer != null && writer.CanWrite; }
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

    public bool Start(string uri)
    {
      writer = SklxtWriter.Constructor.Start().New(uri).Subscribe(this).Construct();
      writer.Start(null);
      return IsRecording = writer.CanWrite;
    }

    public bool Start(Stream stream)
    {
      return false;
    }

    /// <summary>
    /// Needs the writer that Start(uri) sets; the value Stop returns becomes Elapsed.
    /// </summary>
    public void Finish()
    {
      Elapsed = writer.Stop();
      IsRecording = false;
    }
    #endregion

    #region IDisposable
    public void Dispose()
    {
      // A recording started by Start is finished, so its file is closed.
      if (IsRecording) Finish();
      if (device is IDisposable) (device as IDisposable).Dispose();
    }
    #endregion
  }
}
