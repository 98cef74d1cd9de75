using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using FileHelpers.MasterDetail;
using ObleVex.Base;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton.Sklxt
{
  /// <summary>
  /// Writes skeleton frames to a .sklxt file: a master line per frame and a detail line per
  /// skeleton, after 37 header lines.
  /// </summary>
  internal sealed class SklxtWriter : Device, IWriter<SkeletonFrame, SkeletonHeader>, IDisposable, IObserver<SkeletonFrame>
  {
    /// <summary>
    /// The 37 lines that <see cref="FrameContainer"/> skips: 12 lines on the layout, then the
    /// joints in order.
    /// </summary>
    internal static readonly string TextHeader =
@"# ObleVex skeleton recording (.sklxt): tab-separated text after these 37 header lines.
# A frame is a master line followed by one detail line per tracked skeleton.
# Master line fields:
#   Frame      the literal word Frame
#   Index      the frame index
#   TimeStamp  the relative time in ticks of 100 ns
#   UserCount  the number of skeletons that follow
#   Floor      the floor clip plane X, Y, Z and W
# Detail line fields:
#   ID         the tracking id of the person, then State, its tracking state
#   LeanState  the lean tracking state, lean X and lean Y, space separated
#   then one field per joint, in the order below: confidence, position X Y Z and rotation X Y Z W
" + string.Join(Environment.NewLine, Enumerable.Range(0, (int)Joint.Kinect2Count).Select(joint => "#   " + (K2.JointType)joint));

    MasterDetailEngine engine;
    StreamWriter writer;
    SkeletonFrame previous;
    IDisposable unsubscriber;
    long initialTimestamp;
    int totalWrittenFrames;
    bool stopped;

    internal sealed class Constructor
    {
      SklxtWriter writer;

      private Constructor()
      {}

      internal static Constructor Start()
      {
        return new Constructor();
      }

      internal Constructor New(string filename)
      {
        writer = new SklxtWriter(filename);
        return this;
      }

      /// <summary>
      /// Subscribe must be called after New, because it sets the subscription on the writer that
      /// New created.
      /// </summary>
      internal Constructor Subscribe(IObservable<SkeletonFrame> observable)
      {
        writer.unsubscriber = observable.ObserveOn(System.Reactive.Concurrency.Scheduler.Immediate).Subscribe(writer);
        return this;
      }

      internal SklxtWriter Construct()
      {
        return writer;
      }
    }

    private SklxtWriter(string filename)
    {
      stopped = true;
      engine = new MasterDetailEngine(typeof(FrameContainer), typeof(SkeletonContainer), CommonSelector.MasterIfBegins, "Frame");
      writer = new StreamWriter(filename);
      writer.WriteLine(TextHeader);
    }

    #region IWriter<SkeletonFrame> Members
    public bool CanWrite
    {
      get { return !stopped; }
    }

    public bool Start(IHeader header)
    {
      stopped = false;
      return !stopped;
    }

    /// <summary>
    /// Writes a frame unless it repeats the previous timestamp.
    /// </summary>
    /// <returns>True if the frame was written, false otherwise.</returns>
    public bool Write(SkeletonFrame frame)
    {
      var success = false;
      lock (writer)
      {
        if (!stopped && frame.RelativeTime.Ticks != previous.RelativeTime.Ticks)
        {
          var details = frame.Skeletons.Select(skeleton => skeleton.ToContainer()).ToArray();
          engine.WriteStream(writer, new[] { new MasterDetails(frame.ToContainer(), details) });
          // A zero here means no frame has been written yet, so the first one sets the start time.
          initialTimestamp = initialTimestamp == 0 ? frame.RelativeTime.Ticks : initialTimestamp;
          previous = frame;
          totalWrittenFrames++;
          success = true;
        }
      }
      return success;
    }

    public bool PeekPrevious(ref SkeletonHeader header)
    {
      var result = false;
      // Index is zero until a frame has been written, so no header is given before the first one.
      if (previous.Index > 0)
      {
        header = new SkeletonHeader(previous.RelativeTime.Ticks);
        result = true;
      }
      return result;
    }

    public FrameSpan Stop()
    {
      lock (writer)
      {
        stopped = true;
      }
      if (unsubscriber != null)
        unsubscriber.Dispose();
      Dispose();
      return new FrameSpan(totalWrittenFrames, initialTimestamp, previous.RelativeTime.Ticks);
    }
    #endregion

    #region IDisposable and IObserver Members
    public void Dispose()
    {
      writer.Close();
    }

    public void OnCompleted()
    {
      unsubscriber.Dispose();
    }

    public void OnError(Exception error)
    {
      unsubscriber.Dispose();
    }

    public void OnNext(SkeletonFrame value)
    {
      Write(value);
    }
    #endregion
  }
}
