/*
 * Collects HDFaceFrame values, each carrying a single face, as master/detail text records in
 * memory and writes them to a file on Stop. The nested Constructor is chained as Start,
 * New(filename), Subscribe, Construct. The subscription passes Write only frames whose face has
 * nonzero orientation, and Write flushes them to a memory stream in blocks of eight. Frames are
 * dropped until Start; Stop flushes the rest, copies the memory to the file and disposes the
 * writer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using FileHelpers;
using FileHelpers.MasterDetail;
using Container = ObleVex.Face.Facext.HDFaceContainer;
using ObleVex.Face.Facext;

namespace ObleVex.Face.Writers
{
  internal sealed class HDFacextWriter : Base.Device, Base.IWriter<HDFaceFrame, FaceHeader>, IDisposable, IObserver<HDFaceFrame>
  {
    const string FrameSpecifier = "Frame";
    const int BlockBufferSize = 8;
    const string TextExtension = ".hdfacext";
    internal const string TextHeader =
@"";

    public static Base.DeviceHandle NoHandle = 4444;

    FileHelpers.MasterDetail.MasterDetailEngine engine;
    List<MasterDetails> writeableBlock;
    StreamWriter writer;
    HDFaceFrame previous;
    IDisposable unsubscriber;
    long initialTimestamp;                      // keep track of start time
    int totalWrittenFrames;
    bool stopped;
    string filename;

    internal sealed class Constructor
    {
      HDFacextWriter writer;

      private Constructor()
      { }

      internal static Constructor Start()
      {
        return new Constructor();
      }

      internal Constructor New(string filename)
      {
        writer = new HDFacextWriter(filename);
        return this;
      }

      internal Constructor New(Stream stream)
      {
        return this;
      }

      /// <summary>
      /// Call New(filename) first, because this sets a field on the writer it created; with
      /// Immediate scheduling, OnNext runs on the emitting thread.
      /// </summary>
      internal Constructor Subscribe(IObservable<HDFaceFrame> observable)
      {
        // generate a Frame stream only when at lest 1 face gets tracked
        writer.unsubscriber = observable.Where(frame => !frame.Face.Orientation.IsZero()).ObserveOn(System.Reactive.Concurrency.Scheduler.Immediate).Subscribe(writer);
        return this;
      }

      internal HDFacextWriter Construct()
      {
        return writer;
      }
    }

    #region Constructors

    private HDFacextWriter()
    {
      Handle = NoHandle;
      stopped = true;
      // Lines that begin with Frame are master records, each followed by the face detail lines
      // built by ToContainer.
      engine = new FileHelpers.MasterDetail.MasterDetailEngine(typeof(ObleVex.Face.Facext.FrameContainer), typeof(Container), CommonSelector.MasterIfBegins, FrameSpecifier);
      writer = new StreamWriter(new MemoryStream());
      writer.AutoFlush = true;
      writeableBlock = new List<MasterDetails>(BlockBufferSize);
      writer.WriteLine(TextHeader);
    }

    private HDFacextWriter(string filename) : this()
    {
      this.filename = filename;
    }

    #endregion

    #region Auxiliary methods
    private MasterDetails FrameToMasterDetail(HDFaceFrame frame)
    {
      return new MasterDetails(frame.ToContainer(), this.ToContainer(frame));
    }

    private Container[] ToContainer(HDFaceFrame frame)
    {
      // Zero orientation yields no detail and any other orientation yields exactly one; Write
      // called outside the subscription can reach the empty case.
      if (frame.Face.Orientation.IsZero()) return new Container[0];
      return new Container[] { frame.Face.ToContainer() };
    }
    #endregion

    #region IWriter<HDFaceFrame> Members

    public bool CanWrite
    {
      get { return true; }
    }

    public bool Start(Base.IHeader header)
    {
      stopped = false;
      return !stopped;
    }

    /// <summary>
    /// </summary>
    /// <param name="frame"></param>
    /// <returns>True if the frame is successfully written to the OutputStream, false otherwise.</returns>
    public bool Write(HDFaceFrame frame)
    {
      var success = false;
      // Locking the writer keeps Write from interleaving with Stop's update of the stopped flag,
      // so no frame is buffered once Stop has set it.
      lock (writer)
      {
        // A frame is buffered only when the writer is running, the frame is non-empty and its
        // timestamp differs from the last buffered one; the return value reflects only the first
        // two checks.
        if (!stopped && (success = !frame.IsEmpty) && frame.RelativeTime.Ticks != previous.RelativeTime.Ticks)
        {
          writeableBlock.Add(FrameToMasterDetail(frame));
          // Zero marks the start time as unset, so the timestamp of the first buffered frame is
          // kept.
          initialTimestamp = initialTimestamp == 0 ? frame.RelativeTime.Ticks : initialTimestamp;
          previous = frame;
          // For example, with 11 frames, 8 are flushed here, Stop writes the other 3, and the span
          // reports 11.
          if (writeableBlock.Count == BlockBufferSize)
          {
            totalWrittenFrames += writeableBlock.Count;
            engine.WriteStream(writer, writeableBlock.ToArray());
            writeableBlock.Clear();
          }
        }
      }
      return success;
    }

    public bool PeekPrevious(ref FaceHeader header)
    {
      var result = false;
      // previous keeps its default Index of 0 until Write buffers a frame.
      if (previous.Index > 0)
      {
        header = new FaceHeader(previous.RelativeTime.Ticks);
        result = true;
      }
      return result;
    }

    public Base.FrameSpan Stop()
    {
      lock (writer)
      {
        stopped = true;
      }

      if (unsubscriber != null)
        unsubscriber.Dispose();

      if (writeableBlock.Count > 0)
      {
        totalWrittenFrames += writeableBlock.Count;
        engine.WriteStream(writer, writeableBlock.ToArray());
        writeableBlock.Clear();
      }

      // talk to the documentation in C# 5.0 in a Nutshell about try/finally when doing IDisposable incantations
      // finally also is executed either if we panic using return or goto statements :s
      using (var filestream = new FileStream(filename, FileMode.Create, FileAccess.Write))
      {
        // FileMode.Create replaces any existing file; the whole memory stream, header line
        // included, is copied into it.
        var memory = writer.BaseStream as MemoryStream;    // keep a local reference
        memory.WriteTo(filestream);
        memory.Close();
      }

      // dispose of allocated resources
      this.Dispose();

      // The span runs from the timestamp of the first buffered frame to that of the last one.
      return new Base.FrameSpan(totalWrittenFrames, initialTimestamp, previous.RelativeTime.Ticks);
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      writeableBlock.Clear();
      writer.Close();    // closes the base stream as well
    }

    /// <summary>
    /// Completion notification we are not interested because opening and
    /// closing the stream is controlled somewhere else.
    /// </summary>
    public void OnCompleted()
    {
      // Completion or an error ends the subscription without flushing; only Stop writes the file.
      unsubscriber.Dispose();
    }

    public void OnError(Exception error)
    {
      unsubscriber.Dispose();
    }

    public void OnNext(HDFaceFrame value)
    {
      this.Write(value);
    }
    #endregion
  }
}
