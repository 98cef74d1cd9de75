using FileHelpers;
using Microsoft.Kinect;
using Microsoft.Kinect.Face;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
namespace ObleVex.Face
{
  /// <summary>
  /// A detected face specification.
  /// </summary>
  public sealed class Face
  {
    private FaceFrameResult result;
    private CameraIntrinsics cameraIntrinsics;

    /// <summary>
    /// Constructs a face specification.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="nose"></param>
    /// <param name="lefteye"></param>
    /// <param name="righteye"></param>
    /// <param name="leftmouth"></param>
    /// <param name="rightmouth"></param>
    public Face(
      ulong id,
      Vector3 nose,
      Vector3 lefteye,
      Vector3 righteye,
      Vector3 leftmouth,
      Vector3 rightmouth,
      Quaternion orientation
    )
    {
      this.ID = id;
      this.Nose = nose;
      this.EyeLeft = lefteye;
      this.EyeRight = righteye;
      this.MouthLeft = leftmouth;
      this.MouthRight = rightmouth;
      this.Orientation = orientation;
    }

    /// <summary>
    /// Constructs a face specification.
    /// </summary>
    /// <param name="face"></param>
    /// <param name="depthdata"></param>
    /// <param name="mapper"></param>
    public Face(FaceFrameResult face, IReadOnlyList<ushort> depthdata, CoordinateMapper mapper)
    {
      this.ID = face.TrackingId;
      var colorbbox = face.FaceBoundingBoxInColorSpace;
      this.ColorBBox = new Rect(
        new Point(colorbbox.Left, colorbbox.Top),
        new Point(colorbbox.Right, colorbbox.Bottom));
      var depthbbox = face.FaceBoundingBoxInInfraredSpace;
      this.DepthBBox = new Rect(
        new Point(depthbbox.Left, depthbbox.Top),
        new Point(depthbbox.Right, depthbbox.Bottom));
      var o = face.FaceRotationQuaternion;
      this.Orientation = new Quaternion(o.X, o.Y, o.Z, o.W);
      // Keeps only the point values, in the dictionary's enumeration order.
      this.ColorPoints2D = face.FacePointsInColorSpace.Select(kvp => kvp.Value).ToArray();
      // The key points are taken from infrared space rather than color space because they are
      // projected through the depth buffer, which shares the infrared image's coordinates.
      this.Nose = ToPoint3D(face.FacePointsInInfraredSpace[FacePointType.Nose], depthdata, mapper);
      this.EyeLeft = ToPoint3D(face.FacePointsInInfraredSpace[FacePointType.EyeLeft], depthdata, mapper);
      this.EyeRight = ToPoint3D(face.FacePointsInInfraredSpace[FacePointType.EyeRight], depthdata, mapper);
      this.MouthLeft = ToPoint3D(face.FacePointsInInfraredSpace[FacePointType.MouthCornerLeft], depthdata, mapper);
      this.MouthRight = ToPoint3D(face.FacePointsInInfraredSpace[FacePointType.MouthCornerRight], depthdata, mapper);
    }

    Vector3 ToPoint3D(PointF point2d, IReadOnlyList<ushort> depthdata, CoordinateMapper mapper)
    {
      DepthSpacePoint depthPoint;
      depthPoint.X = point2d.X;
      depthPoint.Y = point2d.Y;
      // The depth buffer is indexed row-major with a fixed row width of 512, so the point must lie
      // inside the depth image; coordinates are truncated, e.g. (100.7, 20.2) reads index 20 * 512
      // + 100 = 10340.
      ushort depth = depthdata[(int)point2d.Y * 512 + (int)point2d.X];
      // The depth value sampled at the truncated pixel is passed together with the unrounded 2D
      // point, so the camera-space result keeps sub-pixel X and Y.
      CameraSpacePoint point3d = mapper.MapDepthPointToCameraSpace(depthPoint, depth);
      return new Vector3(point3d.X, point3d.Y, point3d.Z);
    }

    /// <summary>
    /// Points
    /// </summary>
    public IEnumerable<Vector3> FacePoints
    {
      // Yields eye left, eye right, nose, mouth left, mouth right; callers that index by position
      // depend on this order.
      get
      {
        yield return EyeLeft;
        yield return EyeRight;
        yield return Nose;
        yield return MouthLeft;
        yield return MouthRight;
      }
    }

    /// <summary>
    /// The center point between both eyes and the nose and the center of the mouth.
    /// </summary>
    public Vector3 CenterPoint
    {
      get
      {
        // Plain average of the five key points, with both mouth corners weighted like the single
        // nose point.
        return (Nose + EyeLeft + EyeRight + MouthRight + MouthLeft) / 5;
      }
    }

    /// <summary>
    /// ID
    /// </summary>
    public ulong ID { get; private set; }

    /// <summary>
    /// The face's bounding box within the color image's coordinate system.
    /// </summary>
    public Rect ColorBBox { get; private set; }

    /// <summary>
    /// The face's bounding box within the depth image's coordinate system.
    /// </summary>
    public Rect DepthBBox { get; private set; }

    /// <summary>
    /// The 2D points in color space.
    /// </summary>
    public IEnumerable<PointF> ColorPoints2D { get; private set; }

    /// <summary>
    /// The 3D points in depth space.
    /// </summary>
    public IEnumerable<CameraSpacePoint> DepthPoints3D { get; private set; }

    /// <summary>
    /// Orientation
    /// </summary>
    public Quaternion Orientation { get; private set; }

    /// <summary>
    /// Nose
    /// </summary>
    public Vector3 Nose { get; private set; }

    /// <summary>
    /// EyeLeft
    /// </summary>
    public Vector3 EyeLeft { get; private set; }

    /// <summary>
    /// EyeRight
    /// </summary>
    public Vector3 EyeRight { get; private set; }

    /// <summary>
    /// MouthLeft
    /// </summary>
    public Vector3 MouthLeft { get; private set; }

    /// <summary>
    /// MouthRight
    /// </summary>
    public Vector3 MouthRight { get; private set; }
  }

  /// <summary>
  /// Represents a detected <see cref="Face"/> frame. 
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{FaceCount} Faces(s) @ {RelativeTime.Ticks}")]
  public struct HDFaceFrame
  {
    readonly Int32 index;
    readonly TimeSpan relativeTime;
    readonly HDFace face;

    #region Properties

    /// <summary>
    /// Time stamps for the frame.
    /// </summary>
    public TimeSpan RelativeTime
    {
      get { return relativeTime; }
    }

    /// <summary>
    /// The number of duplicated faces in the frame. 
    /// </summary>
    public Int32 FaceCount
    {
      get
      {
        // An HD frame holds at most one face, so the count is either 0 or 1.
        if (face != null)
        {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Returns the zero-based index of this frame in the Sequence that created it.
    /// </summary>
    public int Index
    {
      get { return index; }
    }

    /// <summary>
    /// Gets a value indicating whether this frame is empty.
    /// </summary>
    public Boolean IsEmpty
    {
      get { return face == null; }
    }

    /// <summary>
    /// The face in the frame.
    /// </summary>
    public HDFace Face
    {
      get { return face; }
    }
    #endregion //Properties

    #region Constructors

    /// <summary>
    /// Constructs a frame 
    /// </summary>
    /// <param name="index"></param>
    /// <param name="id"></param>
    /// <param name="alignment"></param>
    /// <param name="model"></param>
    public HDFaceFrame(Int32 index, TimeSpan relativeTime, ulong id, FaceAlignment alignment, FaceModel model)
    {
      this.index = index;
      this.relativeTime = relativeTime;
      // Vertices are computed once here from the model for this alignment and stored with the
      // face.
      this.face = new HDFace(id, alignment, model.CalculateVerticesForAlignment(alignment));
    }

    /// <summary>
    /// Constructs a frame 
    /// </summary>
    /// <param name="index"></param>
    /// <param name="face"></param>
    public HDFaceFrame(Int32 index, TimeSpan relativeTime, HDFace face)
    {
      this.index = index;
      this.relativeTime = relativeTime;
      this.face = face;
    }

    #endregion //Constructors
  }

  /// <summary>
  /// Represents a detected <see cref="Face"/> frame in a <see cref="Player"/>. 
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{FaceCount} Faces(s) @ {RelativeTime.Ticks}")]
  public struct FaceFrame
  {
    readonly Int32 index;
    readonly TimeSpan relativeTime;
    readonly Face[] faces;

    #region Properties

    /// <summary>
    /// Time stamps for the frame.
    /// </summary>
    public TimeSpan RelativeTime
    {
      get { return relativeTime; }
    }

    /// <summary>
    /// The number of duplicated faces in the frame. 
    /// </summary>
    public Int32 FaceCount
    {
      get
      {
        if (faces != null)
        {
          return faces.Length;
        }
        return 0;
      }
    }

    /// <summary>
    /// Returns the zero-based index of this frame in the Sequence that created it.
    /// </summary>
    public int Index
    {
      get { return index; }
    }

    /// <summary>
    /// Gets a value indicating whether this frame is empty.
    /// </summary>
    public Boolean IsEmpty
    {
      // Both a null array (default struct) and a zero-length array count as empty.
      get { return faces == null || faces.Length == 0; }
    }

    /// <summary>
    /// The faces in the frame.
    /// </summary>
    public IEnumerable<Face> Faces
    {
      get { return faces; }
    }
    #endregion //Properties

    #region Constructors

    /// <summary>
    /// Constructs a face frame.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="relativeTime"></param>
    /// <param name="depthdata"></param>
    /// <param name="results"></param>
    /// <param name="mapper"></param>
    public FaceFrame(
      int index,
      TimeSpan relativeTime,
      IReadOnlyList<ushort> depthdata,
      FaceFrameResult[] results, 
      CoordinateMapper mapper)
    {
      this.index = index;
      this.relativeTime = relativeTime;
      // One Face per result; an empty results array gives an empty, not null, faces array, which
      // IsEmpty treats as empty.
      this.faces = (from result in results select new Face(result, depthdata, mapper)).ToArray();
    }

    /// <summary>
    /// Constructs a face frame 
    /// </summary>
    /// <param name="index"></param>
    /// <param name="faces"></param>
    public FaceFrame(Int32 index, TimeSpan relativeTime, Face[] faces)
    {
      this.index = index;
      this.relativeTime = relativeTime;
      this.faces = faces;
    }

    #endregion //Constructors
  }

  /// <summary>
  /// Represents a full detected <see cref="GroupFaceFrame"/>
  /// </summary>
  public struct GroupFaceFrame
  {
    /// <summary>
    /// The starting index of the frame
    /// </summary>
    public readonly int Index;

    /// <summary>
    /// The sync result information of the frame.
    /// </summary>
    public readonly ObleVex.Base.SyncResult Sync;

    /// <summary>
    /// A collection of frames containing the faces
    /// </summary>
    public readonly FaceFrame[] Frames;
    /// <summary>
    /// Constructs a typed group frame instance.
    /// </summary>
    /// <param name="sync">Sync information for the frame.</param>
    /// <param name="frames">Collection of frames</param>
    public GroupFaceFrame(ObleVex.Base.SyncResult sync, FaceFrame[] frames)
    {
      this.Sync = sync;
      this.Frames = frames;
      // With no frames the starting index falls back to zero rather than throwing from Min.
      this.Index = frames.Any() ? frames.Min(frame => frame.Index) : 0;
    }
  }

  /// <summary>
  /// Represents a full detected <see cref="GroupHDFaceFrame"/>
  /// </summary>
  public struct GroupHDFaceFrame
  {
    /// <summary>
    /// The starting index of the frame
    /// </summary>
    public readonly int Index;

    /// <summary>
    /// The sync result information of the frame.
    /// </summary>
    public readonly ObleVex.Base.SyncResult Sync;

    /// <summary>
    /// A collection of frames containing the faces
    /// </summary>
    public readonly HDFaceFrame[] Frames;
    /// <summary>
    /// Constructs a typed group frame instance.
    /// </summary>
    /// <param name="sync">Sync information for the frame.</param>
    /// <param name="frames">Collection of frames</param>
    public GroupHDFaceFrame(ObleVex.Base.SyncResult sync, HDFaceFrame[] frames)
    {
      this.Sync = sync;
      this.Frames = frames;
      // With no frames the starting index falls back to zero rather than throwing from Min.
      this.Index = frames.Any() ? frames.Min(frame => frame.Index) : 0;
    }
  }
}

namespace ObleVex.Face.Facext
{
  [FileHelpers.DelimitedRecordAttribute("\t")]
  sealed class FaceContainer
  {
    /// <summary>
    /// When the ID column is empty on read, ulong.MaxValue is used instead.
    /// </summary>
    [FieldNullValue(ulong.MaxValue)]
    public ulong ID;

    /// <summary>
    /// Each point goes on its own line, so one record spans several lines in the file.
    /// </summary>
    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> Nose;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> LeftEye;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> RightEye;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> MouthLeft;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> MouthRight;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 4)]
    public IReadOnlyList<float> Orientation;

    sealed class PointConverter: ConverterBase
    {
      int count;
      static char[] delimiter = { ' ' };
      /// <summary>
      /// A fixed decimal separator keeps the files readable and writable regardless of the current
      /// culture.
      /// </summary>
      static NumberFormatInfo ni = new NumberFormatInfo
      {
        NumberDecimalSeparator = ".",
        NumberDecimalDigits = 6
      };

      public override object StringToField(string from)
      {
        var result = new float[count];
        // Splitting with a count limit keeps any surplus text in the last element, so a field with
        // extra values fails to parse instead of being silently truncated; fewer values than count
        // throws on indexing.
        var parsed = from.Split(delimiter, count);
        for (int i = 0; i < count; i++)
          result[i] = float.Parse(parsed[i], ni);
        return result;
      }

      public override string FieldToString(object from)
      {
        var field = from as float[];
        // Values are written space-separated in the same order StringToField expects; Aggregate
        // throws on an empty array.
        return field.Select(f => f.ToString(ni)).Aggregate((s1, s2) => s1 + " " + s2);
      }

      public PointConverter(int count)
      {
        this.count = count;
      }
    }

    public FaceContainer() { }

    /// <summary>
    /// Convert this container into a full Face 
    /// </summary>
    /// <returns></returns>
    internal Face ToFace()
    {
      // Each array must hold at least three values, four for Orientation; PointConverter
      // guarantees this for parsed records.
      return new Face(
        this.ID,
        new OpenTK.Vector3(Nose[0], Nose[1], Nose[2]),
        new OpenTK.Vector3(LeftEye[0], LeftEye[1], LeftEye[2]),
        new OpenTK.Vector3(RightEye[0], RightEye[1], RightEye[2]),
        new OpenTK.Vector3(MouthLeft[0], MouthLeft[1], MouthLeft[2]),
        new OpenTK.Vector3(MouthRight[0], MouthRight[1], MouthRight[2]),
        new OpenTK.Quaternion(Orientation[0], Orientation[1], Orientation[2], Orientation[3]));
    }
  }

  /// <summary>
  /// Lines starting with "#" and blank lines are skipped when reading frame headers.
  /// </summary>
  [FileHelpers.IgnoreEmptyLinesAttribute()]
  [FileHelpers.IgnoreCommentedLinesAttribute("#")]
  [FileHelpers.DelimitedRecordAttribute("\t")]
  sealed class FrameContainer
  {
    public FrameContainer() { }
    public string FrameString;
    public Int32 Index;
    public Int64 TimeStamp;
    public Int32 FaceCount;
  }
}

namespace ObleVex.Face
{
  public sealed class HDFace
  {
    FaceAlignment alignment;
    IReadOnlyList<CameraSpacePoint> readOnlyList;

    public HDFace()
    {
    }

    public HDFace(ulong id, FaceAlignment alignment, IReadOnlyList<CameraSpacePoint> vertices)
    {
      var o = alignment.FaceOrientation;
      var ph = alignment.HeadPivotPoint;
      this.ID = id;
      this.Position = new OpenTK.Vector3(ph.X, ph.Y, ph.Z);
      this.Orientation = new OpenTK.Quaternion(o.X, o.Y, o.Z, o.W);
      this.Vertices = vertices;
      // Only the High quality level maps to true; every other level maps to false.
      this.Quality = alignment.Quality == FaceAlignmentQuality.High;
    }

    public HDFace(ulong id, Vector3 position, Quaternion orientation, Boolean quality, IReadOnlyList<CameraSpacePoint> vertices)
    {
      this.ID = id;
      this.Position = position;
      this.Orientation = orientation;
      this.Quality = quality;
      this.Vertices = vertices;
    }

    public ulong ID { get; private set; }

    /// <summary>
    /// Orientation
    /// </summary>
    public Quaternion Orientation { get; private set; }

    /// <summary>
    /// Position
    /// </summary>
    public Vector3 Position { get; private set; }

    public Boolean Quality { get; private set; }

    public IReadOnlyList<CameraSpacePoint> Vertices { get; private set; }
  }
}

namespace ObleVex.Face.Facext
{
  static class IOXtensions
  {
    internal static FrameContainer ToContainer(this FaceFrame frame)
    {
      // The literal "Frame" marks the header line that precedes the face records of each frame.
      return new FrameContainer
      {
        FrameString = "Frame",
        Index = frame.Index,
        TimeStamp = frame.RelativeTime.Ticks,
        FaceCount = frame.FaceCount,
      };
    }

    internal static FrameContainer ToContainer(this HDFaceFrame frame)
    {
      return new FrameContainer
      {
        FrameString = "Frame",
        Index = frame.Index,
        TimeStamp = frame.RelativeTime.Ticks,
        FaceCount = frame.FaceCount,
      };
    }

    internal static float[] ToFloats(this Vector3 vec3)
    {
      return new float[] { vec3.X, vec3.Y, vec3.Z };
    }

    internal static float[] ToFloats(this Quaternion quat)
    {
      return new float[] { quat.X, quat.Y, quat.Z, quat.W };
    }

    /// <summary>
    /// An all-zero quaternion has no valid rotation, so this identifies orientations that were not
    /// set.
    /// </summary>
    internal static bool IsZero(this Quaternion quat) {
      return quat.Z == 0 && quat.X == 0 && quat.Y == 0 && quat.W == 0;
    }

    internal static FaceContainer ToContainer(this Face face)
    {
      return new FaceContainer
      {
        ID = face.ID,
        Nose = ToFloats(face.Nose),
        LeftEye = ToFloats(face.EyeLeft),
        RightEye = ToFloats(face.EyeRight),
        MouthLeft = ToFloats(face.MouthLeft),
        MouthRight = ToFloats(face.MouthRight),
        Orientation = ToFloats(face.Orientation),
      };
    }

    internal static HDFaceContainer ToContainer(this HDFace face)
    {
      return new HDFaceContainer
      {
        ID = face.ID,
        Position = ToFloats(face.Position),
        Orientation = ToFloats(face.Orientation),
        Quality = face.Quality,
        Vertices = face.Vertices ,
      };
    }
  }
}

namespace ObleVex.Face.Facext
{
  [FileHelpers.DelimitedRecordAttribute("\t")]
  sealed class HDFaceContainer
  {
    [FieldNullValue(ulong.MaxValue)]
    public ulong ID;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 3)]
    public IReadOnlyList<float> Position;

    [FieldInNewLine]
    [FieldConverter(typeof(PointConverter), 4)]
    public IReadOnlyList<float> Orientation;

    [FieldInNewLine]
    public Boolean Quality;

    [FieldInNewLine]
    [FieldConverter(typeof(VerticesConverter))]
    public IReadOnlyList<CameraSpacePoint> Vertices;

    sealed class PointConverter : ConverterBase
    {
      int count;
      static char[] delimiter = { ' ' };
      static NumberFormatInfo ni = new NumberFormatInfo
      {
        NumberDecimalSeparator = ".",
        NumberDecimalDigits = 6
      };

      public override object StringToField(string from)
      {
        var result = new float[count];
        var parsed = from.Split(delimiter, count);
        for (int i = 0; i < count; i++)
          result[i] = float.Parse(parsed[i], ni);
        return result;
      }

      public override string FieldToString(object from)
      {
        var field = from as float[];
        return field.Select(f => f.ToString(ni)).Aggregate((s1, s2) => s1 + " " + s2);
      }

      public PointConverter(int count)
      {
        this.count = count;
      }
    }

    sealed class VerticesConverter : ConverterBase
    {
      static char[] delimiter = { ' ' };
      static NumberFormatInfo ni = new NumberFormatInfo
      {
        NumberDecimalSeparator = ".",
        NumberDecimalDigits = 6
      };

      public override object StringToField(string from)
      {
        // FieldToString ends every vertex with a space, so the split yields a trailing empty
        // token; the division and the i + 2 guard keep it from being parsed.
        var points = from.Split(delimiter);
        // Integer division drops a trailing partial triple, and the loop guard stops before it,
        // e.g. 10 tokens give 3 vertices.
        var vertices = new CameraSpacePoint[points.Length / 3];
        for (int i = 0; i + 2 < points.Length; i += 3)
        {
          CameraSpacePoint csp;
          csp.X = float.Parse(points[i], ni);
          csp.Y = float.Parse(points[i + 1], ni);
          csp.Z = float.Parse(points[i + 2], ni);
          vertices[i / 3] = csp;
        }
        return vertices;
      }

      public override string FieldToString(object from)
      {
        var builder = new System.Text.StringBuilder();
        var points = from as IReadOnlyList<CameraSpacePoint>;
        for (int i = 0; i < points.Count; i++)
        {
          var csp = points[i];
          // Each vertex adds "X Y Z " with a trailing space, which the reader tolerates as
          // described above.
          builder.AppendFormat(ni, "{0} {1} {2} ", csp.X, csp.Y, csp.Z);
        }
        return builder.ToString();
      }

      public VerticesConverter() { }
    }

    public HDFaceContainer() { }

    /// <summary>
    /// Convert this container into an HDFace 
    /// </summary>
    /// <returns></returns>
    internal HDFace ToHDFace()
    {
      return new HDFace(
        this.ID,
        new OpenTK.Vector3(Position[0], Position[1], Position[2]),
        new OpenTK.Quaternion(Orientation[0], Orientation[1], Orientation[2], Orientation[3]),
        this.Quality,
        this.Vertices);
    }
  }
}

namespace ObleVex.Face
{
  /// <summary>
  /// A high detection face detector.
  /// </summary>
  public sealed class HighDetector : ObleVex.Base.FrameGenerator<HDFaceFrame>, ObleVex.Base.IPlayer, ObleVex.Base.IRecorder, IDisposable
  {
    #region Nested Types

    /// <summary>
    /// High Detector generator METHODS.
    /// </summary>
    public static class Factory
    {
      /// <summary>
      /// Colours assigned to devices; a fixed set of seven.
      /// </summary>
      static Color[] DeviceColors = new Color[] { Colors.Red, Colors.Green, Colors.Blue, Colors.Magenta, Colors.Yellow, Colors.Cyan, Colors.Silver };

      /// <summary>
      /// Creates a <see cref="HighDetector"/> from specified parameters.
      /// </summary>
      /// <param name="creation">The specified <see cref="CreationParameters"/>.</param>
      /// <param name="detector">If creation is true returns the created <see cref="HighDetector"/>. False otherwise.</param>
      /// <returns></returns>
      public static bool Create(CreationParameters creation, out HighDetector detector)
      {
        bool created = false;
        detector = null;
        switch (creation.Type)
        {
          case DetectorType.Live:
            {
              detector = new HighDetector();
              detector.device = new Readers.Kinect2HDReader();
              detector.reader = detector.device as ObleVex.Base.IReader<HDFaceFrame, FaceHeader>;
              // A live reader is started immediately and its return value becomes the upper bound
              // Max.
              detector.Max = detector.reader.Start(null);
              detector.syncer = new Sync.NotSyncedFace();
              created = true;
            }
            break;
          case DetectorType.Virtual:
            {
              // A virtual detector is only built when the file exists; otherwise false is returned
              // with a null detector.
              if (File.Exists(creation.Uri))
              {
                detector = new HighDetector();
                detector.device = new Readers.HDFacextReader(creation.Uri);
                detector.reader = detector.device as ObleVex.Base.IReader<HDFaceFrame, FaceHeader>;
                detector.Max = detector.reader.Start(null);
                detector.writer = detector.device as ObleVex.Base.IWriter<HDFaceFrame, FaceHeader>;
                detector.syncer = new Sync.NotSyncedFace();
                created = true;
              }
            }
            break;
        }
        return created;
      }

      internal static bool CreateGroup(GroupCreationParameters creation, out HighDetector[] detectors, ObleVex.Base.ISyncer<FaceHeader> syncer)
      {
        bool created = false; detectors = null;
        switch (creation.Type)
        {
          case DetectorType.Virtual:
            {
              detectors =
                creation.Uris
                  .Select((string uri, int index) => {
                      HighDetector detector = new HighDetector();
                      detector.device = new Readers.HDFacextReader(uri);
                      detector.reader = detector.device as ObleVex.Base.IReader<HDFaceFrame, FaceHeader>;
                      detector.Max = detector.reader.Start(null);
                      detector.writer = detector.device as ObleVex.Base.IWriter<HDFaceFrame, FaceHeader>;
                      // Each detector gets its position in the URI list as its index in the shared
                      // syncer, so the order of Uris defines device identity.
                      detector.syncer = new Sync.FaceAlignedSynced(index, syncer);
                      return detector;
                    })
                  .Where(detector => detector != null)
                  .ToArray();
              created = detectors.Any();
            }
            break;
          // Grouped live capture is not created here; the call returns false with a null array.
          case DetectorType.Live: break;
        }
        return created;
      }
    }
    #endregion //Nested Types

    /// <summary>
    /// The device associated with this detector.
    /// </summary>
    Base.Device device;

    /// <summary>
    /// Properties of the device. 
    /// </summary>
    Base.DeviceProperties properties;
    private Commands.PlayerCommands player;
    private Commands.RecorderCommands recorder;

    FaceHeader next;
    Base.IReader<HDFaceFrame, FaceHeader> reader;
    Base.IWriter<HDFaceFrame, FaceHeader> writer;
    Base.ISynced<FaceHeader> syncer;
    Boolean isRecording, isPlaying;
    Int32 max;

    private HighDetector() { }

    #region IPlayer

    /// <summary>
    /// Player commands which controls this player.
    /// </summary>
    public Commands.PlayerCommands Player { get { return player; } set { player = value; OnPropertyChanged("Player"); } }

    /// <summary>
    /// Recorder commands which controls this player.
    /// </summary>
    public Commands.RecorderCommands Recorder { get { return recorder; } set { recorder = value; OnPropertyChanged("Recorder"); } }

    public int Max { get { return max; } private set { max = value; } }

    /// <summary>
    /// Asks if this player can play.
    /// </summary>
    public Boolean CanPlay
    {
      // Playing depends only on the reader; a detector without a reader would throw here.
      get { return reader.CanRead; }
    }

    /// <summary>
    /// Asks if this player can seek.
    /// </summary>
    public Boolean CanSeek
    {
      get { return reader.CanSeek; }
    }


    /// <summary>
    /// Seeks a specified <see cref="HDFaceFrame"/> frame index in the sequence.
    /// A good practice is to check <see cref="CanSeek"/> before calling this method.
    /// </summary>
    /// <param name="seekTo">Specified index.</param>
    /// <returns></returns>
    public Boolean Seek(Int32 seekTo)
    {
      var old = reader.Position;
      // A non-negative value is an absolute index; a negative value moves back relative to the
      // current position and is clamped at zero, e.g. position 3 with seekTo -5 goes to 0.
      reader.Position = seekTo >= 0 ? seekTo : (old + seekTo) > 0 ? (old + seekTo) : 0;
      // After a clamped relative seek the position differs from old + seekTo, so the result is
      // false even though the reader did move, e.g. 3 - 5 = -2 never equals 0.
      return seekTo < 0 ? reader.Position == old + seekTo : reader.Position == seekTo;
    }

    public Boolean IsPlaying
    {
      get { return isPlaying; }
      set { isPlaying = value; OnPropertyChanged("IsPlaying"); }
    }

    public Boolean Paused
    {
      get { return false; }
      set { }
    }

    public Boolean TryNext()
    {
      bool ok = false;
      var prev = next;
      // The order matters: the header is peeked first, the syncer may veto it, and only then is
      // the frame consumed, so a rejected frame stays unread for the next call.
      if ((ok = reader.PeekNext(ref next) && syncer.Query(ref next) && reader.Read(ref this.frame)))
      {
        this.Frame = this.frame;
        // The syncer is told about the transition only after a successful read, receiving the
        // header before and after the advance.
        syncer.Report(prev, next);
      }
      return ok;
    }

    #endregion //IPlayer

    #region IRecorder

    public Boolean CanRecord
    {
      // Recording needs a writer that is also able to write.
      get { return writer != null && writer.CanWrite; }
    }

    public Boolean IsRecording
    {
      get { return isRecording; }
      private set { isRecording = value; OnPropertyChanged("IsRecording"); }
    }

    /// <summary>
    /// Starts recording on the file on the specified URI.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public Boolean Start(String uri)
    {
      writer =
        Writers.HDFacextWriter.Constructor.
          Start().
          New(uri).
          Subscribe(this).
          Construct();
      // The writer is constructed and subscribed to this detector before starting, so frames
      // produced afterwards reach it.
      writer.Start(null);
      // IsRecording mirrors whether the writer actually became writable, and raises a change
      // notification.
      return IsRecording = writer.CanWrite;
    }

    /// <summary>
    /// Starts recording on the specified <see cref="Stream"/>.
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public Boolean Start(Stream stream)
    {
      return false;
    }

    public void Finish()
    {
      // The elapsed recording time comes from stopping the writer; this assumes a writer exists.
      Elapsed = writer.Stop();
      IsRecording = false;
    }

    #endregion //IRecorder

    #region IDisposable
    public void Dispose()
    {
      // A recording started by Start has its own writer, which Finish stops; otherwise reader and
      // writer are the device cast to other interfaces.
      if (IsRecording) Finish();
      if (device is IDisposable)
      {
        (device as IDisposable).Dispose();
      }
    }
    #endregion IDisposable  
  }
}
