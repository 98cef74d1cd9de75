using System.IO;
using ObleVex.Scan;
using Xunit;

namespace ObleVex.Tests
{
  public class SmokeTests
  {
    [Fact]
    public void LiveScan()
    {
      Assert.True(Scanner.Factory.Create(new CreationParameters(null, ScannerType.Live, ScannerMode.Record), out var scanner));
      var path = Path.GetTempFileName();
      Assert.True(scanner.Start(path));
      for (int i = 0; i < 20; i++) { scanner.TryNext(); System.Threading.Thread.Sleep(40); }
      scanner.Finish();
      System.Console.WriteLine(scanner.Elapsed);
      Assert.True(scanner.Elapsed.Frames > 5);
      scanner.Dispose();
    }
  }
}
