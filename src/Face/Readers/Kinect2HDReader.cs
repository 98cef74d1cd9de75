/*
 * Reads high-definition face tracking from the default Kinect v2 sensor as a live stream that
 * cannot seek. Start opens the sensor, a body reader, an HD face source and reader, and a face
 * model builder; these fields stay null until Start runs, so Read, CanRead, HasNext, Stop and
 * Dispose all depend on it. Each body frame points the face source at the tracked body whose head
 * is nearest the sensor. When the builder finishes collecting, its model replaces the current one
 * and is exported to a PLY file. Read polls the latest face frame into a shared alignment object.
 */
using System;
using System.Linq;
using Microsoft.Kinect;
using Microsoft.Kinect.Face;
using ObleVex.Base;

namespace ObleVex.Face.Readers
{
    /// <summary>
    /// Class for reading and parsing data from a Kinect v2
    /// </summary>
    internal sealed class Kinect2HDReader : Device, IReader<HDFaceFrame, FaceHeader>
    {
        #region Private and internal Fields
        private readonly KinectSensor sensor;

        private HighDefinitionFaceFrameSource source;

        private HighDefinitionFaceFrameReader reader;

        /// <summary>
        /// A single alignment object, refreshed by Read and passed to every frame that Read
        /// creates.
        /// </summary>
        private readonly FaceAlignment alignment;

        /// <summary>
        /// Filled in place by each body frame, and sized once to the number of bodies the sensor
        /// can track.
        /// </summary>
        private readonly Body[] bodies;

        // https://msdn.microsoft.com/en-us/library/dn785530.aspx
        private FaceModelBuilder builder;

        private FaceModel face;

        private FaceModelData data;

        /// <summary>
        /// Set once collection completes; after that, the status handlers stop logging.
        /// </summary>
        private bool faceCompletedFlag;

        private BodyFrameReader bodyreader;

        /// <summary>
        /// Running index given to each frame that Read creates. It advances even when no new face
        /// frame arrived.
        /// </summary>
        private int frames;

        private bool blit;
        #endregion

        #region Constructor
        public Kinect2HDReader()
        {
            sensor = KinectSensor.GetDefault();
            bodies = new Body[sensor.BodyFrameSource.BodyCount];
            alignment = new FaceAlignment();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs when the builder has collected enough data. The produced model replaces the one
        /// used by later frames, and all three builder handlers are detached. The mesh, posed with
        /// a fresh default alignment rather than the tracked one, is written to new_face.ply in the
        /// working directory.
        /// </summary>
        private void builder_CollectionCompleted(object sender, FaceModelBuilderCollectionCompletedEventArgs e)
        {
            Console.WriteLine("Collection Completed!");
            data = e.ModelData;
            face = data.ProduceFaceModel();
            faceCompletedFlag = true;
            builder.CollectionStatusChanged -= builder_CollectionStatusChanged;
            builder.CollectionCompleted -= builder_CollectionCompleted;
            builder.CaptureStatusChanged -= builder_CaptureStatusChanged;
            var defaultAlignment = new FaceAlignment();
            PlyExporter.WriteAsync("new_face.ply", face.CalculateVerticesForAlignment(defaultAlignment).ToArray(), face.TriangleIndices.ToArray());
            builder.Dispose();
        }

        private void builder_CollectionStatusChanged(object sender, FaceModelBuilderCollectionStatusChangedEventArgs e)
        {
            if (!faceCompletedFlag)
            {
                Console.WriteLine("Previous Collection Status = {0}", e.PreviousCollectionStatus);
                Console.WriteLine("Current Collection Status = {0}", builder.CollectionStatus);
            }
        }

        private void builder_CaptureStatusChanged(object sender, FaceModelBuilderCaptureStatusChangedEventArgs e)
        {
            if (!faceCompletedFlag)
            {
                Console.WriteLine("Previous Capture Status = {0}", e.PreviousCaptureStatus);
                Console.WriteLine("Current Capture Status = {0}", builder.CaptureStatus);
            }
        }

        private void BodyFrameReader_FrameArrived(object sender, BodyFrameArrivedEventArgs e)
        {
            using (var bodyFrame = e.FrameReference.AcquireFrame())
            {
                if (bodyFrame != null)
                {
                    bodyFrame.GetAndRefreshBodyData(bodies);
                    // filer those nor tracked
                    var tracked = bodies.Where(body => body.IsTracked);
                    // sort tracked by head z distance
                    var body = tracked.OrderBy(b => b.Joints[JointType.Head].Position.Z).FirstOrDefault();
                    // If no body is tracked, the face source keeps its previous tracking id.
                    // Otherwise it follows the body with the smallest head Z, which is the one
                    // closest to the sensor.
                    if (body != null)
                        source.TrackingId = body.TrackingId;
                }
            }
        }

        #endregion

        public bool CanRead { get { return sensor.IsOpen && !bodyreader.IsPaused; } }

        public bool CanSeek { get { return false; } }

        /// <summary>
        /// This is a live source, so a next frame is reported until the body reader is paused.
        /// </summary>
        public bool HasNext { get { return !bodyreader.IsPaused; } }

        /// <summary>
        /// Position has no meaning for a live stream, so a value set here is ignored.
        /// </summary>
        public int Position { get { return int.MaxValue; } set {} }

        public int Start(IHeader header)
        {
            // Opens the sensor only if it is not already open. The header is ignored, and
            // int.MaxValue is returned as the frame count to mark an unbounded stream.
            if(!sensor.IsOpen)
                sensor.Open();
            bodyreader = sensor.BodyFrameSource.OpenReader();
            bodyreader.FrameArrived += BodyFrameReader_FrameArrived;
            source = new HighDefinitionFaceFrameSource(sensor);
            reader = source.OpenReader();
            // The builder collects model data including hair and skin color, and its three events
            // drive the logging and the completion handling.
            builder = source.OpenModelBuilder(FaceModelBuilderAttributes.HairColor | FaceModelBuilderAttributes.SkinColor);
            builder.CaptureStatusChanged += builder_CaptureStatusChanged;
            builder.CollectionStatusChanged += builder_CollectionStatusChanged;
            builder.CollectionCompleted += builder_CollectionCompleted;
            builder.BeginFaceDataCollection();
            // Until collection completes, frames carry the face model the source currently holds.
            face = source.FaceModel;
            return int.MaxValue;
        }

        public bool Read(ref HDFaceFrame frame)
        {
            // The time of the incoming frame is the baseline, and time keeps that value if no new
            // face frame is available. For example, with a baseline of 1000 ticks, a frame at 1333
            // returns true. With no frame, time stays at 1000 and Read returns false, but frame is
            // still replaced and the counter still advances.
            var previousTimestamp = frame.RelativeTime.Ticks;
            var time = previousTimestamp;
            using (var hdframe = reader.AcquireLatestFrame())
            {
                if (hdframe != null)
                {
                    hdframe.GetAndRefreshFaceAlignmentResult(alignment);
                    time = hdframe.RelativeTime.Ticks;
                }
            }

            frame = new HDFaceFrame(frames++, new TimeSpan(time), source.TrackingId, alignment, face);
            return (frame.RelativeTime.Ticks > previousTimestamp);
        }

        /// <summary>
        /// Always reports a next frame and leaves header unchanged.
        /// </summary>
        public bool PeekNext(ref FaceHeader header)
        {
            return true;
        }

        public void Stop() { Dispose(); }

        /// <summary>
        /// Handlers are detached first. Then the model data, builder, face model and both readers
        /// are released, and the sensor is closed last.
        /// </summary>
        public void Dispose()
        {
            bodyreader.FrameArrived -= BodyFrameReader_FrameArrived;
            builder.CaptureStatusChanged -= builder_CaptureStatusChanged;
            builder.CollectionStatusChanged -= builder_CollectionStatusChanged;
            builder.CollectionCompleted -= builder_CollectionCompleted;
            if (data != null)
                data.Dispose();
            builder.Dispose();
            face.Dispose();
            bodyreader.Dispose();
            reader.Dispose();
            sensor.Close();
        }
    }
}
