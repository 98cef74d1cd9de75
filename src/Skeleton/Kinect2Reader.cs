using System.Linq;
using ObleVex.Base;
using K2 = Microsoft.Kinect;

namespace ObleVex.Skeleton
{
  #region Kinect2Reader
  /// <summary>
  /// Kinect2 reader.
  /// </summary>
  internal sealed class Kinect2Reader : Device, IReader<SkeletonFrame, SkeletonHeader>
  {
    private K2.KinectSensor sensor;

    // Reader for body frames
    private K2.BodyFrameReader reader;

    // Store for the skeletons in the latest frame
    private K2.Body[] bodies;
    private int frames;

    public Kinect2Reader() 
    {
      this.sensor = K2.KinectSensor.GetDefault();
      // The body array is sized once to the sensor's maximum body count and reused by
      // GetAndRefreshBodyData.
      this.bodies = new K2.Body[this.sensor.BodyFrameSource.BodyCount];
    }

    #region IReader Members
    /// <summary>
    /// Gets a value indicating whether the reader can read a next frame.
    /// </summary>
    /// <value><c>true</c> if can read; otherwise, <c>false</c>.</value>
    public bool CanRead { get { return this.sensor.IsOpen && !this.reader.IsPaused; } }

    /// <summary>
    ///  Gets a value indicating whether the input stream is seekable and the underlying data structure have previously been parsed.
    ///  </summary>
    /// <value><c>true</c> if can seek; otherwise, <c>false</c>.</value>
    public bool CanSeek { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ObleVex.Skeleton.Kinect2Reader"/> has a next frame available.
    /// </summary>
    /// <value><c>true</c> if has next; otherwise, <c>false</c>.</value>
    public bool HasNext { get { return !this.reader.IsPaused; } }

    /// <summary>
    /// Gets and sets the current reader position.
    /// </summary>
    public int Position { get { return int.MaxValue; } set { } }

    /// <summary>
    /// Read the stream <see cref="ObleVex.Base.Header"/> and parses the internal structure if possible.
    /// </summary>
    /// <returns>The total number of frames that can be read.</returns>
    /// <param name="header">Header.</param>
    /// <remarks>The internal parse of the data structure allows fast seeks and retrieval of the total number of frames.</remarks>
    public int Start(IHeader header) 
    {
      if (!this.sensor.IsOpen) { this.sensor.Open(); }
      this.reader = this.sensor.BodyFrameSource.OpenReader();
      return int.MaxValue;  // we can read_forever
    }

    /// <summary>
    /// Tries to read the next <see cref="Skeleton"/> from the stream.
    /// </summary>
    /// <param name="frame">Next available skeleton.</param>
    /// <remarks> The next available skeleketon is determined via <see cref=" Skeleton.TrySeekKey"/>
    /// and <see cref="Skeleton.HasNext"/> prior to calling this method.</remarks>
    public bool Read(ref SkeletonFrame frame)
    {
      // The incoming frame's time is kept so a missing, repeated or older sensor frame can be
      // detected below.
      long timestamp = frame.RelativeTime.Ticks;
      using (var bodyFrame = reader.AcquireLatestFrame())
      {
        if (bodyFrame != null)
        {
          bodyFrame.GetAndRefreshBodyData(this.bodies);
          frame = new SkeletonFrame(
             ++frames,
             this.bodies.Where(body => body.IsTracked).ToArray(),
             bodyFrame.FloorClipPlane,
             bodyFrame.RelativeTime);
        }
      }
      //yes this line is to avoid repeated capture of skeleton frames
      //upon each game loop making the reading of skeletons more 
      //kinect sensor driven
      return frame.RelativeTime.Ticks > timestamp ;
    }

    public bool PeekNext(ref SkeletonHeader header) 
    { 
      return true;
    }
    
    public void Stop() 
    { 
      Dispose();
    }

    /// <summary>
    /// Disposes the <see cref="Kinect2Reader"/> flushiing its internal data structure
    /// and releasing unmanaged resources.
    /// </summary>
    public void Dispose() 
    {
      // reader is only created in Start, so before Start only the sensor is closed.
      if (reader != null) reader.Dispose();
      this.sensor.Close(); 
    }
    #endregion
  }
  #endregion
}
