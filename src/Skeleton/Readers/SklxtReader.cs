using System.Linq;
using FileHelpers.MasterDetail;
using ObleVex.Base;
using ObleVex.Skeleton.Sklxt;

namespace ObleVex.Skeleton.Readers
{
  /// <summary>
  /// Reads a .sklxt recording: the whole file is parsed on construction and played back frame by
  /// frame.
  /// </summary>
  internal sealed class SklxtReader : Device, IReader<SkeletonFrame, SkeletonHeader>
  {
    /// <summary>
    /// All parsed frames.
    /// </summary>
    private readonly MasterDetails<object, object>[] allFrames;

    /// <summary>
    /// Index of the frame that the next Read returns.
    /// </summary>
    private int currentFrame;

    public SklxtReader(string filename)
    {
      var engine = new MasterDetailEngine(typeof(FrameContainer), typeof(SkeletonContainer), CommonSelector.MasterIfBegins, "Frame");
      allFrames = engine.ReadFile(filename);
    }

    public bool CanRead { get { return true; } }

    public bool CanSeek { get { return true; } }

    public bool HasNext { get { return currentFrame < allFrames.Length; } }

    /// <summary>
    /// Setting Position to n makes the next Read return frame n.
    /// </summary>
    public int Position
    {
      get { return currentFrame; }
      set { currentFrame = value; }
    }

    public int Start(IHeader header)
    {
      return allFrames.Length;
    }

    public bool Read(ref SkeletonFrame frame)
    {
      if (!HasNext) return false;
      var record = allFrames[currentFrame++];
      var master = (FrameContainer)record.Master;
      var skeletons = record.Details.Cast<SkeletonContainer>().Select(container => container.ToSkeleton());
      frame = new SkeletonFrame(master.Index, skeletons.ToArray(), master.Floor, master.TimeStamp);
      return true;
    }

    public bool PeekNext(ref SkeletonHeader header)
    {
      if (!HasNext) return false;
      header = new SkeletonHeader(((FrameContainer)allFrames[currentFrame].Master).TimeStamp);
      return true;
    }

    public void Stop() { }
  }
}
