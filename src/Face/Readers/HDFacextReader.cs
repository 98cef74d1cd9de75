using System;
using System.Collections.Generic;
using System.Linq;
using FileHelpers.MasterDetail;
using ObleVex.Base;
using ObleVex.Face.Facext;

namespace ObleVex.Face.Readers
{
    /// <summary>
    /// Class for reading and processing HDFaces from a .hdfacext file
    /// </summary>
    internal sealed class HDFacextReader : Device, IReader<HDFaceFrame, FaceHeader>
    {
        #region Private and Internal Fields
        /// <summary>
        /// Header of the files
        /// </summary>
        internal const string TextHeader = "";

        /// <summary>
        /// Records starting with "Frame" are masters; the lines after them are parsed as HD face
        /// details.
        /// </summary>
        private MasterDetailEngine engine;

        /// <summary>
        /// All parsed Frames
        /// </summary>
        private MasterDetails<object, object>[] allFrames;

        /// <summary>
        /// Usefull information held in the header
        /// </summary>
        private string info;

        /// <summary>
        /// index of the last frame read, -1 before the first
        /// </summary>
        private int currentFrame = -1;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance to parse a given .hdfacext file
        /// </summary>
        /// <param name="filename">Path of the .hdfacext file</param>
        public HDFacextReader(string filename)
        {
            // Upon construction start parsing all frames from file into master detail structure
            engine = new MasterDetailEngine(typeof(FrameContainer), typeof(HDFaceContainer), CommonSelector.MasterIfBegins, "Frame");
            engine.HeaderText = TextHeader;
            allFrames = engine.ReadFile(filename);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Assigns the values of the MasterDetail to a new face model frame format
        /// </summary>
        /// <param name="md">MasterDetail to convert from</param>
        /// <returns>Converted FaceFrame</returns>
        private HDFaceFrame ConstructFaceFrame(MasterDetails<object, object> md)
        {
            // A master that is not a FrameContainer becomes null and fails when the frame is
            // built.
            var frameContainer = md.Master as FrameContainer;

            // faces
            var faces = md.Details.Cast<HDFaceContainer>()
                .Select(container => container.ToHDFace()
                ).ToArray();

            // Create new frame
            return new HDFaceFrame(frameContainer.Index, new TimeSpan(frameContainer.TimeStamp), faces.First());
        }
        #endregion

        #region Internal Properties and Methods
        /// <summary>
        /// All frames in file converted to native face model format
        /// </summary>
        public HDFaceFrame[] AllFrames
        {
            get
            {
                // Each access reconverts every frame.
                return allFrames.Select(md => ConstructFaceFrame(md)).ToArray();
            }
        }

        /// <summary>
        /// This enumeration starts at the first frame whatever the current position is.
        /// </summary>
        public IEnumerable<HDFaceFrame> NextFrame()
        {
            foreach (var md in allFrames)
                yield return ConstructFaceFrame(md);
        }

        public bool CanRead { get { return true; } }

        public bool CanSeek { get { return true; } }

        /// <summary>
        /// True while a frame is left after the last one read.
        /// </summary>
        public bool HasNext { get { return currentFrame + 1 < allFrames.Length; } }

        public int Position
        {
            get { return currentFrame + 1; }
            // Setting Position to n makes the next Read return frame n.
            set { currentFrame = value - 1; }
        }

        public int Start(IHeader header)
        {
            return allFrames.Length;
        }

        public bool Read(ref HDFaceFrame frame)
        {
            var hasNext = false;
            if (HasNext)
            {
                // The counter is incremented before indexing, so Read moves forward first.
                frame = ConstructFaceFrame(allFrames[++currentFrame]);
                hasNext = true;
            }
            return hasNext;
        }
#pragma warning disable 693
        public bool PeekNext(ref FaceHeader header)
        {
            var hasNext = false;
            if (HasNext)
            {
                var index = currentFrame + 1;
                // HasNext already keeps the index in range; the clamp adds a second guard.
                header = new FaceHeader(((allFrames[index >= allFrames.Length ? allFrames.Length - 1 : index].Master as FrameContainer).TimeStamp));
                hasNext = true;
            }
            return hasNext;
        }
#pragma warning restore 693
        public void Stop() { }

        public void Dispose() { }
        #endregion
    }
}
