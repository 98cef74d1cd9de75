/*
 * Tests the small helpers around the sources: joint and depth point conversion, FrameSpan rates
 * and text, RelayCommand, and the PlayerCommands and RecorderCommands bases that callers subclass.
 * The nested Commands and Recorder classes supply the Can and On hooks. Commands logs seeks and
 * nexts so the test can check which actions the base let run. It also checks that virtual
 * factories return false and null for missing files, and that both MinForward syncers pick the
 * same streams to advance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ObleVex.Base;
using ObleVex.Commands;
using ObleVex.Skeleton;
using ObleVex.Sync.Syncers;
using Xunit;
using K2 = Microsoft.Kinect;

namespace ObleVex.Tests
{
  public class HelperTests
  {
    /// <summary>
    /// Commands as a caller subclasses them, logging what runs.
    /// </summary>
    sealed class Commands : PlayerCommands
    {
      /// <summary>
      /// Records each seek value and each TryNext result in call order for the command test to
      /// compare.
      /// </summary>
      internal readonly List<string> Log = new List<string>();

      internal Commands(IPlayer player) : base(player) { }

      /// <summary>
      /// Each Can hook gates the matching command: Play needs CanPlay, Seek needs CanSeek, and
      /// playing state is toggled by the On hooks.
      /// </summary>
      public override int Max { get { return player.Max; } }
      protected override bool CanPlay() { return player.CanPlay; }
      protected override bool CanCancelPlay() { return player.IsPlaying; }
      protected override bool CanSeek() { return player.CanSeek; }
      protected override void OnPlay() { player.IsPlaying = true; }
      protected override void OnPause() { player.IsPlaying = false; }
      protected override void OnStop() { player.IsPlaying = false; }
      protected override void OnRewind() { player.Seek(0); }
      protected override bool OnSeek(int value) { Log.Add("seek " + value); return player.Seek(value); }
      protected override void OnNext() { Log.Add("next " + player.TryNext()); }
      protected override void OnPrevious() { player.Seek(-1); }
    }

    sealed class Recorder : RecorderCommands
    {
      internal Recorder(IRecorder recorder) : base(recorder) { }

      /// <summary>
      /// Record is allowed only while not recording and Finish only while recording, so the two
      /// commands alternate.
      /// </summary>
      protected override bool CanRecord() { return !recorder.IsRecording; }
      protected override bool CanFinish() { return recorder.IsRecording; }
      protected override void OnRecord(string filename) { recorder.Start(filename); }
      protected override void OnFinish() { recorder.Finish(); }
    }

    [Fact]
    public void HelpersConvertPointsMeasureSpansAndRelayCommands()
    {
      // The array holds a leading value, then the position; ToCamera yields (.1, .7, 2) from (2,
      // .1, .7, 2, ...), as asserted below.
      var joint = new SkeletonJoint(3, new[] { 2, .1f, .7f, 2, 0, 0, 0, 1 });
      var camera = joint.ToCamera();
      Assert.Equal(new[] { .1f, .7f, 2 }, new[] { camera.X, camera.Y, camera.Z });
      Assert.Equal(new Point(1.5, 2.25), new K2.DepthSpacePoint { X = 1.5f, Y = 2.25f }.ToPoint());

      // 300 frames over 100,000,000 ticks, which is 10 seconds, give 300 / 10 = 30 FPS; ToString
      // pads the count to four characters.
      var span = new FrameSpan(300, 0, 100000000);
      Assert.Equal(30, span.FPS, 4);
      Assert.Equal(" 300 in 00:10.000 @ 30", span.ToString());
      // A zero-length span reports 0 FPS rather than dividing by zero.
      Assert.Equal(0, new FrameSpan(0, 0, 0).FPS);

      var runs = 0;
      // The predicate allows one run: after Execute sets runs to 1, CanExecute turns false.
      var command = new RelayCommand(() => runs++, () => runs < 1);
      Assert.True(command.CanExecute(null));
      command.Execute(null);
      Assert.False(command.CanExecute(null));
      // Without a predicate the command can always execute.
      Assert.True(new RelayCommand(() => { }).CanExecute(null));
      var typed = new RelayCommand<string>(text => runs += text.Length, text => text != null);
      // The typed predicate rejects null; Execute("abc") then adds 3, so runs goes from 1 to 4.
      Assert.False(typed.CanExecute(null));
      typed.Execute("abc");
      Assert.Equal(4, runs);
    }

    [Fact]
    public void CallerCommandsDriveATrackerAndRecordIt()
    {
      var folder = Recordings.NewFolder();
      var path = Path.Combine(folder, "commands.sklxt");
      Assert.True(Tracker.Factory.Create(new CreationParameters(null, TrackerType.Live, TrackerMode.Record), out var live));
      var recorder = new Recorder(live);
      // Before Start nothing is recording, so Finish is disabled.
      Assert.False(recorder.Finish.CanExecute(null));
      // The path passes through the Start command to OnRecord as the file name.
      recorder.Start.Execute(path);
      Recordings.Capture(live, () => live.Frame.RelativeTime.Ticks, 3);
      Assert.True(recorder.Finish.CanExecute(null));
      recorder.Finish.Execute(null);
      live.Dispose();
      // Elapsed counts exactly the three captured frames.
      Assert.Equal(3, live.Elapsed.Frames);

      Assert.True(Tracker.Factory.Create(new CreationParameters(path, TrackerType.Virtual, TrackerMode.Play), out var tracker));
      var commands = new Commands(tracker);
      // Trace of the log: Next reads frame 0 (true); Play sets IsPlaying, which disables Next and
      // Seek; Pause re-enables them; Seek(2) is logged; Next reads frame 2 (true); the next Next
      // returns false at the end of the three-frame file.
      commands.Next.Execute(null);
      commands.Play.Execute(null);
      Assert.False(commands.Next.CanExecute(null));
      Assert.False(commands.Seek.CanExecute(0));
      commands.Pause.Execute(null);
      Assert.True(commands.Seek.CanExecute(2));
      commands.Seek.Execute(2);
      commands.Next.Execute(null);
      commands.Next.Execute(null);
      Assert.Equal(new[] { "next True", "seek 2", "next True", "next False" }, commands.Log);
      tracker.Dispose();
    }

    [Fact]
    public void VirtualFactoriesRefuseMissingFiles()
    {
      // Each factory must report failure and leave its out value null instead of throwing.
      Assert.False(Scan.Scanner.Factory.Create(new Scan.CreationParameters("missing.scnz", Scan.ScannerType.Virtual, Scan.ScannerMode.Play), out var scanner));
      Assert.Null(scanner);
      Assert.False(Tracker.Factory.Create(new CreationParameters("missing.sklxt", TrackerType.Virtual, TrackerMode.Play), out var tracker));
      Assert.Null(tracker);
      Assert.False(Face.Detector.Factory.Create(new Face.CreationParameters("missing.facext", Face.DetectorType.Virtual, Face.DetectorMode.Play), out var detector));
      Assert.Null(detector);
    }

    [Fact]
    public void SkeletonAndFaceMinForwardAdvanceTheTightestMixOfFourStreams()
    {
      // Both syncers start from four zeroed timestamps.
      AdvancesStreamsOneAndThree(new SkeletonMinForward(new long[4]), time => new SkeletonHeader(time));
      AdvancesStreamsOneAndThree(new Sync.Syncers.FaceMinForward(new long[4]), time => new Face.FaceHeader(time));
    }

    static void AdvancesStreamsOneAndThree<T>(ISyncer<T> syncer, System.Func<long, T> header) where T : struct
    {
      // Only streams 1 and 3 advancing, with 0 and 2 held at their last frames, keeps the spread
      // at 10 ticks; every other mix spreads wider.
      var last = new long[] { 100, 20, 105, 30 };
      var next = new long[] { 900, 110, 905, 108 };
      // Reports, for each stream id, the header of its last frame and of its next frame.
      for (var id = 0; id < 4; id++)
        syncer.MasterReport(id, header(last[id]), header(next[id]));
      // Advancing only streams 1 and 3 gives times 100, 110, 105, 108, a spread of 10; advancing 0
      // or 2 would reach 900 or 905. Advance is .5, with two of the four streams moving.
      var result = syncer.Sync();
      Assert.Equal(new long[] { 100, 110, 105, 108 }, result.SyncedTimestamps);
      Assert.Equal(.5f, result.Advance);
      var query = header(1000);
      // MasterQuery answers true only for the streams Sync chose to advance.
      Assert.Equal(new[] { false, true, false, true }, Enumerable.Range(0, 4).Select(id => syncer.MasterQuery(id, ref query)));
    }
  }
}
