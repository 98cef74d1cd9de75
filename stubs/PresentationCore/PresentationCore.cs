// Stand-in for the parts of WPF's PresentationCore that ObleVex uses (Color, Colors and
// CommandManager.RequerySuggested). WPF does not run under Mono, so this plain assembly takes its
// place; it draws nothing and queries no input devices.
using System;

namespace System.Windows.Media
{
  /// <summary>
  /// An sRGB colour with alpha.
  /// </summary>
  public struct Color
  {
    public byte A, R, G, B;

    internal Color(byte r, byte g, byte b)
    {
      A = 255;
      R = r;
      G = g;
      B = b;
    }
  }

  /// <summary>
  /// The named colours that ObleVex assigns to its devices.
  /// </summary>
  public static class Colors
  {
    public static Color Red { get { return new Color(255, 0, 0); } }
    public static Color Green { get { return new Color(0, 128, 0); } }
    public static Color Blue { get { return new Color(0, 0, 255); } }
    public static Color Magenta { get { return new Color(255, 0, 255); } }
    public static Color Yellow { get { return new Color(255, 255, 0); } }
    public static Color Cyan { get { return new Color(0, 255, 255); } }
    public static Color Silver { get { return new Color(192, 192, 192); } }
  }
}

namespace System.Windows.Input
{
  /// <summary>
  /// Holds the handlers of commands that want to be asked again whether they can execute. Without
  /// a WPF input system nothing raises it.
  /// </summary>
  public static class CommandManager
  {
    public static event EventHandler RequerySuggested;
  }
}
