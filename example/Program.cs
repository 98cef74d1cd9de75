/*
 * Records a fixed span of live frames from four sources in turn (scanner, skeleton tracker, face
 * detector and HighDetector), each into its own file in one folder. It then reopens each file with
 * a virtual player and counts the frames it yields. Main builds each live source in record mode
 * and passes it to Run, along with a callback that creates the matching player in play mode. Run
 * owns both objects: it disposes the live source after recording and the player after playback.
 * The sources run strictly one after another, so each file is finished before it is reopened.
 */
using System;
using System.Diagnostics;
using System.IO;
using ObleVex.Base;
using ObleVex.Face;
using ObleVex.Scan;
using ObleVex.Skeleton;

namespace ObleVex.Example
{
  /// <summary>
  /// Records a few seconds from each live device into the folder named on the command line, then
  /// plays each recording back to its end.
  /// </summary>
  static class Program
  {
    /// <summary>
    /// Length of each recording in wall-clock seconds, timed by Run's Stopwatch rather than by
    /// frame count, so the number of frames depends on how fast the device delivers them.
    /// </summary>
    const int Seconds = 4;

    static void Main(string[] args)
    {
      // CreateDirectory also succeeds for an existing folder, and its full path makes every
      // recording path absolute; args must hold at least one element or indexing throws.
      var folder = Directory.CreateDirectory(args[0]).FullName;

      // A live source gets no file name (null); its file is named later, when Run calls Start.
      Scanner.Factory.Create(new Scan.CreationParameters(null, ScannerType.Live, ScannerMode.Record), out var scanner);
      Run(scanner, Path.Combine(folder, "scan.scnz"), path =>
      {
        // The callback only runs after Run has finished and disposed the live scanner, so the file
        // is complete when the virtual scanner opens it.
        Scanner.Factory.Create(new Scan.CreationParameters(path, ScannerType.Virtual, ScannerMode.Play), out var player);
        return player;
      });

      Tracker.Factory.Create(new Skeleton.CreationParameters(null, TrackerType.Live, TrackerMode.Record), out var tracker);
      Run(tracker, Path.Combine(folder, "skeletons.sklxt"), path =>
      {
        Tracker.Factory.Create(new Skeleton.CreationParameters(path, TrackerType.Virtual, TrackerMode.Play), out var player);
        return player;
      });

      Detector.Factory.Create(new Face.CreationParameters(null, DetectorType.Live, DetectorMode.Record), out var detector);
      Run(detector, Path.Combine(folder, "faces.facext"), path =>
      {
        Detector.Factory.Create(new Face.CreationParameters(path, DetectorType.Virtual, DetectorMode.Play), out var player);
        return player;
      });

      // HighDetector takes the same Face.CreationParameters as Detector; only the factory and the
      // file extension differ.
      HighDetector.Factory.Create(new Face.CreationParameters(null, DetectorType.Live, DetectorMode.Record), out var high);
      Run(high, Path.Combine(folder, "face.hdfacext"), path =>
      {
        HighDetector.Factory.Create(new Face.CreationParameters(path, DetectorType.Virtual, DetectorMode.Play), out var player);
        return player;
      });
    }

    /// <summary>
    /// Records from a live device to the file, then opens the file and plays it to its end.
    /// </summary>
    static void Run<T>(FrameGenerator<T> live, string path, Func<string, IPlayer> open)
    {
      // Run relies on every live source also implementing IRecorder, IPlayer and IDisposable; each
      // cast throws InvalidCastException otherwise.
      var recorder = (IRecorder)live;
      recorder.Start(path);
      var clock = Stopwatch.StartNew();
      // Pulls frames while recording, sleeping 5 ms between polls so the loop does not spin;
      // TryNext's result is ignored because a poll may find no new frame.
      while (clock.Elapsed.TotalSeconds < Seconds)
      {
        ((IPlayer)live).TryNext();
        System.Threading.Thread.Sleep(5);
      }
      // Finish closes the file before Dispose; Elapsed is still read from the disposed source in
      // the summary line.
      recorder.Finish();
      ((IDisposable)live).Dispose();

      // The player is read until TryNext returns false at the end of the file.
      var player = open(path);
      var played = 0;
      while (player.TryNext()) played++;
      ((IDisposable)player).Dispose();
      Console.WriteLine("{0}: {1} frames recorded, {2} frames played back", Path.GetFileName(path), live.Elapsed.Frames, played);
    }
  }
}
