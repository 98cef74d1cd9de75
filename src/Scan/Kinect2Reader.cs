/*
 * Reads live color and depth from the default Kinect 2 through one multi-source reader, copies
 * each pair into reused buffers and wraps them in a numbered Frame. Start must run before CanRead,
 * HasNext or Read, because it opens the sensor and creates the reader. The stream has no end and
 * cannot seek, so Start returns int.MaxValue as the frame count and Position ignores writes.
 */
using System;
using Microsoft.Kinect;
using ObleVex.Base;

namespace ObleVex.Scan
{
    internal sealed class Kinect2Reader : Device, IReader<Frame, PayloadHeader>, IDisposable
    {
        #region private fields
        KinectSensor sensor;
        MultiSourceFrameReader reader;
        byte[] colorBuffer;
        byte[] depthRaw;
        ushort[] depthBuffer;
        int frames;
        long colorTimestamp;
        long depthTimestamp;
        #endregion            
       
        #region constructor
        /// <summary>
        /// Buffers are sized once from the sensor's frame descriptions: BGRA color bytes, plus
        /// depth as ushort values and a byte copy of them for Frame.
        /// </summary>
        public Kinect2Reader()
        {
            sensor = KinectSensor.GetDefault();

            var colorFrame = sensor.ColorFrameSource.CreateFrameDescription(ColorImageFormat.Bgra);
            colorBuffer = new byte[colorFrame.LengthInPixels * colorFrame.BytesPerPixel];

            var depthFrame = sensor.DepthFrameSource.FrameDescription;
            depthBuffer = new ushort[depthFrame.LengthInPixels];
            depthRaw = new byte[depthFrame.LengthInPixels * depthFrame.BytesPerPixel];
        }
        #endregion

        #region public properties
        public bool CanRead
        {
            get 
            {
                return sensor.IsOpen && !reader.IsPaused;
            }
        }
        public bool CanSeek
        {
            get { return false; }
        }
        /// <summary>
        /// Always int.MaxValue and writes are ignored, so Scanner.Seek on a live reader fails for
        /// any target other than int.MaxValue.
        /// </summary>
        public int Position
        {
            get
            {
                return int.MaxValue;
            }
            set
            {
                
            }
        }

        public bool HasNext
        {
            get { return !reader.IsPaused; }
        }
        #endregion

        #region public operations
        public int Start(IHeader header)
        {
            if (!sensor.IsOpen)
                sensor.Open();
            reader = sensor.OpenMultiSourceFrameReader(FrameSourceTypes.Color | FrameSourceTypes.Depth);
            return int.MaxValue;
        }
        public bool Read(ref Frame frame)
        {                                          
            var timestamp = frame.Depth.Timestamp;
            // When no new multi-frame is available, the frame is left untouched and the timestamp
            // check below returns false.
            if(reader.AcquireLatestFrame() is MultiSourceFrame multiFrame)
            {
                using(var colorFrame = multiFrame.ColorFrameReference.AcquireFrame())   
                {
                    using(var depthFrame = multiFrame.DepthFrameReference.AcquireFrame())   
                    {
                        // If either frame is missing, the buffers and timestamps keep the previous
                        // pair, yet a Frame with a new index is still built below.
                        if (colorFrame != null && depthFrame != null)
                        {                          
                            colorFrame.CopyConvertedFrameDataToArray(colorBuffer, ColorImageFormat.Bgra);
                            depthFrame.CopyFrameDataToArray(depthBuffer);
                            // Depth values are copied as raw bytes, two per ushort, into depthRaw.
                            Buffer.BlockCopy(depthBuffer, 0, depthRaw, 0, depthBuffer.Length * sizeof(UInt16));
                            colorTimestamp = colorFrame.RelativeTime.Ticks;
                            depthTimestamp = depthFrame.RelativeTime.Ticks;
                        }
                    }                    
                }                
                // colorBuffer and depthRaw are reused for every read, and the index grows for
                // every acquired multi-frame, even when nothing new was copied.
                frame = new Frame(++frames, colorTimestamp, colorBuffer, depthTimestamp, depthRaw);
            }                                              
            // Returns true only when the depth time moved on, so a frame is never reported twice.
            return frame.Depth.Timestamp > timestamp;
        }

        /// <summary>
        /// Live data has no stored headers, so peeking always succeeds and leaves the header
        /// unchanged.
        /// </summary>
        public bool PeekNext(ref PayloadHeader header)
        {
            return true;
        }

        public void Stop()
        {
            Dispose();
        }

        #region IDisposable
        /// <summary>
        /// The sensor is closed even if Start never ran; Stop also ends here.
        /// </summary>
        public void Dispose()
        {
            if (reader != null)
                reader.Dispose();
            sensor.Close();
        }
        #endregion
        #endregion
    }
}
