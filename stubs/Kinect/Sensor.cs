// Stand-in for the Kinect for Windows 2 runtime (namespace Microsoft.Kinect). These machines have
// no sensor, so this plain simulated sensor takes its place: once opened it delivers a frame every
// 1/30 s, with a changing colour and depth image and one person standing about two metres away.
// Only the types and members that ObleVex calls are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Microsoft.Kinect
{
  public struct CameraSpacePoint { public float X, Y, Z; }

  public struct DepthSpacePoint { public float X, Y; }

  public struct PointF { public float X, Y; }

  public struct Vector4 { public float X, Y, Z, W; }

  public struct CameraIntrinsics { public float FocalLengthX, FocalLengthY, PrincipalPointX, PrincipalPointY; }

  public enum ColorImageFormat { None, Rgba, Yuv, Bgra }

  [Flags]
  public enum FrameSourceTypes : uint { None = 0, Color = 1, Depth = 8 }

  public enum TrackingState { NotTracked, Inferred, Tracked }

  public enum TrackingConfidence { Low, High }

  public enum JointType
  {
    SpineBase, SpineMid, Neck, Head, ShoulderLeft, ElbowLeft, WristLeft, HandLeft, ShoulderRight, ElbowRight,
    WristRight, HandRight, HipLeft, KneeLeft, AnkleLeft, FootLeft, HipRight, KneeRight, AnkleRight, FootRight,
    SpineShoulder, HandTipLeft, ThumbLeft, HandTipRight, ThumbRight
  }

  public struct Joint
  {
    public JointType JointType;
    public CameraSpacePoint Position;
    public TrackingState TrackingState;
  }

  public struct JointOrientation
  {
    public JointType JointType;
    public Vector4 Orientation;
  }

  public sealed class FrameDescription
  {
    internal FrameDescription(int width, int height, uint bytesPerPixel)
    {
      Width = width;
      Height = height;
      BytesPerPixel = bytesPerPixel;
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public uint BytesPerPixel { get; private set; }
    public uint LengthInPixels { get { return (uint)(Width * Height); } }
  }

  public sealed class IsAvailableChangedEventArgs : EventArgs
  {
    public bool IsAvailable { get; internal set; }
  }

  /// <summary>
  /// The simulated sensor. A background thread counts frames while it is open; every frame's
  /// content is computed from its number, so readers only need the number of the latest frame.
  /// </summary>
  public sealed class KinectSensor
  {
    internal const long FrameTicks = 333333;
    internal const int DepthWidth = 512, DepthHeight = 424, ColorWidth = 1920, ColorHeight = 1080;
    static readonly KinectSensor Default = new KinectSensor();

    long latest;
    int generation;

    /// <summary>
    /// Raised on the sensor thread with the number of each new frame.
    /// </summary>
    internal event Action<long> Tick;

    KinectSensor()
    {
      ColorFrameSource = new ColorFrameSource();
      DepthFrameSource = new DepthFrameSource();
      BodyFrameSource = new BodyFrameSource(this);
      CoordinateMapper = new CoordinateMapper();
    }

    public static KinectSensor GetDefault() { return Default; }

    public string UniqueKinectId { get { return "SIMULATED-K2-0001"; } }

    public bool IsOpen { get; private set; }

    public event EventHandler<IsAvailableChangedEventArgs> IsAvailableChanged;

    public ColorFrameSource ColorFrameSource { get; private set; }

    public DepthFrameSource DepthFrameSource { get; private set; }

    public BodyFrameSource BodyFrameSource { get; private set; }

    public CoordinateMapper CoordinateMapper { get; private set; }

    internal long Latest { get { return Interlocked.Read(ref latest); } }

    public void Open()
    {
      lock (this)
      {
        if (IsOpen) return;
        IsOpen = true;
        var run = ++generation;
        new Thread(() => Run(run)) { IsBackground = true, Name = "Kinect stand-in" }.Start();
      }
      if (IsAvailableChanged != null) IsAvailableChanged(this, new IsAvailableChangedEventArgs { IsAvailable = true });
    }

    public void Close()
    {
      lock (this)
      {
        IsOpen = false;
        generation++;
      }
    }

    public MultiSourceFrameReader OpenMultiSourceFrameReader(FrameSourceTypes types)
    {
      return new MultiSourceFrameReader(this);
    }

    /// <summary>
    /// Frame numbers go on from one opening to the next, as the device clock does.
    /// </summary>
    void Run(int run)
    {
      var clock = Stopwatch.StartNew();
      for (long n = 1; ; n++)
      {
        var wait = n * FrameTicks - clock.Elapsed.Ticks;
        if (wait > 0) Thread.Sleep(TimeSpan.FromTicks(wait));
        long number;
        lock (this)
        {
          if (run != generation) return;
          number = Interlocked.Increment(ref latest);
        }
        var tick = Tick;
        if (tick != null) tick(number);
      }
    }

    internal static TimeSpan TimeOf(long frame) { return new TimeSpan(frame * FrameTicks); }
  }

  public sealed class ColorFrameSource
  {
    public FrameDescription CreateFrameDescription(ColorImageFormat format)
    {
      return new FrameDescription(KinectSensor.ColorWidth, KinectSensor.ColorHeight, 4);
    }
  }

  public sealed class DepthFrameSource
  {
    public FrameDescription FrameDescription
    {
      get { return new FrameDescription(KinectSensor.DepthWidth, KinectSensor.DepthHeight, 2); }
    }
  }

  public sealed class BodyFrameSource
  {
    readonly KinectSensor sensor;

    internal BodyFrameSource(KinectSensor sensor) { this.sensor = sensor; }

    public int BodyCount { get { return 6; } }

    public BodyFrameReader OpenReader() { return new BodyFrameReader(sensor); }
  }

  /// <summary>
  /// Hands out each frame once: AcquireLatestFrame gives null until a newer frame has arrived.
  /// </summary>
  public abstract class LatestFrameReader : IDisposable
  {
    internal readonly KinectSensor Sensor;
    long acquired;

    internal LatestFrameReader(KinectSensor sensor) { Sensor = sensor; }

    public bool IsPaused { get; set; }

    internal long Next()
    {
      var latest = Sensor.Latest;
      if (IsPaused || !Sensor.IsOpen || latest <= acquired) return 0;
      return acquired = latest;
    }

    public virtual void Dispose() { }
  }

  public sealed class BodyFrameReader : LatestFrameReader
  {
    internal BodyFrameReader(KinectSensor sensor) : base(sensor)
    {
      sensor.Tick += OnTick;
    }

    public event EventHandler<BodyFrameArrivedEventArgs> FrameArrived;

    public BodyFrame AcquireLatestFrame()
    {
      var frame = Next();
      return frame == 0 ? null : new BodyFrame(frame);
    }

    void OnTick(long frame)
    {
      var arrived = FrameArrived;
      if (arrived != null && !IsPaused) arrived(this, new BodyFrameArrivedEventArgs(frame));
    }

    public override void Dispose() { Sensor.Tick -= OnTick; }
  }

  public sealed class BodyFrameArrivedEventArgs : EventArgs
  {
    internal BodyFrameArrivedEventArgs(long frame) { FrameReference = new BodyFrameReference(frame); }

    public BodyFrameReference FrameReference { get; private set; }
  }

  public sealed class BodyFrameReference
  {
    readonly long frame;

    internal BodyFrameReference(long frame) { this.frame = frame; }

    public BodyFrame AcquireFrame() { return new BodyFrame(frame); }
  }

  public sealed class BodyFrame : IDisposable
  {
    readonly long frame;

    internal BodyFrame(long frame) { this.frame = frame; }

    public TimeSpan RelativeTime { get { return KinectSensor.TimeOf(frame); } }

    /// <summary>
    /// The floor one metre below the sensor.
    /// </summary>
    public Vector4 FloorClipPlane { get { return new Vector4 { X = 0, Y = 1, Z = 0, W = 1 }; } }

    /// <summary>
    /// Fills the array in place, creating the bodies it lacks; the first slot holds the tracked
    /// person.
    /// </summary>
    public void GetAndRefreshBodyData(IList<Body> bodies)
    {
      for (var i = 0; i < bodies.Count; i++)
      {
        if (bodies[i] == null) bodies[i] = new Body();
        bodies[i].Refresh(i == 0 ? frame : 0);
      }
    }

    public void Dispose() { }
  }

  public sealed class Body
  {
    internal const ulong PersonId = 72057594037928001;

    /// <summary>
    /// A standing pose, as x and y offsets in metres from the spine base, in JointType order.
    /// </summary>
    static readonly float[] Pose =
    {
      0, 0, 0, .3f, 0, .55f, 0, .7f, -.18f, .48f, -.25f, .22f, -.28f, 0, -.29f, -.08f,
      .18f, .48f, .25f, .22f, .28f, 0, .29f, -.08f, -.09f, -.02f, -.1f, -.48f, -.1f, -.88f, -.1f, -.95f,
      .09f, -.02f, .1f, -.48f, .1f, -.88f, .1f, -.95f, 0, .48f, -.3f, -.16f, -.26f, -.1f, .3f, -.16f, .26f, -.1f
    };

    internal Body() { }

    public bool IsTracked { get; private set; }

    public ulong TrackingId { get; private set; }

    public IReadOnlyDictionary<JointType, Joint> Joints { get; private set; }

    public IReadOnlyDictionary<JointType, JointOrientation> JointOrientations { get; private set; }

    public PointF Lean { get; private set; }

    public TrackingState LeanTrackingState { get; private set; }

    /// <summary>
    /// The person sways sideways and turns a little from frame to frame; a zero frame leaves the
    /// body untracked.
    /// </summary>
    internal void Refresh(long frame)
    {
      IsTracked = frame != 0;
      TrackingId = IsTracked ? PersonId : 0;
      var sway = (float)Math.Sin(frame / 15.0);
      var turn = Turn(frame);
      var state = IsTracked ? TrackingState.Tracked : TrackingState.NotTracked;
      Joints = Enumerable.Range(0, 25).ToDictionary(i => (JointType)i, i => new Joint
      {
        JointType = (JointType)i,
        Position = IsTracked ? new CameraSpacePoint { X = Pose[2 * i] + .05f * sway, Y = Pose[2 * i + 1], Z = 2 } : default(CameraSpacePoint),
        TrackingState = state
      });
      JointOrientations = Enumerable.Range(0, 25).ToDictionary(i => (JointType)i, i => new JointOrientation
      {
        JointType = (JointType)i,
        Orientation = IsTracked ? turn : default(Vector4)
      });
      Lean = IsTracked ? new PointF { X = .1f * sway, Y = .05f } : default(PointF);
      LeanTrackingState = state;
    }

    /// <summary>
    /// The turn of the person about the vertical axis at a frame, as a quaternion.
    /// </summary>
    internal static Vector4 Turn(long frame)
    {
      var half = .1 * Math.Sin(frame / 15.0) / 2;
      return new Vector4 { X = 0, Y = (float)Math.Sin(half), Z = 0, W = (float)Math.Cos(half) };
    }

    internal static CameraSpacePoint Head(long frame)
    {
      var body = new Body();
      body.Refresh(frame);
      return body.Joints[JointType.Head].Position;
    }
  }

  public sealed class MultiSourceFrameReader : LatestFrameReader
  {
    internal MultiSourceFrameReader(KinectSensor sensor) : base(sensor) { }

    public MultiSourceFrame AcquireLatestFrame()
    {
      var frame = Next();
      return frame == 0 ? null : new MultiSourceFrame(frame);
    }
  }

  public sealed class MultiSourceFrame
  {
    internal MultiSourceFrame(long frame)
    {
      ColorFrameReference = new ColorFrameReference(frame);
      DepthFrameReference = new DepthFrameReference(frame);
    }

    public ColorFrameReference ColorFrameReference { get; private set; }

    public DepthFrameReference DepthFrameReference { get; private set; }
  }

  public sealed class ColorFrameReference
  {
    readonly long frame;

    internal ColorFrameReference(long frame) { this.frame = frame; }

    public ColorFrame AcquireFrame() { return new ColorFrame(frame); }
  }

  public sealed class ColorFrame : IDisposable
  {
    readonly long frame;

    internal ColorFrame(long frame) { this.frame = frame; }

    public TimeSpan RelativeTime { get { return KinectSensor.TimeOf(frame); } }

    /// <summary>
    /// Writes the image as BGRA: gradients that shift with every frame.
    /// </summary>
    public void CopyConvertedFrameDataToArray(byte[] data, ColorImageFormat format)
    {
      if (format != ColorImageFormat.Bgra)
        throw new ArgumentException("Only the Bgra conversion is simulated.", "format");
      var n = (int)frame;
      for (int y = 0, i = 0; y < KinectSensor.ColorHeight; y++)
        for (var x = 0; x < KinectSensor.ColorWidth; x++, i += 4)
        {
          data[i] = (byte)((x >> 3) + n);
          data[i + 1] = (byte)((y >> 2) + 2 * n);
          data[i + 2] = (byte)(((x + y) >> 4) + 3 * n);
          data[i + 3] = 255;
        }
    }

    public void Dispose() { }
  }

  public sealed class DepthFrameReference
  {
    readonly long frame;

    internal DepthFrameReference(long frame) { this.frame = frame; }

    public DepthFrame AcquireFrame() { return new DepthFrame(frame); }
  }

  public sealed class DepthFrame : IDisposable
  {
    readonly long frame;

    internal DepthFrame(long frame) { this.frame = frame; }

    public TimeSpan RelativeTime { get { return KinectSensor.TimeOf(frame); } }

    /// <summary>
    /// Writes the depth in millimetres: about two metres, rippling from frame to frame.
    /// </summary>
    public void CopyFrameDataToArray(ushort[] data)
    {
      for (int y = 0, i = 0; y < KinectSensor.DepthHeight; y++)
        for (var x = 0; x < KinectSensor.DepthWidth; x++, i++)
          data[i] = (ushort)(1900 + ((x + y + frame) & 255));
    }

    public void Dispose() { }
  }

  /// <summary>
  /// Maps between the depth image and camera space through a pinhole model of the depth camera.
  /// </summary>
  public sealed class CoordinateMapper
  {
    internal static readonly CameraIntrinsics Depth = new CameraIntrinsics { FocalLengthX = 365, FocalLengthY = 365, PrincipalPointX = 256, PrincipalPointY = 212 };
    internal static readonly CameraIntrinsics Color = new CameraIntrinsics { FocalLengthX = 1060, FocalLengthY = 1060, PrincipalPointX = 960, PrincipalPointY = 540 };

    public CameraIntrinsics GetDepthCameraIntrinsics() { return Depth; }

    public CameraSpacePoint MapDepthPointToCameraSpace(DepthSpacePoint point, ushort depth)
    {
      var z = depth / 1000f;
      return new CameraSpacePoint
      {
        X = (point.X - Depth.PrincipalPointX) * z / Depth.FocalLengthX,
        Y = (Depth.PrincipalPointY - point.Y) * z / Depth.FocalLengthY,
        Z = z
      };
    }

    /// <summary>
    /// Projects a camera space point into an image with the given intrinsics.
    /// </summary>
    internal static PointF Project(CameraSpacePoint point, CameraIntrinsics camera)
    {
      return new PointF
      {
        X = camera.PrincipalPointX + point.X * camera.FocalLengthX / point.Z,
        Y = camera.PrincipalPointY - point.Y * camera.FocalLengthY / point.Z
      };
    }
  }
}
