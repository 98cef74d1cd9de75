using System;
using System.Collections.Generic;
using System.IO;

namespace ObleVex.Base
{
  /// <summary>
  /// Groups some convenience functions logically related to the handling of procesing headers and files.
  /// </summary>
  internal sealed class Header
  {
    /// <summary>
    /// Written in place of the frame count; Read turns any count below 1 into 0.
    /// </summary>
    private const int NoFrames = -1;

    /// <summary>
    /// Each HeaderVersion maps to its writer; an unregistered version throws KeyNotFoundException
    /// on Write.
    /// </summary>
    private static readonly Dictionary<HeaderVersion, Action<BinaryWriter, IHeader>> HeaderWriters = 
      new Dictionary<HeaderVersion, Action<BinaryWriter, IHeader>>
    {{ 
        HeaderVersion.First, (writer, header) => WriteFirstVersion( writer, header ) 
    }};

    private static readonly Dictionary<HeaderVersion, Action<BinaryReader, int, IHeader>> HeaderReaders =
      new Dictionary<HeaderVersion, Action<BinaryReader, int, IHeader>>
    {{ 
        HeaderVersion.First, (reader, count, header) => ReadFirstVersion( reader, count, header ) 
    }};

    /// <summary>
    /// Fixed byte length read for each version's header body; it must match what IHeader.ToBytes
    /// writes.
    /// </summary>
    internal static readonly Dictionary<HeaderVersion, int> HeaderSizes =
      new Dictionary<HeaderVersion, int> {{ HeaderVersion.First, 1229052 }};

    /// <summary>
    /// Attempts to wite a frame header.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="version">The header version.</param>
    /// <param name="type">The image compresion type.</param>
    /// <param name="header">The header.</param>
    internal static void Write( BinaryWriter writer, HeaderVersion version, ScanImageCompression type, IHeader header )
    {
      // Make sure we are at the offset position.
      if(  writer.BaseStream.Position != 0 ) 
        writer.Seek( 0, SeekOrigin.Begin );
      // We do not store at this point the number of frames captured.
      writer.Write( NoFrames );
      // Store header version.
      writer.Write( (int)version );
      // Store header in desired writer format.
      HeaderWriters[ version ]( writer, header );
    }

    /// <summary>
    /// Writes a frame header in the first version format.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="header">The header.</param>
    private static void WriteFirstVersion( BinaryWriter writer, IHeader header )
    {
      // The body is the raw bytes from IHeader, with no length prefix, so readers rely on
      // HeaderSizes.
      writer.Write( header.ToBytes() );
    }

    /// <summary>
    /// Attempts to read a frame header.
    /// </summary>
    /// <param name="reader">The reader</param>
    /// <param name="header">The header read.</param>
    /// <returns>The number of frames captured in the file.</returns>
    internal static int Read( BinaryReader reader, IHeader header )
    {
      // Make sure we are at the offset position.
      if(  reader.BaseStream.Position != 0 ) 
        reader.BaseStream.Seek( 0, SeekOrigin.Begin );
      // Get number of frames.
      int count = reader.ReadInt32();
      // Get the version of the header.
      var version = (HeaderVersion)reader.ReadInt32();
      // Ensure version exists
      if (HeaderReaders.ContainsKey( version ) )
        HeaderReaders[version]( reader, HeaderSizes[ version ], header );
      else header = null;
      // Sanity Check
      return ( (header == null) || (count < 1) ) ? 0 : count;
    }

    /// <summary>
    /// Attemps to read the frame header with first version format.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="count">The number of bytes to read header with.</param> 
    /// <param name="header">The header to fill.</param>
    private static void ReadFirstVersion( BinaryReader reader, int count, IHeader header )
    {
      // Get the header array of bytes 
      var bytes = reader.ReadBytes( count );
      // Set struct
      header.FromBytes( bytes );
    }
  }
}
