// Stand-in for the Kinect for Windows 2 face runtime (namespace Microsoft.Kinect.Face). It follows
// the simulated person of the sensor stand-in: face frames for a source that tracks that person,
// an HD face alignment that follows the head, a small face mesh, and a model builder that
// completes after a few seconds of tracked frames. Only the members that ObleVex calls are here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Kinect.Face
{
  public enum FacePointType { EyeLeft, EyeRight, Nose, MouthCornerLeft, MouthCornerRight }

  [Flags]
  public enum FaceFrameFeatures
  {
    BoundingBoxInInfraredSpace = 1, PointsInInfraredSpace = 2, BoundingBoxInColorSpace = 4,
    PointsInColorSpace = 8, RotationOrientation = 16, Happy = 32, RightEyeClosed = 64, LeftEyeClosed = 128,
    MouthOpen = 256, LookingAway = 1024, Glasses = 2048
  }

  public enum FaceAlignmentQuality { High, Low }

  [Flags]
  public enum FaceModelBuilderAttributes { SkinColor = 1, HairColor = 2 }

  public enum FaceModelBuilderCaptureStatus { LostFaceTrack, GoodFrameCollected }

  [Flags]
  public enum FaceModelBuilderCollectionStatus
  {
    Complete = 0, MoreFramesNeeded = 1, FrontViewFramesNeeded = 2, LeftViewsNeeded = 4, RightViewsNeeded = 8,
    TiltedUpViewsNeeded = 16
  }

  public struct RectI { public int Left, Top, Right, Bottom; }

  public sealed class FaceFrameResult
  {
    /// <summary>
    /// Eyes, nose and mouth corners as offsets in metres from the head joint.
    /// </summary>
    static readonly float[] Offsets = { -.03f, .03f, .03f, .03f, 0, 0, -.025f, -.04f, .025f, -.04f };

    internal FaceFrameResult(long frame)
    {
      TrackingId = Body.PersonId;
      RelativeTime = KinectSensor.TimeOf(frame);
      FaceRotationQuaternion = Body.Turn(frame);
      var head = Body.Head(frame);
      Func<CameraIntrinsics, IReadOnlyDictionary<FacePointType, PointF>> points = camera =>
        Enumerable.Range(0, 5).ToDictionary(i => (FacePointType)i, i => CoordinateMapper.Project(
          new CameraSpacePoint { X = head.X + Offsets[2 * i], Y = head.Y + Offsets[2 * i + 1], Z = head.Z }, camera));
      FacePointsInColorSpace = points(CoordinateMapper.Color);
      FacePointsInInfraredSpace = points(CoordinateMapper.Depth);
      FaceBoundingBoxInColorSpace = Box(FacePointsInColorSpace.Values, 30);
      FaceBoundingBoxInInfraredSpace = Box(FacePointsInInfraredSpace.Values, 10);
    }

    public ulong TrackingId { get; private set; }

    public TimeSpan RelativeTime { get; private set; }

    public Vector4 FaceRotationQuaternion { get; private set; }

    public RectI FaceBoundingBoxInColorSpace { get; private set; }

    public RectI FaceBoundingBoxInInfraredSpace { get; private set; }

    public IReadOnlyDictionary<FacePointType, PointF> FacePointsInColorSpace { get; private set; }

    public IReadOnlyDictionary<FacePointType, PointF> FacePointsInInfraredSpace { get; private set; }

    static RectI Box(IEnumerable<PointF> points, int margin)
    {
      return new RectI
      {
        Left = (int)points.Min(p => p.X) - margin,
        Top = (int)points.Min(p => p.Y) - margin,
        Right = (int)points.Max(p => p.X) + margin,
        Bottom = (int)points.Max(p => p.Y) + margin
      };
    }
  }

  public sealed class FaceFrameSource : IDisposable
  {
    readonly KinectSensor sensor;

    public FaceFrameSource(KinectSensor sensor, ulong initialTrackingId, FaceFrameFeatures features)
    {
      this.sensor = sensor;
      TrackingId = initialTrackingId;
    }

    public ulong TrackingId { get; set; }

    /// <summary>
    /// True while the tracking id is that of a tracked body.
    /// </summary>
    public bool IsTrackingIdValid { get { return TrackingId == Body.PersonId && sensor.IsOpen; } }

    public FaceFrameReader OpenReader() { return new FaceFrameReader(this, sensor); }

    public void Dispose() { }
  }

  public sealed class FaceFrameReader : LatestFrameReader
  {
    internal FaceFrameReader(FaceFrameSource source, KinectSensor sensor) : base(sensor) { FaceFrameSource = source; }

    public FaceFrameSource FaceFrameSource { get; private set; }

    public FaceFrame AcquireLatestFrame()
    {
      var frame = Next();
      return frame == 0 ? null : new FaceFrame(frame, FaceFrameSource.IsTrackingIdValid);
    }
  }

  public sealed class FaceFrame : IDisposable
  {
    internal FaceFrame(long frame, bool tracked)
    {
      DepthFrameReference = new DepthFrameReference(frame);
      FaceFrameResult = tracked ? new FaceFrameResult(frame) : null;
    }

    public FaceFrameResult FaceFrameResult { get; private set; }

    public DepthFrameReference DepthFrameReference { get; private set; }

    public void Dispose() { }
  }

  public sealed class FaceAlignment
  {
    public CameraSpacePoint HeadPivotPoint { get; internal set; }

    public Vector4 FaceOrientation { get; internal set; }

    public FaceAlignmentQuality Quality { get; internal set; }
  }

  /// <summary>
  /// A small face mesh: an octahedron whose size comes from the model's scale.
  /// </summary>
  public sealed class FaceModel : IDisposable
  {
    static readonly uint[] Triangles = { 0, 2, 4, 2, 1, 4, 1, 3, 4, 3, 0, 4, 2, 0, 5, 1, 2, 5, 3, 1, 5, 0, 3, 5 };
    readonly float scale;

    internal FaceModel(float scale) { this.scale = scale; }

    public IReadOnlyList<uint> TriangleIndices { get { return Triangles; } }

    /// <summary>
    /// The mesh turned by the alignment's orientation and placed at its head pivot; a zero
    /// orientation leaves it unturned.
    /// </summary>
    public IReadOnlyList<CameraSpacePoint> CalculateVerticesForAlignment(FaceAlignment alignment)
    {
      var q = alignment.FaceOrientation;
      if (q.X == 0 && q.Y == 0 && q.Z == 0 && q.W == 0) q.W = 1;
      var p = alignment.HeadPivotPoint;
      return Enumerable.Range(0, 6).Select(i =>
      {
        var v = new float[3];
        v[i / 2] = (i % 2 == 0 ? -.1f : .1f) * scale;
        // v' = v + 2 w (u x v) + 2 u x (u x v), for the unit quaternion (u, w)
        float tx = 2 * (q.Y * v[2] - q.Z * v[1]), ty = 2 * (q.Z * v[0] - q.X * v[2]), tz = 2 * (q.X * v[1] - q.Y * v[0]);
        return new CameraSpacePoint
        {
          X = p.X + v[0] + q.W * tx + q.Y * tz - q.Z * ty,
          Y = p.Y + v[1] + q.W * ty + q.Z * tx - q.X * tz,
          Z = p.Z + v[2] + q.W * tz + q.X * ty - q.Y * tx
        };
      }).ToArray();
    }

    public void Dispose() { }
  }

  public sealed class FaceModelData : IDisposable
  {
    readonly int frames;

    internal FaceModelData(int frames) { this.frames = frames; }

    /// <summary>
    /// The collected frames refine the mesh's size.
    /// </summary>
    public FaceModel ProduceFaceModel() { return new FaceModel(1 + 1f / frames); }

    public void Dispose() { }
  }

  public sealed class FaceModelBuilderCaptureStatusChangedEventArgs : EventArgs
  {
    public FaceModelBuilderCaptureStatus PreviousCaptureStatus { get; internal set; }
  }

  public sealed class FaceModelBuilderCollectionStatusChangedEventArgs : EventArgs
  {
    public FaceModelBuilderCollectionStatus PreviousCollectionStatus { get; internal set; }
  }

  public sealed class FaceModelBuilderCollectionCompletedEventArgs : EventArgs
  {
    public FaceModelData ModelData { get; internal set; }
  }

  /// <summary>
  /// Collects the frames in which its source tracks the person: each 20 of them clear one of the
  /// views still needed, and collection completes once none is left.
  /// </summary>
  public sealed class FaceModelBuilder : IDisposable
  {
    const int FramesPerView = 20;
    readonly HighDefinitionFaceFrameSource source;
    readonly KinectSensor sensor;
    int collected;

    internal FaceModelBuilder(HighDefinitionFaceFrameSource source, KinectSensor sensor)
    {
      this.source = source;
      this.sensor = sensor;
      CaptureStatus = FaceModelBuilderCaptureStatus.LostFaceTrack;
      CollectionStatus = (FaceModelBuilderCollectionStatus)31;
    }

    public FaceModelBuilderCaptureStatus CaptureStatus { get; private set; }

    public FaceModelBuilderCollectionStatus CollectionStatus { get; private set; }

    public event EventHandler<FaceModelBuilderCaptureStatusChangedEventArgs> CaptureStatusChanged;

    public event EventHandler<FaceModelBuilderCollectionStatusChangedEventArgs> CollectionStatusChanged;

    public event EventHandler<FaceModelBuilderCollectionCompletedEventArgs> CollectionCompleted;

    public void BeginFaceDataCollection() { sensor.Tick += OnTick; }

    void OnTick(long frame)
    {
      var tracked = source.TrackingId == Body.PersonId;
      var capture = tracked ? FaceModelBuilderCaptureStatus.GoodFrameCollected : FaceModelBuilderCaptureStatus.LostFaceTrack;
      if (capture != CaptureStatus)
      {
        var previous = CaptureStatus;
        CaptureStatus = capture;
        if (CaptureStatusChanged != null) CaptureStatusChanged(this, new FaceModelBuilderCaptureStatusChangedEventArgs { PreviousCaptureStatus = previous });
      }
      if (!tracked || ++collected % FramesPerView != 0) return;
      var before = CollectionStatus;
      // Clears the lowest view still needed.
      CollectionStatus &= CollectionStatus - 1;
      if (CollectionStatusChanged != null) CollectionStatusChanged(this, new FaceModelBuilderCollectionStatusChangedEventArgs { PreviousCollectionStatus = before });
      if (CollectionStatus != FaceModelBuilderCollectionStatus.Complete) return;
      sensor.Tick -= OnTick;
      if (CollectionCompleted != null) CollectionCompleted(this, new FaceModelBuilderCollectionCompletedEventArgs { ModelData = new FaceModelData(collected) });
    }

    public void Dispose() { sensor.Tick -= OnTick; }
  }

  public sealed class HighDefinitionFaceFrameSource
  {
    readonly KinectSensor sensor;

    public HighDefinitionFaceFrameSource(KinectSensor sensor)
    {
      this.sensor = sensor;
      FaceModel = new FaceModel(1);
    }

    public ulong TrackingId { get; set; }

    public FaceModel FaceModel { get; private set; }

    public HighDefinitionFaceFrameReader OpenReader() { return new HighDefinitionFaceFrameReader(this, sensor); }

    public FaceModelBuilder OpenModelBuilder(FaceModelBuilderAttributes attributes) { return new FaceModelBuilder(this, sensor); }
  }

  public sealed class HighDefinitionFaceFrameReader : LatestFrameReader
  {
    readonly HighDefinitionFaceFrameSource source;

    internal HighDefinitionFaceFrameReader(HighDefinitionFaceFrameSource source, KinectSensor sensor) : base(sensor) { this.source = source; }

    /// <summary>
    /// Gives frames only while the source tracks the person.
    /// </summary>
    public HighDefinitionFaceFrame AcquireLatestFrame()
    {
      if (source.TrackingId != Body.PersonId) return null;
      var frame = Next();
      return frame == 0 ? null : new HighDefinitionFaceFrame(frame);
    }
  }

  public sealed class HighDefinitionFaceFrame : IDisposable
  {
    readonly long frame;

    internal HighDefinitionFaceFrame(long frame) { this.frame = frame; }

    public TimeSpan RelativeTime { get { return KinectSensor.TimeOf(frame); } }

    /// <summary>
    /// The alignment follows the head: its pivot sits 5 cm below the head joint.
    /// </summary>
    public void GetAndRefreshFaceAlignmentResult(FaceAlignment alignment)
    {
      var head = Body.Head(frame);
      head.Y -= .05f;
      alignment.HeadPivotPoint = head;
      alignment.FaceOrientation = Body.Turn(frame);
      alignment.Quality = FaceAlignmentQuality.High;
    }

    public void Dispose() { }
  }
}
