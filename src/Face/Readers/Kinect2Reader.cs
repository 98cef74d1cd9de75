/*
 * Streams live face-tracking results from the default Kinect sensor; the stream cannot seek and
 * has no fixed length. Start opens the sensor, a body reader, and one face source and reader per
 * body slot. The body frame handler binds newly tracked body ids to idle sources, and Read polls
 * the sources that have a valid id and builds a FaceFrame from them. Start must run before the
 * properties, Read or Stop, because it creates the readers they use.
 */
using System;
using System.Linq;
using CoordinateMapper = Microsoft.Kinect.CoordinateMapper;
using Kinect = Microsoft.Kinect;

namespace ObleVex.Face.Readers
{
  internal sealed class Kinect2Reader : Base.Device, Base.IReader<FaceFrame, FaceHeader>, IDisposable
  {
    readonly Kinect.KinectSensor sensor;                        // shortcut variable

    Kinect.Face.FaceFrameReader[] readers;
    Kinect.BodyFrameReader bodyreader;
    Kinect.Face.FaceFrameSource[] sources;

    readonly Kinect.Body[] bodies;
    readonly Kinect.CameraIntrinsics depthintrinsics;
    readonly CoordinateMapper mapper;
    readonly ushort[] depthdata;

    int frames;
    bool blit;

    #region Constructors

    public Kinect2Reader()
    {
      sensor = Kinect.KinectSensor.GetDefault();
      // One slot per trackable body; Start also creates one face source per slot.
      bodies = new Kinect.Body[sensor.BodyFrameSource.BodyCount];
      depthintrinsics = sensor.CoordinateMapper.GetDepthCameraIntrinsics();
      mapper = sensor.CoordinateMapper;
      var description = sensor.DepthFrameSource.FrameDescription;
      // Single depth buffer that Read refills and then passes, as the same array, into each
      // FaceFrame.
      depthdata = new ushort[description.LengthInPixels];
    }

    #endregion

    #region IReader properties

    public bool CanRead {
      get { return sensor.IsOpen && !bodyreader.IsPaused; }
    }

    public bool CanSeek {
      get { return false; }
    }

    public bool HasNext {
      get { return !bodyreader.IsPaused; }
    }
    
    public int Position {
      get { return int.MaxValue; }
      set { /* Not Supported*/}
    }
    #endregion

    #region IReader methods

    public int Start(Base.IHeader header)
    {
      if(!this.sensor.IsOpen)
        this.sensor.Open();
      bodyreader = sensor.BodyFrameSource.OpenReader();
      bodyreader.FrameArrived += this.BodyFrameReader_FrameArrived;
      // Each source starts with tracking id 0 and waits for the body frame handler to assign it a
      // tracked body.
      sources = bodies.Select(_ => new Kinect.Face.FaceFrameSource(sensor, 0,
        Kinect.Face.FaceFrameFeatures.BoundingBoxInInfraredSpace |
        Kinect.Face.FaceFrameFeatures.PointsInInfraredSpace |
        Kinect.Face.FaceFrameFeatures.BoundingBoxInColorSpace |
        Kinect.Face.FaceFrameFeatures.PointsInColorSpace |
        Kinect.Face.FaceFrameFeatures.RotationOrientation |
        Kinect.Face.FaceFrameFeatures.Glasses |
        Kinect.Face.FaceFrameFeatures.Happy |
        Kinect.Face.FaceFrameFeatures.LeftEyeClosed |
        Kinect.Face.FaceFrameFeatures.RightEyeClosed |
        Kinect.Face.FaceFrameFeatures.LookingAway |
        Kinect.Face.FaceFrameFeatures.MouthOpen)).ToArray();
      readers = sources.Select(source => source.OpenReader()).ToArray();
      return int.MaxValue;
    }
    
    /// <summary>
    /// Find out who are the faces for which the face frame source should track.
    /// http://stackoverflow.com/questions/8792962/taking-first-n-elements-from-an-ienumerablet
    /// http://stackoverflow.com/questions/8221027/is-there-a-linq-extension-to-remove-elements-from-an-ienumerabletsource-that
    /// </summary>
    private void BodyFrameReader_FrameArrived(object sender, Kinect.BodyFrameArrivedEventArgs e)
    {
      using(var frame = e.FrameReference.AcquireFrame())
      {
        if(frame != null)
        {
          frame.GetAndRefreshBodyData(bodies);
          var tracked = bodies.Where(body => body.IsTracked);
          var trackedSources = sources.Select(source => source.TrackingId).ToArray();
          var trackedFaces = tracked.Select(track => track.TrackingId);
          // Except keeps the tracked body ids that no source already holds, without duplicates;
          // for example, sources holding {A, 0, ...} and tracked bodies {A, B} give newTrackers
          // {B}.
          var newTrackers = trackedFaces.Except(trackedSources).ToArray();
          if(newTrackers.Any())
          {
            var i = 0;
            // Idle sources take the new ids in order; any surplus new ids are found again by
            // Except on a later body frame.
            foreach(var source in sources.Where(source => !source.IsTrackingIdValid).Take(newTrackers.Count()))
              source.TrackingId = newTrackers[i++];
          }
        }
      }
    }

    public bool Read(ref FaceFrame frame)
    {
      var previousTimestamp = frame.RelativeTime.Ticks;
      blit = false;
      // ToArray runs the lazy query now; only the first non-null face frame copies its depth frame
      // into depthdata.
      var results = readers.Where(r => r.FaceFrameSource.IsTrackingIdValid).Select(reader => {
        using(var faceFrame = reader.AcquireLatestFrame()) { 
          if(faceFrame != null) {
            if(!blit) {
              using(var depth = faceFrame.DepthFrameReference.AcquireFrame()) {
                if(depth != null)
                  depth.CopyFrameDataToArray(depthdata);
              }
              blit = true;
            }
            return faceFrame.FaceFrameResult;
          }
          else
            return null;
        }
      }).Where(value => value != null).ToArray();
      // The frame counter goes up on every call; the timestamp comes from the first result, or is
      // carried over from the incoming frame when no face produced a result.
      frame = new FaceFrame(frames = frames + 1, results.Any() ? results.First().RelativeTime : frame.RelativeTime, depthdata, results, mapper);
    // Returns true unless time went backwards; with no results the timestamp is unchanged, so the
    // call still returns true.
    return frame.RelativeTime.Ticks >= previousTimestamp;
    }

    public bool PeekNext(ref FaceHeader header)
    {
      return true;
    }

    public void Stop()
    {
      Dispose();
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      bodyreader.Dispose();
      foreach(var reader in readers)
        reader.Dispose();
      foreach(var source in sources)
        source.Dispose();
      sensor.Close();
    }

    #endregion
  }
}
