/*
 * Checks that face recordings round-trip. Frames taken from a live detector and written to a file
 * must come back from a virtual detector with the same indexes, times and IDs, and with
 * orientations and points equal within a float tolerance. Record and the shared Recordings helpers
 * drive capture and playback. The group test writes two files directly with FacextWriter and
 * leaves group creation to Recordings.PlayWithAndWithoutSyncFile. The HighDetector test also waits
 * for a face model file to appear in the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObleVex.Base;
using ObleVex.Face;
using Xunit;

namespace ObleVex.Tests
{
  using Face = ObleVex.Face.Face;

  public class FaceTests
  {
    /// <summary>
    /// Records the live sensor to a .facext file and keeps each frame taken.
    /// </summary>
    internal static List<FaceFrame> Record(string path, int frames, out FrameSpan elapsed)
    {
      var taken = new List<FaceFrame>();
      Assert.True(Detector.Factory.Create(new CreationParameters(null, DetectorType.Live, DetectorMode.Record), out var detector));
      Assert.True(detector.Start(path));
      // The key is 0 while no face is in view and the frame's RelativeTime ticks otherwise; the
      // last callback keeps each taken frame.
      Recordings.Capture(detector, () => detector.Frame.FaceCount > 0 ? detector.Frame.RelativeTime.Ticks : 0, frames, () => taken.Add(detector.Frame));
      detector.Finish();
      // Elapsed is read after Finish so it covers the whole recording.
      elapsed = detector.Elapsed;
      detector.Dispose();
      return taken;
    }

    /// <summary>
    /// The face files keep seven significant digits.
    /// </summary>
    static void AssertClose(IEnumerable<float> expected, IEnumerable<float> actual)
    {
      Assert.Equal(expected.Count(), actual.Count());
      // Each pair may differ by at most 1e-5, so 0.7000001 against 0.7 passes and 0.70002 fails;
      // counts are compared first because Zip stops at the shorter sequence.
      Assert.All(expected.Zip(actual, (a, b) => Math.Abs(a - b)), difference => Assert.InRange(difference, 0, 1e-5f));
    }

    /// <summary>
    /// Flattens a quaternion, and below a point list, into floats in X, Y, Z (then W) order so
    /// AssertClose compares them element by element.
    /// </summary>
    static float[] Floats(OpenTK.Quaternion q) { return new[] { q.X, q.Y, q.Z, q.W }; }

    static IEnumerable<float> Floats(IEnumerable<OpenTK.Vector3> points) { return points.SelectMany(p => new[] { p.X, p.Y, p.Z }); }

    [Fact]
    public void LiveDetectorRecordsWhatAVirtualDetectorPlaysBack()
    {
      var path = Path.Combine(Recordings.NewFolder(), "faces.facext");
      var taken = Record(path, 5, out var elapsed);
      // Every captured frame must have been written: the recorder's frame count equals the list
      // length.
      Assert.Equal(taken.Count, elapsed.Frames);
      // The test needs exactly one face in front of the sensor.
      Assert.All(taken, frame => Assert.Equal(1, frame.FaceCount));

      Assert.True(Detector.Factory.Create(new CreationParameters(path, DetectorType.Virtual, DetectorMode.Play), out var detector));
      Assert.Equal(taken.Count, detector.Max);
      var played = Recordings.PlayAll(detector, () => detector.Frame);
      Assert.Equal(taken.Select(frame => frame.Index), played.Select(frame => frame.Index));
      Assert.Equal(taken.Select(frame => frame.RelativeTime), played.Select(frame => frame.RelativeTime));
      foreach (var (original, frame) in taken.Zip(played, (a, b) => (a, b)))
      {
        Assert.Equal(original.Faces.Single().ID, frame.Faces.Single().ID);
        AssertClose(Floats(original.Faces.Single().Orientation), Floats(frame.Faces.Single().Orientation));
        AssertClose(Floats(original.Faces.Single().FacePoints), Floats(frame.Faces.Single().FacePoints));
      }
      // The nose must differ between frames 0 and 3, so a file that repeats one frame fails.
      Assert.NotEqual(played[0].Faces.Single().Nose, played[3].Faces.Single().Nose);

      // After Seek(2) the next TryNext yields the third recorded frame.
      Assert.True(detector.Seek(2));
      Assert.True(detector.TryNext());
      Assert.Equal(taken[2].Index, detector.Frame.Index);
      detector.Dispose();
    }

    /// <summary>
    /// All five points share one position and the quaternion is (0, 0, 0, 1); only the ID varies
    /// between calls.
    /// </summary>
    static Face Person(ulong id)
    {
      var point = new OpenTK.Vector3(0, .7f, 2);
      return new Face(id, point, point, point, point, point, new OpenTK.Quaternion(0, 0, 0, 1));
    }

    [Fact]
    public void DetectorGroupPlaysRecordingsTogetherWithAndWithoutASyncFile()
    {
      var folder = Recordings.NewFolder();
      var uris = new[] { Path.Combine(folder, "left.facext"), Path.Combine(folder, "right.facext") };
      for (var file = 0; file < 2; file++)
      {
        var writer = ObleVex.Face.Writers.FacextWriter.Constructor.Start().New(uris[file]).Construct();
        writer.Start(null);
        for (var i = 1; i <= 6; i++)
          writer.Write(new FaceFrame(i, new TimeSpan(i * 1000 + file * 2500), new[] { Person(5) }));
        writer.Stop();
      }
      var creation = new GroupCreationParameters(uris, DetectorType.Virtual, DetectorMode.Play);

      // With a sync file the group is built with virtual sync and offset 0, otherwise with the
      // plain overload; the last lambda gives the per-file frame indexes the helper compares.
      Recordings.PlayWithAndWithoutSyncFile(folder, syncfile =>
      {
        DetectorGroup group;
        Assert.True(syncfile != null
          ? DetectorGroup.Factory.Create(creation, new SyncCreation(syncfile, 0, DetectorSync.Virtual), out group)
          : DetectorGroup.Factory.Create(creation, out group));
        return group;
      }, group => group.Frame.Frames.Select(frame => frame.Index).ToArray());
    }

    [Fact]
    public void LiveHighDetectorBuildsTheFaceModelAndRecordsWhatAVirtualOnePlaysBack()
    {
      var folder = Recordings.NewFolder();
      var path = Path.Combine(folder, "face.hdfacext");
      // Deleting any earlier new_face.ply makes the check below see only the file this run writes.
      var model = Path.Combine(Environment.CurrentDirectory, "new_face.ply");
      File.Delete(model);
      var taken = new List<HDFaceFrame>();
      Assert.True(HighDetector.Factory.Create(new CreationParameters(null, DetectorType.Live, DetectorMode.Record), out var detector));
      Assert.True(detector.Start(path));
      // The model builder completes after about 100 frames in which it sees the face.
      Recordings.Capture(detector, () => detector.Frame.Face.Orientation.W != 0 ? detector.Frame.RelativeTime.Ticks : 0, 120, () => taken.Add(detector.Frame));
      detector.Finish();
      detector.Dispose();
      // Elapsed is read here after Dispose and must still match the captured count.
      Assert.Equal(taken.Count, detector.Elapsed.Frames);
      // The model file may appear some time after recording ends, so this polls for up to five
      // seconds; ReadLines throws if it never appears.
      var deadline = DateTime.Now.AddSeconds(5);
      while (!File.Exists(model) && DateTime.Now < deadline) System.Threading.Thread.Sleep(50);
      // A PLY file's first line is the word ply.
      Assert.Equal("ply", File.ReadLines(model).First());

      Assert.True(HighDetector.Factory.Create(new CreationParameters(path, DetectorType.Virtual, DetectorMode.Play), out var player));
      Assert.Equal(taken.Count, player.Max);
      var played = Recordings.PlayAll(player, () => player.Frame);
      Assert.Equal(taken.Count, played.Count);
      foreach (var (original, frame) in taken.Zip(played, (a, b) => (a.Face, b.Face)))
      {
        Assert.Equal(original.ID, frame.ID);
        AssertClose(Floats(new[] { original.Position }), Floats(new[] { frame.Position }));
        AssertClose(Floats(original.Orientation), Floats(frame.Orientation));
        // Quality is compared exactly, unlike the float values.
        Assert.Equal(original.Quality, frame.Quality);
        AssertClose(original.Vertices.SelectMany(v => new[] { v.X, v.Y, v.Z }), frame.Vertices.SelectMany(v => new[] { v.X, v.Y, v.Z }));
      }
      player.Dispose();
    }
  }
}
