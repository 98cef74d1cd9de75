using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ObleVex.Base;
using Xunit;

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
    /// Plays a group of two recordings of six frames, the second 2500 ticks behind the first,
    /// made without and with a sync file whose offsets, 500 and 3000, align them: only then does
    /// each group frame pair frames of the same index. Seeking to 1 then gives both frames 2.
    /// </summary>
    internal static void PlayWithAndWithoutSyncFile<T>(Func<bool, T> create, Func<T, int[]> indices) where T : IPlayer, IDisposable
    {
      foreach (var withSyncFile in new[] { false, true })
      {
        var group = create(withSyncFile);
        Assert.Equal(6, group.Max);
        var played = PlayAll(group, () => indices(group));
        Assert.True(played.Count >= 6);
        Assert.Equal(withSyncFile, played.All(pair => pair[0] == pair[1]));
        Assert.True(group.Seek(1));
        Assert.True(group.TryNext());
        Assert.Equal(new[] { 2, 2 }, indices(group));
        group.Dispose();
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
