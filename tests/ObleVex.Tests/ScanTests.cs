/*
 * Checks the scanner end to end: recording a live sensor to a file or to a stream, playing a file
 * back with seeks, playing several files as a group under each sync choice, and stopping on
 * damaged files. Record keys copies of the taken frames by depth timestamp, so played frames can
 * be matched to their originals whatever their index. Several tests read or patch the file bytes
 * directly. Each frame record holds a colour length 20 bytes in, the colour payload from 24, then
 * a four-byte depth length and the depth payload.
 */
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
        // Copies of the colour and depth arrays are kept so later frames cannot change what was
        // taken; a repeated depth timestamp overwrites the earlier entry.
        taken[frame.Depth.Timestamp] = new Frame(frame.Index, frame.Color.Timestamp, (byte[])frame.Color.Data.Clone(), frame.Depth.Timestamp, (byte[])frame.Depth.Data.Clone());
      });
      scanner.Finish();
      elapsed = scanner.Elapsed;
      scanner.Dispose();
      return taken;
    }

    static double ColourError(byte[] a, byte[] b)
    {
      // Mean absolute difference per byte; Zip stops at the shorter array.
      return a.Zip(b, (x, y) => (double)Math.Abs(x - y)).Average();
    }

    [Fact]
    public void LiveScannerRecordsToAFileAndToAStream()
    {
      var path = Path.Combine(Recordings.NewFolder(), "live.scnz");
      var taken = Record(path, 5, out var elapsed);
      // At least the five requested frames are written, and no more than the distinct frames
      // taken.
      Assert.InRange(elapsed.Frames, 5, taken.Count);
      // The span starts at the earliest depth timestamp taken.
      Assert.Equal(taken.Keys.Min(), elapsed.StartTime);
      Assert.True(new FileInfo(path).Length > 1229060);

      Assert.True(Scanner.Factory.Create(new CreationParameters(null, ScannerType.Live, ScannerMode.Record), out var scanner));
      var stream = new MemoryStream();
      // The Start overload taking a stream records into memory instead of a file.
      Assert.True(scanner.Start(stream));
      Recordings.Capture(scanner, () => scanner.Frame.Depth.Timestamp, 3);
      scanner.Finish();
      scanner.Dispose();
      Assert.True(scanner.Elapsed.Frames >= 3);
      // The stream's first four bytes, read as an Int32, hold the finished frame count.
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
      // Played indexes run 0, 1, 2, … without gaps.
      Assert.Equal(Enumerable.Range(0, played.Count), played.Select(frame => frame.Index));
      Assert.Equal(played.Count, scanner.Max);
      Assert.False(scanner.CanPlay);
      var properties = (ScannerProperties)scanner.Properties;
      // The name matches the file name without its extension: kitchen.scnz gives kitchen.
      Assert.Equal("kitchen", properties.Name);
      Assert.Equal(ImageResolution.R1920x1080, properties.Resolution);
      Assert.Equal(TimeSpan.Zero, properties.SyncOffset);

      var depths = new List<byte[]>();
      foreach (var frame in played.Take(3))
      {
        // Seek then TryNext lands on that frame; the original is found by depth timestamp because
        // indexes can differ from the live ones.
        Assert.True(scanner.Seek(frame.Index));
        Assert.True(scanner.TryNext());
        var original = taken[scanner.Frame.Depth.Timestamp];
        Assert.Equal(frame.Depth.Timestamp, scanner.Frame.Depth.Timestamp);
        Assert.Equal(original.Color.Timestamp, scanner.Frame.Color.Timestamp);
        // Depth must round-trip byte for byte, while colour may differ by up to 4 per byte on
        // average.
        Assert.Equal(original.Depth.Data, scanner.Frame.Depth.Data);
        Assert.InRange(ColourError(original.Color.Data, scanner.Frame.Color.Data), 0, 4);
        depths.Add((byte[])scanner.Frame.Depth.Data.Clone());
      }
      // Different depth data for frames 0 and 1 shows that Seek really moved.
      Assert.NotEqual(depths[0], depths[1]);
      scanner.Dispose();

      // A header of another resolution plays the same 512x424 depth frames.
      var bytes = File.ReadAllBytes(path);
      // Overwrites the resolution field at byte offset 8 of the header with R512x424.
      BitConverter.GetBytes((int)ImageResolution.R512x424).CopyTo(bytes, 8);
      File.WriteAllBytes(path, bytes);
      Assert.True(Scanner.Factory.Create(new CreationParameters(path, ScannerType.Virtual, ScannerMode.Play), out scanner));
      // Every frame must still carry 512*424 depth pixels of two bytes each, 434,176 bytes.
      Assert.Equal(played.Count, Recordings.PlayAll(scanner, () => scanner.Frame.Depth.Data.Length).Count(length => length == 512 * 424 * 2));
      scanner.Dispose();
    }

    [Fact]
    public void ScannerGroupPlaysRecordingsTogetherWithAndWithoutASyncFile()
    {
      var folder = Recordings.NewFolder();
      var uris = new[] { Path.Combine(folder, "left.scnz"), Path.Combine(folder, "right.scnz") };
      foreach (var uri in uris) Record(uri, 4, out _);
      var syncfile = Path.Combine(folder, "sync.txt");
      // Each row pairs a recording's name with an offset.
      File.WriteAllLines(syncfile, new[] { "left 1000", "right 2000" });

      // No sync file, MinForward, and the NullSyncer for ScannerSync.None or a single file.
      foreach (var (files, sync) in new[] { (2, (ScannerSync?)null), (2, ScannerSync.MinForward), (2, ScannerSync.None), (1, ScannerSync.MinForward) })
      {
        // Each case plays the first one or two files, either as a plain group or with the sync
        // file, offset 1 and the given ScannerSync.
        var creation = new GroupCreationParameters(uris.Take(files).ToArray(), ScannerType.Virtual, ScannerMode.Play);
        ScannerGroup group;
        Assert.True(sync == null
          ? ScannerGroup.Factory.Create(creation, out group)
          : ScannerGroup.Factory.Create(creation, new SyncCreation(syncfile, 1, sync.Value), out group));
        var played = Recordings.PlayAll(group, () => group.Frame);
        // The failure message names the sync mode and how many frames played.
        Assert.True(played.Count >= 3, sync + " played " + played.Count);
        Assert.All(played, frame => Assert.Equal(files, frame.Frames.Length));
        // Only MinForward over two files reports synced timestamps.
        Assert.Equal(files == 2 && sync == ScannerSync.MinForward, played[0].Sync.SyncedTimestamps != null);
        // With a sync file every case but two-file MinForward reports confidence 1; without one,
        // confidence is not 1.
        Assert.Equal(sync != null && !(files == 2 && sync == ScannerSync.MinForward), played[0].Sync.Confidence == 1);
        // Seek(1) then TryNext yields group frame 1.
        Assert.True(group.Seek(1));
        Assert.True(group.TryNext());
        Assert.Equal(1, group.Frame.Index);
        // A seek back clamped at 0 reports false, yet moves every scanner to the start.
        Assert.False(group.Seek(-5));
        Assert.True(group.TryNext());
        Assert.All(group.Frame.Frames, frame => Assert.Equal(0, frame.Index));
        group.Dispose();
      }

      // Eight cameras, more than there are device colours, synced by a file whose rows cam1 and
      // cam10 both lie in the name cam10 and that names no offset for the others.
      var cameras = new[] { 1, 2, 3, 4, 5, 6, 7, 10 }.Select(camera => Path.Combine(folder, "cam" + camera + ".scnz")).ToArray();
      // All eight are copies of the left recording, so they share timestamps.
      foreach (var camera in cameras) File.Copy(uris[0], camera);
      File.WriteAllLines(syncfile, new[] { "cam1 1000", "cam10 2000" });
      // Creation must succeed even though two rows fit the name cam10 and six files have no row.
      Assert.True(ScannerGroup.Factory.Create(new GroupCreationParameters(cameras, ScannerType.Virtual, ScannerMode.Play), new SyncCreation(syncfile, 1, ScannerSync.MinForward), out var eight));
      Assert.True(eight.TryNext());
      Assert.Equal(8, eight.Frame.Frames.Length);
      eight.Dispose();
    }

    /// <summary>
    /// Records two frames and returns the file's bytes with the offset of each frame's record.
    /// </summary>
    static byte[] TwoFrames(string path, out int first, out int second)
    {
      Record(path, 2, out _);
      var bytes = File.ReadAllBytes(path);
      // first is a fixed offset; the next record starts after the 24 bytes before the colour
      // payload, the payload itself, the four-byte depth length and the depth payload.
      first = 8 + 1229052;
      var colour = BitConverter.ToInt32(bytes, first + 20);
      second = first + 24 + colour + 4 + BitConverter.ToInt32(bytes, first + 24 + colour);
      return bytes;
    }

    static bool PlaysSecondFrame(string path, byte[] bytes)
    {
      // Overwrites the file, then reports whether a second frame plays after the first; the
      // finally block disposes the scanner even when TryNext throws.
      File.WriteAllBytes(path, bytes);
      Assert.True(Scanner.Factory.Create(new CreationParameters(path, ScannerType.Virtual, ScannerMode.Play), out var scanner));
      try
      {
        Assert.True(scanner.TryNext());
        return scanner.TryNext();
      }
      finally { scanner.Dispose(); }
    }

    [Fact]
    public void CorruptOrTruncatedRecordingsStopPlayback()
    {
      var path = Path.Combine(Recordings.NewFolder(), "scan.scnz");
      var bytes = TwoFrames(path, out var first, out var second);
      // The undamaged bytes play both frames.
      Assert.True(PlaysSecondFrame(path, bytes));

      // A truncated file: the second frame's depth runs past the end.
      Assert.Throws<InvalidDataException>(() => PlaysSecondFrame(path, bytes.Take(bytes.Length - 10).ToArray()));

      // A corrupt colour size.
      var corrupt = (byte[])bytes.Clone();
      // Sets the second frame's colour length to int.MaxValue, far past the end of the file, which
      // must throw.
      BitConverter.GetBytes(int.MaxValue).CopyTo(corrupt, second + 20);
      Assert.Throws<InvalidDataException>(() => PlaysSecondFrame(path, corrupt));

      // A colour payload that is no JPEG, and a depth payload cut short, fail to decompress.
      corrupt = (byte[])bytes.Clone();
      // Zeroes the first colour payload byte, so the decode fails and playback returns false
      // rather than throwing.
      corrupt[second + 24] = 0;
      Assert.False(PlaysSecondFrame(path, corrupt));
      corrupt = (byte[])bytes.Clone();
      var colour = BitConverter.ToInt32(bytes, second + 20);
      var depth = BitConverter.ToInt32(bytes, second + 24 + colour);
      // Shortens the stored depth length by 100 and drops the last 100 bytes, so the file ends
      // where the record says but the depth payload is cut short.
      BitConverter.GetBytes(depth - 100).CopyTo(corrupt, second + 24 + colour);
      Assert.False(PlaysSecondFrame(path, corrupt.Take(corrupt.Length - 100).ToArray()));
    }
}
}
