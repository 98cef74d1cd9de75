/*
 * Recorder contract: start to a URI string or an open stream, then Finish.
 */
using System.IO;

namespace ObleVex.Base
{
    public interface IRecorder
    {
        bool CanRecord { get; }

        bool IsRecording { get; }

        bool Start(string uri);

        bool Start(Stream stream);

        void Finish();
    }
}
