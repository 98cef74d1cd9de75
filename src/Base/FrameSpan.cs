using System;
using System.Runtime.Serialization;

namespace ObleVex.Base
{
  [DataContract]
  public struct FrameSpan
  {
    [DataMember(Order = 1)]
    public readonly long StartTime;     // Freak out! We used to have int here!

    [DataMember(Order = 2)]
    public readonly long EndTime;

    [DataMember(Order = 3)]
    public readonly int Frames;         // number of frames sent

    public FrameSpan(int frames, long start, long end)
    {
      this.Frames = frames;
      this.StartTime = start;
      this.EndTime = end;
    }

    /// <summary>
    /// Frames per second.
    /// Kinect2 (relative) timestamp is in ticks: i.e  100-nanosecond units (1 second = 10,000,000 ticks) 
    /// http://msdn.microsoft.com/en-us/magazine/dd483322.aspx
    /// </summary>
    public float FPS
    {
      // Frames per elapsed second. For example, 300 frames over 100,000,000 ticks, which is 10
      // seconds, gives 30 fps. If the span is zero the division gives infinity.
      get { return Frames == 0 ? 0 : 1.0f / ((EndTime - StartTime) / 10000000.0f / Frames); }
    }

    public override string ToString()
    {
      // Shown as minutes:seconds.milliseconds; spans of an hour or more wrap because hours are not
      // printed.
      return String.Format(" {0} in {1} @ {2}", Frames, TimeSpan.FromTicks(EndTime - StartTime).ToString(@"mm\:ss\.fff"), Frames == 0 ? 0 : 1.0f / ((EndTime - StartTime) / 10000000.0f / Frames));
    }
  }
}
