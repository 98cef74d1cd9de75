using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObleVex.Base;

namespace ObleVex.Tests
{
  /// <summary>
  /// Drives players as a caller does and makes a fresh folder for each test's files.
  /// </summary>
  static class Recordings
  {
    internal static string NewFolder()
    {
      var folder = Path.Combine(Path.GetTempPath(), "oblevex-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Calls TryNext on a live player until <paramref name="frames"/> new frames have been taken,
    /// handing each to <paramref name="take"/>; a live player repeats its last frame until the
    /// sensor delivers the next one.
    /// </summary>
    internal static void Capture(IPlayer player, Func<long> time, int frames, Action take = null)
    {
      var seen = new HashSet<long>();
      var deadline = DateTime.Now.AddSeconds(30);
      while (seen.Count < frames && DateTime.Now < deadline)
      {
        if (player.TryNext() && time() > 0 && seen.Add(time()) && take != null) take();
        Thread.Sleep(5);
      }
    }

    /// <summary>
    /// Plays a recording to its end and returns what <paramref name="take"/> makes of each frame.
    /// </summary>
    internal static List<T> PlayAll<T>(IPlayer player, Func<T> take)
    {
      var frames = new List<T>();
      while (player.TryNext()) frames.Add(take());
      return frames;
    }
  }
}
