namespace ObleVex.Face
{
  /// <summary>
  /// Defines a structure that  stores all parameters needed for properly generate a
  /// multiple face detector.
  /// </summary>
  public struct GroupCreationParameters
  {
    /// <summary>
    /// One recording per entry; CreateGroup builds one detector per uri in this order.
    /// </summary>
    internal readonly string[] Uris;

    internal readonly DetectorType Type;

    internal readonly DetectorMode Mode;

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupCreationParameters"/> structure.
    /// </summary>
    /// <param name="uris">The uris.</param>
    /// <param name="type">The type.</param>
    /// <param name="mode">The mode.</param>
    public GroupCreationParameters(string[] uris, DetectorType type, DetectorMode mode)
    {
      Uris = uris;
      Type = type;
      Mode = mode;
    }
  }      
}
