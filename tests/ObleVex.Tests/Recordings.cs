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
    /// handing each to <paramref name="take"/>; a live player reports each sensor frame once, so a
    /// TryNext that succeeds never gives a time already seen.
    /// </summary>
    internal static void Capture(IPlayer player, Func<long> time, int frames, Action take = null)
    {
      var seen = new HashSet<long>();
      var deadline = DateTime.Now.AddSeconds(30);
      while (seen.Count < frames && DateTime.Now < deadline)
      {
        if (player.TryNext() && time() > 0)
        {
          Assert.True(seen.Add(time()), "frame reported twice");
          if (take != null) take();
        }
        Thread.Sleep(5);
      }
    }

    /// <summary>
    /// Plays a group of two recordings, left and right, of six frames, the second 2500 ticks
    /// behind the first, made without a sync file and with two that align them: offsets 500 and
    /// 3000, and 2500 for right alone, left taking 0. Only aligned does each group frame pair
    /// frames of the same index. Seeking to 1 then gives both frames 2, and a seek back that is
    /// clamped at 0 reports false yet moves both to the start.
    /// </summary>
    internal static void PlayWithAndWithoutSyncFile<T>(string folder, Func<string, T> create, Func<T, int[]> indices) where T : IPlayer, IDisposable
    {
      var syncfiles = new[] { null, Path.Combine(folder, "sync.txt"), Path.Combine(folder, "right.txt") };
      File.WriteAllLines(syncfiles[1], new[] { "left 500", "right 3000" });
      File.WriteAllLines(syncfiles[2], new[] { "right 2500" });
      foreach (var syncfile in syncfiles)
      {
        var group = create(syncfile);
        Assert.Equal(6, group.Max);
        var played = PlayAll(group, () => indices(group));
        Assert.True(played.Count >= 6);
        Assert.Equal(syncfile != null, played.All(pair => pair[0] == pair[1]));
        Assert.True(group.Seek(1));
        Assert.True(group.TryNext());
        Assert.Equal(new[] { 2, 2 }, indices(group));
        Assert.False(group.Seek(-5));
        Assert.True(group.TryNext());
        Assert.Equal(new[] { 1, 1 }, indices(group));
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
