/*
 * Drives one device as both player and recorder: reads go through reader, the syncer gates them,
 * and each accepted frame is published as the current Frame. Recording swaps in a ScnzWriter that
 * is subscribed to this scanner, on a new stream with a fresh FirstVersion header. Instances come
 * only from the Factory, because the constructor is private.
 */
using System;
using System.Linq;
using Microsoft.Kinect;
using System.IO;
using System.Windows;
using ObleVex.Base;
using ObleVex.Scan.Headers;
using ObleVex.Commands;
using ObleVex.Sync;

namespace ObleVex.Scan
{   
    partial class Scanner : FrameGenerator<Frame>, IPlayer, IRecorder, IDisposable
    {
        #region private fields        
        Device device;
        DeviceProperties properties;  
        
        PlayerCommands player; 
        RecorderCommands recorder;
        
        /// <summary>
        /// Header of the upcoming frame, filled by PeekNext and checked by the syncer.
        /// </summary>
        PayloadHeader next;
             
        IReader<Frame, PayloadHeader> reader;
        IWriter<Frame, PayloadHeader> writer;
        ISynced<PayloadHeader> syncer;

        bool isRecording;
        bool isPlaying;
        int max;
        #endregion

        Scanner() { }

        #region public properties
        public PlayerCommands Player
        {
            get { return player; }
            set { player = value; OnPropertyChanged("Player"); }
        }
        public RecorderCommands Recorder 
        {
            get { return recorder; } 
            set { recorder = value; OnPropertyChanged("Recorder"); }
        }
        public DeviceProperties Properties
        {
            get { return properties; }          
            private set { properties = value; OnPropertyChanged("Properties"); }
        }
        #endregion

        #region IRecorder
        public int Max { get { return max; } private set { max = value; } }
        public bool CanRecord { get { return true; } }
        public bool IsRecording 
        { 
            get { return isRecording; } 
            private set 
            { 
                isRecording = value; OnPropertyChanged("IsRecording"); 
            } 
        }       
        public bool Start(string uri)
        {
            // FileMode.Create overwrites an existing file, and FileShare.Read lets others read it
            // during recording; this replaces any writer the Factory set.
            writer = ScnzWriter.Constructor.Start().New(new FileStream(uri, FileMode.Create, FileAccess.Write, FileShare.Read)).Subscribe(this).Construct();
            writer.Start(new FirstVersion());
            return IsRecording = writer.CanWrite;
        }
        public bool Start(Stream stream)
        {
            writer = ScnzWriter.Constructor.Start().New(stream).Subscribe(this).Construct();
            writer.Start(new FirstVersion());
            return IsRecording = writer.CanWrite;
        }
        /// <summary>
        /// Needs a writer from Start or the Factory; a live scanner has none until Start runs.
        /// </summary>
        public void Finish()
        {
            Elapsed = writer.Stop();
            IsRecording = false;
        }
        #endregion

        #region IPlayer        
        public bool CanPlay { get { return reader.CanRead; } }
        public bool CanSeek { get { return reader.CanSeek; } }
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { isPlaying = value; OnPropertyChanged("IsPlaying"); }
        }
        /// <summary>
        /// Always false; assignments are ignored.
        /// </summary>
        public bool Paused
        {
            get { return false; }
            set { }
        }
        
        public bool TryNext()
        {
            var success = false;
            var prev = next;
            // Short-circuits: Query runs only if PeekNext succeeded and Read only if both did;
            // prev keeps the header from before the peek so Report gets the old and new pair.
            if (success = reader.PeekNext(ref next) && syncer.Query(ref next) && reader.Read(ref frame))
            {
                Frame = new Frame(frame.Index, frame.Color.Timestamp, frame.Color.Data, frame.Depth.Timestamp, frame.Depth.Data);
                syncer.Report(prev, next);
            }
                  
            return success;
        }
        public bool Seek(int seekTo)
        {                              
            var current = reader.Position;
            // Non-negative values are absolute; negative ones step back from the current position,
            // clamped at 0. At 10, -3 goes to 7 and returns true; at 2, -5 goes to 0 and returns
            // false because 0 is not -3.
            reader.Position = seekTo >= 0 ? seekTo : (current + seekTo) > 0 ? (current + seekTo) : 0;
            return seekTo < 0 ? reader.Position == (current + seekTo) : reader.Position == seekTo;
        }                
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // A recording started by Start is finished, so its file is closed.
            if (IsRecording)
                Finish();
            if (device is IDisposable)
                (device as IDisposable).Dispose();
        }
        #endregion        
    }
}
