namespace ObleVex.Face
{
  /// <summary>
  /// Defines a structure that  stores all parameters needed for properly generate a
  /// face detector.
  /// </summary>
  public struct CreationParameters
  {
    /// <summary>
    /// For Virtual detectors, a file path that must exist.
    /// </summary>
    internal readonly string Uri;

    internal readonly DetectorType Type;

    internal readonly DetectorMode Mode;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreationParameters"/> structure.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="type">The type.</param>
    /// <param name="mode">The mode.</param>
    public CreationParameters( string uri, DetectorType type, DetectorMode mode )
    {
      Uri = uri;
      Type = type;
      Mode = mode;
    }
  }      
}
