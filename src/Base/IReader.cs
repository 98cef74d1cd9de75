/*
 * Generic reader of struct frames, each filled by ref; Start takes a header and returns an int,
 * and Stop ends reading.
 */
namespace ObleVex.Base
{
    internal interface IReader<Frame, Next> where Frame : struct where Next : struct
    {
        bool CanRead { get; }

        bool CanSeek { get; }

        bool HasNext { get; }

        int Position { get; set; }

        int Start(IHeader header);

        bool Read(ref Frame frame);

        bool PeekNext(ref Next header);

        void Stop();
    }
}
