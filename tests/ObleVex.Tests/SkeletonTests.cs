/*
 * Checks that skeleton recordings round-trip. Frames from a live tracker written to a .sklxt file
 * must replay with the same indexes, times, floor, skeleton states and lean, and with all 25
 * joints exactly equal. Person and Write build synthetic recordings for two tests. The group test
 * leaves creation to Recordings.PlayWithAndWithoutSyncFile. The splitter test subscribes an
 * SklxtSplitter to a virtual tracker and checks that it writes one file per person.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObleVex.Base;
using ObleVex.Skeleton;
using ObleVex.Skeleton.Sklxt;
using Xunit;
using K2 = Microsoft.Kinect;

namespace ObleVex.Tests
{
  using Skeleton = ObleVex.Skeleton.Skeleton;

  public class SkeletonTests
  {
    /// <summary>
    /// Records the live sensor to a .sklxt file and keeps each frame taken.
    /// </summary>
    internal static List<SkeletonFrame> Record(string path, int frames, out FrameSpan elapsed)
    {
      var taken = new List<SkeletonFrame>();
      Assert.True(Tracker.Factory.Create(new CreationParameters(null, TrackerType.Live, TrackerMode.Record), out var tracker));
      Assert.True(tracker.Start(path));
      // Frames are keyed by RelativeTime ticks and every taken frame is kept.
      Recordings.Capture(tracker, () => tracker.Frame.RelativeTime.Ticks, frames, () => taken.Add(tracker.Frame));
      tracker.Finish();
      elapsed = tracker.Elapsed;
      tracker.Dispose();
      return taken;
    }

    [Fact]
    public void LiveTrackerRecordsWhatAVirtualTrackerPlaysBack()
    {
      var path = Path.Combine(Recordings.NewFolder(), "walk.sklxt");
      var taken = Record(path, 5, out var elapsed);
      Assert.Equal(taken.Count, elapsed.Frames);
      // The test needs exactly one tracked person.
      Assert.All(taken, frame => Assert.Equal(1, frame.UserCount));

      Assert.True(Tracker.Factory.Create(new CreationParameters(path, TrackerType.Virtual, TrackerMode.Play), out var tracker));
      Assert.Equal(taken.Count, tracker.Max);
      var played = Recordings.PlayAll(tracker, () => tracker.Frame);
      Assert.Equal(taken.Count, played.Count);
      foreach (var (original, frame) in taken.Zip(played, (a, b) => (a, b)))
      {
        Assert.Equal(original.Index, frame.Index);
        Assert.Equal(original.RelativeTime, frame.RelativeTime);
        Assert.Equal(original.Floor, frame.Floor);
        var (skeleton, copy) = (original.Skeletons.Single(), frame.Skeletons.Single());
        Assert.Equal(skeleton.ID, copy.ID);
        Assert.Equal(skeleton.State, copy.State);
        Assert.Equal(skeleton.LeanTrackingState, copy.LeanTrackingState);
        Assert.Equal(skeleton.Lean, copy.Lean);
        // Joints compare exactly, with no float tolerance, unlike the face files.
        Assert.All(Enumerable.Range(0, 25), joint => Assert.Equal(skeleton[joint], copy[joint]));
      }
      // Joint 3 must move between frames 0 and 3, so a file that repeats one frame fails.
      Assert.NotEqual(played[0].Skeletons[0][3], played[3].Skeletons[0][3]);

      Assert.True(tracker.Seek(2));
      Assert.True(tracker.TryNext());
      Assert.Equal(taken[2].Index, tracker.Frame.Index);
      tracker.Dispose();
    }

    static Skeleton Person(ulong id, float x)
    {
      // Joint j sits at (x, j/10, 2), so joint 5 of a person at x = 1 lies at (1, 0.5, 2).
      var joints = Enumerable.Range(0, 25).Select(joint => new SkeletonJoint(joint, new[] { 2, x, joint / 10f, 2, 0, 0, 0, 1 }));
      return new Skeleton(id, TrackingState.Tracked, K2.TrackingState.Tracked, new K2.PointF(), joints.ToArray());
    }

    static void Write(string path, IEnumerable<SkeletonFrame> frames)
    {
      var writer = SklxtWriter.Constructor.Start().New(path).Construct();
      writer.Start(null);
      foreach (var frame in frames) writer.Write(frame);
      writer.Stop();
    }

    [Fact]
    public void TrackerGroupPlaysRecordingsTogetherWithAndWithoutASyncFile()
    {
      var folder = Recordings.NewFolder();
      var uris = new[] { Path.Combine(folder, "left.sklxt"), Path.Combine(folder, "right.sklxt") };
      for (var file = 0; file < 2; file++)
        Write(uris[file], Enumerable.Range(1, 6).Select(i => new SkeletonFrame(i, new[] { Person(7, 1) }, new float[4], i * 1000 + file * 2500)));
      var creation = new GroupCreationParameters(uris, TrackerType.Virtual, TrackerMode.Play);

      Recordings.PlayWithAndWithoutSyncFile(folder, syncfile =>
      {
        TrackerGroup group;
        Assert.True(syncfile != null
          ? TrackerGroup.Factory.Create(creation, new SyncCreation(syncfile, 0, ScannerSync.Virtual), out group)
          : TrackerGroup.Factory.Create(creation, out group));
        return group;
      }, group => group.Frame.Frames.Select(frame => frame.Index).ToArray());
    }

    [Fact]
    public void SklxtSplitterWritesOneRecordingAPerson()
    {
      var folder = Recordings.NewFolder();
      var path = Path.Combine(folder, "two.sklxt");
      // Frame 1 holds only person 7; frames 2 to 4 hold person 9, then person 7.
      Write(path, Enumerable.Range(1, 4).Select(i =>
        new SkeletonFrame(i, i == 1 ? new[] { Person(7, 1) } : new[] { Person(9, -1), Person(7, 1) }, new float[] { 0, 1, 0, 1 }, i * 1000)));

      Assert.True(Tracker.Factory.Create(new CreationParameters(path, TrackerType.Virtual, TrackerMode.Play), out var tracker));
      // The splitter receives each frame played by the loop below.
      var subscription = tracker.Subscribe(new SklxtSplitter(folder, "person"));
      while (tracker.TryNext()) { }
      subscription.Dispose();
      tracker.Dispose();

      // Person 7, seen from frame 1, becomes person_0 with 4 frames; person 9, seen from frame 2,
      // becomes person_1 with 3.
      foreach (var (name, id, frames) in new[] { ("person_0.sklxt", 7UL, 4), ("person_1.sklxt", 9UL, 3) })
      {
        Assert.True(Tracker.Factory.Create(new CreationParameters(Path.Combine(folder, name), TrackerType.Virtual, TrackerMode.Play), out var person));
        var played = Recordings.PlayAll(person, () => person.Frame);
        Assert.Equal(frames, played.Count);
        Assert.All(played, frame => Assert.Equal(id, frame.Skeletons.Single().ID));
        // Times are kept: 4 frames run 1000..4000 ticks, and 3 frames run 2000..4000.
        Assert.Equal(Enumerable.Range(5 - frames, frames).Select(i => i * 1000L), played.Select(frame => frame.RelativeTime.Ticks));
      }
    }
}
}
