using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObleVex.Base;
using ObleVex.Scan;
using Xunit;

namespace ObleVex.Tests
{
  public class ScanTests
  {
    /// <summary>
    /// Records the live sensor to a .scnz file and keeps a copy of each frame taken, by depth
    /// timestamp.
    /// </summary>
    internal static Dictionary<long, Frame> Record(string path, int frames, out FrameSpan elapsed)
    {
      var taken = new Dictionary<long, Frame>();
      Assert.True(Scanner.Factory.Create(new CreationParameters(null, ScannerType.Live, ScannerMode.Record), out var scanner));
      Assert.True(scanner.Start(path));
      Recordings.Capture(scanner, () => scanner.Frame.Depth.Timestamp, frames, () =>
      {
        var frame = scanner.Frame;
        taken[frame.Depth.Timestamp] = new Frame(frame.Index, frame.Color.Timestamp, (byte[])frame.Color.Data.Clone(), frame.Depth.Timestamp, (byte[])frame.Depth.Data.Clone());
      });
      scanner.Finish();
      elapsed = scanner.Elapsed;
      scanner.Dispose();
      return taken;
    }

    static double ColourError(byte[] a, byte[] b)
    {
      return a.Zip(b, (x, y) => (double)Math.Abs(x - y)).Average();
    }

    [Fact]
    public void LiveScannerRecordsToAFileAndToAStream()
    {
      var path = Path.Combine(Recordings.NewFolder(), "live.scnz");
      var taken = Record(path, 5, out var elapsed);
      Assert.InRange(elapsed.Frames, 5, taken.Count);
      Assert.Equal(taken.Keys.Min(), elapsed.StartTime);
      Assert.True(new FileInfo(path).Length > 1229060);

      Assert.True(Scanner.Factory.Create(new CreationParameters(null, ScannerType.Live, ScannerMode.Record), out var scanner));
      var stream = new MemoryStream();
      Assert.True(scanner.Start(stream));
      Recordings.Capture(scanner, () => scanner.Frame.Depth.Timestamp, 3);
      scanner.Finish();
      scanner.Dispose();
      Assert.True(scanner.Elapsed.Frames >= 3);
      Assert.Equal(scanner.Elapsed.Frames, BitConverter.ToInt32(stream.ToArray(), 0));
    }

    [Fact]
    public void VirtualScannerPlaysBackAndSeeks()
    {
      var path = Path.Combine(Recordings.NewFolder(), "kitchen.scnz");
      var taken = Record(path, 6, out var elapsed);

      Assert.True(Scanner.Factory.Create(new CreationParameters(path, ScannerType.Virtual, ScannerMode.Play), out var scanner));
      var played = Recordings.PlayAll(scanner, () => scanner.Frame);
      Assert.Equal(elapsed.Frames, played.Count);
      Assert.Equal(Enumerable.Range(0, played.Count), played.Select(frame => frame.Index));
      Assert.Equal(played.Count - 1, scanner.Max);
      var properties = (ScannerProperties)scanner.Properties;
      Assert.Equal("kitchen", properties.Name);
      Assert.Equal(ImageResolution.R1920x1080, properties.Resolution);
      Assert.Equal(TimeSpan.Zero, properties.SyncOffset);

      var depths = new List<byte[]>();
      foreach (var frame in played.Take(3))
      {
        Assert.True(scanner.Seek(frame.Index));
        Assert.True(scanner.TryNext());
        var original = taken[scanner.Frame.Depth.Timestamp];
        Assert.Equal(frame.Depth.Timestamp, scanner.Frame.Depth.Timestamp);
        Assert.Equal(original.Color.Timestamp, scanner.Frame.Color.Timestamp);
        Assert.Equal(original.Depth.Data, scanner.Frame.Depth.Data);
        Assert.InRange(ColourError(original.Color.Data, scanner.Frame.Color.Data), 0, 4);
        depths.Add((byte[])scanner.Frame.Depth.Data.Clone());
      }
      Assert.NotEqual(depths[0], depths[1]);
      scanner.Dispose();
    }
  
    [Fact]
    public void ScannerGroupPlaysRecordingsTogetherWithAndWithoutASyncFile()
    {
      var folder = Recordings.NewFolder();
      var uris = new[] { Path.Combine(folder, "left.scnz"), Path.Combine(folder, "right.scnz") };
      foreach (var uri in uris) Record(uri, 4, out _);
      var creation = new GroupCreationParameters(uris, ScannerType.Virtual, ScannerMode.Play);
      var syncfile = Path.Combine(folder, "sync.txt");
      File.WriteAllLines(syncfile, new[] { "left 1000", "right 2000" });

      foreach (var sync in new ScannerSync?[] { null, ScannerSync.MinForward, ScannerSync.None })
      {
        ScannerGroup group;
        Assert.True(sync == null
          ? ScannerGroup.Factory.Create(creation, out group)
          : ScannerGroup.Factory.Create(creation, new SyncCreation(syncfile, 1, sync.Value), out group));
        var played = Recordings.PlayAll(group, () => group.Frame);
        Assert.True(played.Count >= 3, sync + " played " + played.Count);
        Assert.All(played, frame => Assert.Equal(2, frame.Frames.Length));
        Assert.Equal(sync == ScannerSync.MinForward, played[0].Sync.SyncedTimestamps != null);
        Assert.True(group.Seek(1));
        Assert.True(group.TryNext());
        Assert.Equal(1, group.Frame.Index);
        group.Dispose();
      }
    }
}
}
