using System;
using System.IO;
using System.Runtime.InteropServices;
using ObleVex.Base;
using ObleVex.Scan.Native;

namespace ObleVex.Scan
{
  #region ScnzReader
  using Header = ObleVex.Base.Header;

  /// <summary>
  /// Reads frames from a Kinect 2 .scnz format stream.
  /// </summary>
  internal sealed class ScnzReader : Device, IReader<Frame, PayloadHeader>, IDisposable
  {
    #region consts
    private const string Library = "scnzpp.dll";
    private const int DefaultDepthFrameWidth = 512;
    private const int DefaultDepthFrameHeight = 424;
    private const int DefaultDepthFrameBytesPerPixel = 2;
    private const int DefaultColorFrameWidth = 1920;
    private const int DefaultColorFrameHeight = 1080;
    private const int DefaultColorFrameBytesPerPixel = 4;
    private const int DefaultBufferSize4kb = 4096;
    #endregion

    #region DLL signature
    [DllImport(Library, EntryPoint = "StartDecompressor")]
    private static extern bool StartDecompressor(
      int handle,
      CompressionType type,
      ref DecompressionParameters parameters, 
      FrameDesc colorDesc, 
      FrameDesc depthDesc);

    [DllImport(Library, EntryPoint = "StopDecompressor")]
    private static extern void StopDecompressor(int handle);

    [DllImport(Library, EntryPoint = "Decompress")]
    private static extern bool Decompress(
      int handle,
      byte[] compressedColorBuffer, 
      byte[] colorBuffer,
      ref int colorBufferSize, 
      byte[] compressedDepthBuffer, 
      byte[] depthBuffer,
      ref int depthBufferSize);
    #endregion

    #region fields
    private static DeviceHandle NoHandle = DeviceHandle.ScnzReader;

    private Stream stream;
    private BinaryReader reader;
    private bool eof;
    private long[] positions;
    private int totalFrames;
    private int currentFrame;
    private byte[] colorBufferOut;
    private byte[] depthBufferOut;
    private int nextFrameIndex;
    private int lastFrameIndex;
    private long nextColorTimestamp;
    private long nextDepthTimestamp;

    //DEPTH
    //note that depth stream is in millimeters
    private FrameDesc depthFrameDescription = new FrameDesc(DefaultDepthFrameWidth, DefaultDepthFrameHeight, DefaultDepthFrameBytesPerPixel);

    //COLOR
    private FrameDesc colorFrameDescription = new FrameDesc(DefaultColorFrameWidth, DefaultColorFrameHeight, DefaultColorFrameBytesPerPixel);

    //DECOMPRESSION
    private DecompressionParameters parameters = new DecompressionParameters
    {
      Format = ColorFormat.Bgra
    };
    #endregion

    #region ctor
    /// <summary>
    /// Default constructor.
    /// </summary>
    private ScnzReader() : base()
    {
      Handle = NoHandle;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.ScnzReader"/> class.
    /// </summary>
    /// <param name="stream">Stream.</param>
    public ScnzReader(Stream stream) : this()
    {
      this.stream = stream;
      this.reader = new BinaryReader(this.stream);
      //IsValid should be calculated after all types associated with a device
      //are constructed (i.e born valid)
      base.IsValid = (this.stream != null) && (this.stream.Length > 0) && this.reader != null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObleVex.Scan.ScnzReader"/> class.
    /// </summary>
    /// <param name="filename">Filename.</param>
    public ScnzReader(string filename) : this()
    {
      this.stream = new FileStream(
        filename,
        FileMode.Open,
        FileAccess.Read,
        FileShare.None,
        DefaultBufferSize4kb,
        FileOptions.SequentialScan);
      this.reader = new BinaryReader(this.stream);
      //IsValid should be calculated after all types associated with a device
      //are constructed (i.e born valid)
      base.IsValid = (this.stream != null) && (this.stream.Length > 0) && this.reader != null;
    }
    #endregion

    #region IReader Members
    /// <summary>
    /// Gets a value indicating whether the reader can read a next <see cref="Frame"/>.
    /// </summary>
    /// <value><c>true</c> if can read; otherwise, <c>false</c>.</value>
    public bool CanRead { get { return this.IsValid && this.totalFrames > 0 && HasNext; } }

    /// <summary>
    ///  Gets a value indicating whether the input stream is seekable and the underlying data structure have previously been parsed.
    ///  </summary>
    /// <value><c>true</c> if can seek; otherwise, <c>false</c>.</value>
    public bool CanSeek { get { return true; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ObleVex.Scan.ScnzReader"/> has a next <see cref="Frame"/>.
    /// </summary>
    /// <value><c>true</c> if has next; otherwise, <c>false</c>.</value>
    public bool HasNext { get { return this.stream.Position < this.stream.Length; } }

    /// <summary>
    /// Gets and sets the current reader position.
    /// </summary>
    /// <value>The position.</value>
    public int Position
    {
      get { return this.nextFrameIndex; }
      set
      {
        if (this.stream.CanSeek)
        {
          // Only frames whose offset has already been recorded can be sought, which is the first
          // frame and every frame reached by Read; other values leave the stream where it is.
          if(value >= 0 && value < this.positions.Length && this.positions[value] > 0)
          {
            this.stream.Position = this.positions[value];
            this.NextPayloadHeader();
          }
        }
        // eof is refreshed after any seek, so seeking back from the end makes PeekNext work again.
        this.eof = this.stream.Position >= this.stream.Length;
      }
    }

    /// <summary>
    /// Read the stream <see cref="Header"/> and parses the internal structure if possible.
    /// </summary>
    /// <returns>The total number of frames.</returns>
    /// <param name="header">Header.</param>
    /// <remarks>The internal parse of the data structure allows fast seeks and retrieval of the total number of frames.</remarks>
    public int Start(IHeader header)
    {
      this.totalFrames = Header.Read(this.reader, header);
      // Output buffers are sized from the frame descriptions the decompressor is started with:
      // 1920*1080*4 = 8294400 color bytes and 512*424*2 = 434176 depth bytes.
      this.colorBufferOut = new byte[colorFrameDescription.BufferSize];
      this.depthBufferOut = new byte[depthFrameDescription.BufferSize];
      // The decompressor is only started when the header reports frames; with zero frames nothing
      // is read and positions stays null.
      bool started = this.totalFrames > 0 && StartDecompressor(NoHandle, CompressionType.Default, ref parameters, colorFrameDescription, depthFrameDescription);
      if (started)
      {
        this.NextPayloadHeader();
        // Start has already read the first payload header, so nextFrameIndex is the first frame's
        // index; the last index is that plus totalFrames - 1, e.g. 10 frames starting at index 1
        // give lastFrameIndex 10.
        this.lastFrameIndex = (this.totalFrames - 1) + this.nextFrameIndex;
      }
      if (IsValid && this.totalFrames > 0)
      {
        //we are reserving/allocating unused space to make sure Read(frameIndex)
        //is behaving properly at first call. Same as Position.set when making
        //enough space to host first and last frame positions
        this.positions = new long[this.totalFrames + 3];
        // we wan to store this initial frame
        this.currentFrame = this.nextFrameIndex;
        // The first payload header has already been consumed, so its offset is the current
        // position minus the header size; Position.set seeks there and rereads it.
        this.positions[this.currentFrame] = this.stream.Position - PayloadHeader.SizeOf;
      }
      return totalFrames;
    }

    /// <summary>
    /// Reads and decompress the next <paramref name="frame"/> from the stream.
    /// </summary>
    /// <param name="frame">Frame.</param>
    public bool Read(ref Frame frame)
    {
      int cColorBufferSize;
      var cColorBuffer = this.ReadCompressedBuffer(out cColorBufferSize);
      int cDepthBufferSize;
      var cDepthBuffer = this.ReadCompressedBuffer(out cDepthBufferSize);
      // The decoded frame goes into shared output buffers; the Frame built below refers to them
      // and is overwritten by the next Read.
      bool decompressed = Decompress(NoHandle, cColorBuffer, this.colorBufferOut, ref cColorBufferSize, cDepthBuffer, this.depthBufferOut, ref cDepthBufferSize);
      frame = new Frame(this.nextFrameIndex, this.nextColorTimestamp, this.colorBufferOut, this.nextDepthTimestamp, this.depthBufferOut);
      // On the last frame no further header exists, so reading one would run past the end; eof is
      // set instead and PeekNext then reports nothing.
      if (this.nextFrameIndex != this.lastFrameIndex) // we are not at the last frame
      {
        // The offset recorded here is the stream position before the next payload header is read,
        // so it points at that frame's header, which is where Position.set seeks.
        if(this.nextFrameIndex >= 0 && this.nextFrameIndex + 1 < positions.Length &&
           positions[this.nextFrameIndex + 1] <= 0) // we dont have stored this frame yet
        {
          positions[this.nextFrameIndex + 1] = this.stream.Position;
        }
        this.NextPayloadHeader();
      }
      else // we must be at the last frame
      {
        this.eof = true;
      }
      return decompressed;
    }

    /// <summary>
    /// Reads the next available <see cref="PayloadHeader"/> without advancing the reader.
    /// </summary>
    /// <returns><c>true</c>, if next was peeked, <c>false</c> otherwise.</returns>
    public bool PeekNext(ref PayloadHeader header)
    {
      if (!eof) { header = new PayloadHeader(nextFrameIndex, nextColorTimestamp, nextDepthTimestamp); }
      return !eof;
    }

    /// <summary>
    /// Stops the reader flushing its backing <see cref="Stream"/> and releasing internal resources.
    /// </summary>
    public void Stop()
    {
      // The reader is closed first and the native decompressor stopped after it; both use the
      // fixed device handle since there is no per-instance native handle.
      this.Dispose();
      StopDecompressor(NoHandle);
    }
    #endregion

    #region helpers
    private byte[] ReadCompressedBuffer(out int size)
    {
      size = this.reader.ReadInt32();
      // The size is checked against the bytes left in the stream, so a corrupt length throws
      // instead of allocating a large buffer.
      if (size < 0 || size > this.stream.Length - this.stream.Position)
      {
        throw new InvalidDataException("Invalid compressed buffer size.");
      }
      var buffer = this.reader.ReadBytes(size);
      if (buffer.Length != size)
      {
        throw new EndOfStreamException();
      }
      return buffer;
    }

    private void NextPayloadHeader()
    {
      // Payload header layout: int32 frame index, int64 color timestamp, int64 depth timestamp,
      // matching what ScnzWriter.Write emits.
      nextFrameIndex = reader.ReadInt32();
      nextColorTimestamp = reader.ReadInt64();
      nextDepthTimestamp = reader.ReadInt64();
    }

    /// <summary>
    /// Disposes the <see cref="ObleVex.Scan.ScnzReader"/> flushing its backing 
    /// <see cref="BinaryReader"/> and releasing internal resources.
    /// </summary>
    public void Dispose()
    {
      if (this.reader != null)
      {
        this.reader.Close();
        this.IsValid = false;
      }
    }
    #endregion
  }
  #endregion
}
