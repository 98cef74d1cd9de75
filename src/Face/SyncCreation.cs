namespace ObleVex.Face
{
  /// <summary>
  /// Defines a structure that  stores all parameters needed for properly generate a
  /// face detector.
  /// </summary>
  public struct SyncCreation
  {
    internal readonly DetectorSync Type;

    internal readonly string Uri;

    internal readonly int Index;

    /// <summary>
    /// Initializes a new instance of the <see cref="SyncCreation"/> structure.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="type">The type.</param>
    /// <param name="index">The index.</param>
    public SyncCreation( string uri, int index, DetectorSync type )
    {
      Uri = uri;
      Type = type;
      // Stored one higher because token 0 of each sync-file line is the recording name, so offsets
      // start at token 1.
      Index = index + 1;
    }
  }      
}
