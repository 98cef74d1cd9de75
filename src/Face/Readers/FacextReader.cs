using System;
using System.Collections.Generic;
using System.Linq;
using FileHelpers.MasterDetail;
using ObleVex.Base;
using ObleVex.Face.Facext;

namespace ObleVex.Face.Readers
{
    /// <summary>
    /// Class for reading and processing Faces from a .facext file
    /// </summary>
    internal sealed class FacextReader : Device, IReader<FaceFrame, FaceHeader>
    {
        #region Private and Internal Fields
        /// <summary>
        /// Header of the files
        /// </summary>
        internal const string TextHeader = "";

        /// <summary>
        /// The engine splits the file into records: a line beginning with "Frame" starts a master
        /// record and the lines after it are its details.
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
        /// Creates a new instance to parse a given .facext file
        /// </summary>
        /// <param name="filename">Path of the .facext file</param>
        public FacextReader(string filename)
        {
            // Upon construction start parsing all frames from file into master detail structure
            engine = new MasterDetailEngine(typeof(FrameContainer), typeof(FaceContainer), CommonSelector.MasterIfBegins, "Frame");
            engine.HeaderText = TextHeader;
            // The whole file is parsed here, so a large file is held entirely in memory for the
            // life of the reader.
            allFrames = engine.ReadFile(filename);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Assigns the values of the MasterDetail to a new face model frame format
        /// </summary>
        /// <param name="md">MasterDetail to convert from</param>
        /// <returns>Converted FaceFrame</returns>
        private FaceFrame ConstructFaceFrame(MasterDetails<object, object> md)
        {
            // A master that is not a FrameContainer becomes null and fails on the next use.
            var frameContainer = md.Master as FrameContainer;

            // faces
            var faces = md.Details.Cast<FaceContainer>()
                .Select(container => container.ToFace()
                ).ToArray(); ;

            // Create new frame
            return new FaceFrame(frameContainer.Index, new TimeSpan(frameContainer.TimeStamp), faces);
        }
        #endregion
        #region Internal Properties and Methods
        /// <summary>
        /// All frames in file converted to native face model format
        /// </summary>
        public FaceFrame[] AllFrames
        {
            get
            {
                // Every frame is converted again on each access, so cache the result rather than
                // reading this property repeatedly.
                return allFrames.Select(md => ConstructFaceFrame(md)).ToArray();
            }
        }

        public IEnumerable<FaceFrame> NextFrame()
        {
            // This enumeration ignores currentFrame and always starts at the first frame.
            foreach (var md in allFrames)
                yield return ConstructFaceFrame(md);
        }

        public bool CanRead { get { return true; } }

        public bool CanSeek { get { return true; } }

        /// <summary>
        /// True while a frame is left after the last one read.
        /// </summary>
        public bool HasNext { get { return currentFrame + 1 < allFrames.Length; } }

        /// <summary>
        /// Position is one ahead of currentFrame; setting Position to n makes the next Read return
        /// frame n.
        /// </summary>
        public int Position
        {
            get { return currentFrame + 1; }
            set { currentFrame = value - 1; }
        }

        public int Start(IHeader header)
        {
            // Reports the number of parsed frames and leaves the read position unchanged.
            return allFrames.Length;
        }

        public bool Read(ref FaceFrame frame)
        {
            var hasNext = false;
            if (HasNext)
            {
                // The counter is incremented before indexing, from the last frame read to the next.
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
                // The clamp keeps the index in range, though HasNext already guarantees it is.
                header = new FaceHeader(((allFrames[index >= allFrames.Length ? allFrames.Length - 1 : index].Master as FrameContainer).TimeStamp));
                hasNext = true;
            }
            return hasNext;
        }
#pragma warning restore 693
        public void Stop() { }

        public void Dispose() { }
    }
}
#endregion
