/*
 * Generic writer of struct frames: Start with a header, Write each frame, and Stop returns a
 * FrameSpan.
 */
namespace ObleVex.Base
{
    internal interface IWriter<Frame, Previous> where Frame : struct where Previous : struct
    {
        bool CanWrite { get; }

        bool Start(IHeader header);

        bool Write(Frame frame);

        bool PeekPrevious(ref Previous header);

        FrameSpan Stop();
    }
}
