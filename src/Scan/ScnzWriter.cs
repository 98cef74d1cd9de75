using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reactive.Linq; 
using System.Reactive.Concurrency;
using ObleVex.Base;
using ObleVex.Scan.Native;

namespace ObleVex.Scan
{
  #region ScnzWriter
  using Header = ObleVex.Base.Header;

  /// <summary>
  /// Writes frames to a Kinect 2 .scnz format stream.
  /// </summary>
  public sealed class ScnzWriter : Device, IWriter<Frame, PayloadHeader>, IObserver<Frame>
  {
    #region Constructor
    internal sealed class Constructor
    {
      private ScnzWriter writer;
      private Constructor() { }

      /// <summary>
      /// Use Start().New(...) first; every With/Subscribe step dereferences the writer New creates.
      /// </summary>
      internal static Constructor Start() { return new Constructor(); }

      internal Constructor New(Stream stream)
      {
        writer = new ScnzWriter(stream);
        return this;
      }

      internal Constructor New(string filename)
      {
        writer = new ScnzWriter(filename);
        return this;
      }

      internal Constructor WithDepth(FrameDesc depth)
      {
        writer.depthFrameDescription = depth;
        return this;
      }

      internal Constructor WithColor(FrameDesc color)
      {
        writer.colorFrameDescription = color;
        return this;
      }

      internal Constructor WithResolution(ImageResolution resolution)
      {
        return this;
      }
     
      internal Constructor Subscribe(IObservable<Frame> observable) 
      {
        // Immediate scheduling runs Write on the thread that emits the frame.
        writer.unsubscriber = observable.ObserveOn(Scheduler.Immediate).Subscribe(writer);
        return this;
      }

      internal ScnzWriter Construct() { return writer; }
    }
    #endregion

    #region consts
    private const string Library = "scnzpp.dll";
    /// <summary>
    /// The file extension for the scnz format.
    /// </summary>
    /// <remarks>SCanner NeZip format. Its main purpose is compression of IR-D <see cref="ObleVex.Scan.Frame"/> structures.</remarks>
    public const string Extension = ".scnz";
    private const int DefaultDepthFrameWidth = 512;
    private const int DefaultDepthFrameHeight = 424;
    private const int DefaultDepthFrameBytesPerPixel = 2;
    private const int DefaultColorFrameWidth = 1920;
    private const int DefaultColorFrameHeight = 1080;
    private const int DefaultColorFrameBytesPerPixel = 4;
    #endregion

    #region DLL signature
    [DllImport(Library, EntryPoint = "StartCompressor")]
    private static extern bool StartCompressor(
      int handle,
      CompressionType type, 
      ref CompressionParameters parameters, 
      FrameDesc colorDesc, 
      FrameDesc depthDesc);

    [DllImport(Library, EntryPoint = "StopCompressor")]
    private static extern void StopCompressor(int handle);

    [DllImport(Library, EntryPoint = "Compress")]
    private static extern bool Compress(
      int handle,
      byte[] colorBuffer,
      byte[] compressedColorBuffer,
      ref int colorBufferSize, 
      byte[] depthBuffer,
      byte[] compressedDepthBuffer,
      ref int depthBufferSize);
    #endregion

    #region fields
    private static DeviceHandle NoHandle = DeviceHandle.ScnzWriter;

    /// <summary>
    /// The backing <see cref="Stream"/> for this ScnzWriter.
    /// </summary>
    private Stream stream;
    private BinaryWriter writer;
    private Frame previous;

    /// <summary>
    /// Unsubscriber is the handle for the rx observer. It is null until this writer is subscribed to a Frame equentable.
    /// </summary>
    public IDisposable unsubscriber;

    // COMPRESSION
    private CompressionParameters parameters = new CompressionParameters
    {
      Format = ColorFormat.Bgra,
      Quality = 0.8f
    };

    //DEPTH
    //note that depth stream is in millimeters
    private FrameDesc depthFrameDescription = new FrameDesc(DefaultDepthFrameWidth, DefaultDepthFrameHeight, DefaultDepthFrameBytesPerPixel);

    //COLOR
    private FrameDesc colorFrameDescription = new FrameDesc(DefaultColorFrameWidth, DefaultColorFrameHeight, DefaultColorFrameBytesPerPixel);

    byte[] compressedColorBuffer;
    byte[] compressedDepthBuffer;
    long initialTime;
    int compressedDepthBufferSize;
    int compressedColorBufferSize;
    int totalFramesWritten;
    bool stopped;
    #endregion

    #region constructors
    /// <summary>
    /// Default constructor.
    /// </summary>
    private ScnzWriter() : base()
    {
      this.Handle = NoHandle;//Kinect2 compression / decompression does not have a native handle
      this.stopped = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.ScnzWriter"/> class.
    /// </summary>
    /// <param name="stream">Stream.</param>
    public ScnzWriter(Stream stream) : this()
    {
      this.stream = stream;
      this.writer = new BinaryWriter(this.stream);
      this.IsValid = true;//NOTE this device does not have a native handle to control its construction
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.ScnzWriter"/> class.
    /// </summary>
    /// <param name="filename">Filename.</param>
    public ScnzWriter(string filename) : this(new FileStream(filename + Extension,
                                                FileMode.Create,
                                                FileAccess.Write,
                                                FileShare.Read))
    {
    }
    #endregion
    #region IWriter Members
    /// <summary>
    /// Gets a value indicating whether this writer can write.
    /// </summary>
    /// <value><c>true</c> if can write; otherwise, <c>false</c>.</value>
    public bool CanWrite { get { return IsValid; } }

    /// <summary>
    /// Starts this writer.
    /// </summary>
    /// <param name="header">Header.</param>
    public bool Start(IHeader header)
    {
      // The header is written before the compressor is started, so a failed start still leaves a
      // header in the stream. Stop later overwrites the first int at offset 0 with the frame
      // count.
      Header.Write(this.writer, HeaderVersion.First, ScanImageCompression.JpegLZ4, header);
      this.IsValid = StartCompressor(Handle, CompressionType.Default, ref parameters, colorFrameDescription, depthFrameDescription);
      //note that worst case scenario alloc is donde once for convenience.
      this.compressedDepthBuffer = new byte[parameters.WorstCaseDepth];
      this.compressedColorBuffer = new byte[parameters.WorstCaseColor];
      this.stopped = false;
      return this.IsValid;
    }

    /// <summary>
    /// Write the specified frame.
    /// </summary>
    /// <returns>True if the frame was written to stream false otherwise</returns>
    /// <param name="frame">Frame.</param>
    /// <remarks>Override and define your own write protocol.</remarks>
    public bool Write(Frame frame)
    {
      bool written = false;
      // Write and Stop both lock the writer, so a frame is never half written while Stop sets
      // stopped.
      lock (writer) 
      {
        // A frame is skipped when its depth timestamp matches the previous written frame, which
        // drops duplicates delivered twice. Frames are also dropped before Start and after Stop.
        if (!this.stopped && this.previous.Depth.Timestamp != frame.Depth.Timestamp)
        {
          if (written = Compress(
          Handle,
          frame.Color.Data,
          this.compressedColorBuffer,
          ref this.compressedColorBufferSize,
          frame.Depth.Data,
          this.compressedDepthBuffer,
          ref this.compressedDepthBufferSize))
          {
            // Record layout: index, color timestamp, depth timestamp, color size and bytes, depth
            // size and bytes. ScnzReader reads back in this order.
            this.writer.Write(this.totalFramesWritten++);
            this.writer.Write(frame.Color.Timestamp);
            this.writer.Write(frame.Depth.Timestamp);
            this.writer.Write(this.compressedColorBufferSize);
            this.writer.Write(this.compressedColorBuffer, 0, this.compressedColorBufferSize);
            this.writer.Write(this.compressedDepthBufferSize);
            this.writer.Write(this.compressedDepthBuffer, 0, this.compressedDepthBufferSize);
            // initialTime keeps the depth timestamp of the first written frame; a timestamp of 0
            // is treated as unset.
            this.initialTime = this.initialTime == 0 ? frame.Depth.Timestamp : this.initialTime;
            this.previous = frame;
          }
        }
      }
      return written;
    }

    /// <summary>
    /// Peeks the previous frame in this rec.
    /// </summary>
    /// <returns>True is <paramref name="header"/> was filled, false otherwise.</returns>
    /// <param name="header">Parameter to store the header.</param>
    public bool PeekPrevious(ref PayloadHeader header) 
    { 
      bool hasPrevious = false;
      // Index is compared with 0 because a default Frame marks the state before anything has been
      // written.
      if (this.previous.Index > 0)
      {
        header = new PayloadHeader(
          this.previous.Index,
          this.previous.Color.Timestamp,
          this.previous.Depth.Timestamp);
        hasPrevious = true;
      }
      return hasPrevious; 
    }

    /// <summary>
    /// Stops this writer flushing any backing stream and releasing any resources.
    /// </summary>
    public FrameSpan Stop()
    {
      lock (this.writer) { this.stopped = true; }
      if (unsubscriber != null) { unsubscriber.Dispose(); }
      this.writer.Flush();
      // Setting the position of the stream back to 0 so we can write 
      // the number of frames that we have written on this "record".
      this.writer.Seek(0, SeekOrigin.Begin);
      this.writer.Write(this.totalFramesWritten);
      //Flush and dispose the stream handles
      this.Dispose();
      // The span runs from the first to the last written depth timestamp, and the count is the
      // number of frames written.
      return new FrameSpan(this.totalFramesWritten, initialTime, this.previous.Depth.Timestamp);
    }
    #endregion
    
    #region IObserver Members
    /// <summary>
    /// Notifies the observer that the provider has finished sending push-based notifications.
    /// </summary>
    public void OnCompleted() 
    {
      // unsubscriber is only set through Constructor.Subscribe, and not yet while it runs.
      if (unsubscriber != null) { unsubscriber.Dispose(); }
    }

    /// <summary>
    /// Notifies the observer that the provider has experienced an error or exception condition.
    /// </summary>
    /// <param name="error">An object that provides additional information about the error.</param>
    public void OnError(Exception error) 
    {
      if (unsubscriber != null) { unsubscriber.Dispose(); }
    }

    /// <summary>
    /// Provides the observer with new data.
    /// </summary>
    /// <param name="value">The current notification information.</param>
    public void OnNext(Frame value) 
    {
      Write(value); 
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Disposes this instance flushing its backing <see cref="Stream"/> and releasing unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      this.writer.Flush();
      this.writer.Close();
      StopCompressor(Handle);
    }
    #endregion
  }
  #endregion
}
