/*
 * Factory that builds Scanner instances from a live Kinect 2 or from one or more scan files. Each
 * path wires a device as reader (and, for files, as writer), calls Start to get Max, then fills
 * ScannerProperties from a header. A single scanner gets NotSynced, while a group shares one
 * ISyncer through a DepthAlignedSynced per file index.
 */
using System;
using System.Linq;
using System.IO;
using ObleVex.Base;
using ObleVex.Scan.Headers;
using ObleVex.Sync;
using System.Windows.Media;

namespace ObleVex.Scan
{
    public sealed partial class Scanner
    {
        #region public factory
        public static class Factory
        {
            #region private fields
            /// <summary>
            /// Seven display colors handed out to group members by index.
            /// </summary>
            static Color[] DeviceColors = { Colors.Red, Colors.Green, Colors.Blue, Colors.Magenta, Colors.Yellow, Colors.Cyan, Colors.Silver };            
            #endregion
            
            #region public operations
            /// <summary>
            /// Returns false with scanner null for a type not handled here or a missing file.
            /// </summary>
            public static bool Create(CreationParameters creation, out Scanner scanner)
            {
                var created = false;
                scanner = null;
                switch (creation.Type)
                {
                    case ScannerType.Live:
                        scanner = new Scanner();
                        scanner.device = new Kinect2Reader();
                        scanner.reader = scanner.device as IReader<Frame, PayloadHeader>;
                        // Start(null) opens the sensor; a live reader reports int.MaxValue here.
                        scanner.Max = scanner.reader.Start(null);
                        var properties = new ScannerProperties();
                        scanner.Properties = properties;
                        // The callback writes the resolved name into this same properties object;
                        // when the ID arrives late it runs on a task-pool thread.
                        scanner.Properties.FromHeader(new LiveHeader(id => properties.Name = id));
                        scanner.syncer = new NotSynced();
                        created = true;
                        break;                                                                    
                    case ScannerType.Virtual:
                        FirstVersion header;
                        if (File.Exists(creation.Uri))
                        {
                            scanner = new Scanner();
                            scanner.device = new ScnzReader(creation.Uri);
                            scanner.reader = scanner.device as IReader<Frame, PayloadHeader>;
                            header = new FirstVersion();
                            // Start runs before FromHeader, so FromHeader reads the header as
                            // Start left it; the name taken from the file name survives because
                            // FromHeader leaves Name alone for this header type.
                            scanner.Max = scanner.reader.Start(header);
                            scanner.Properties = new ScannerProperties();
                            scanner.properties.Name = Path.GetFileNameWithoutExtension(creation.Uri);
                            scanner.Properties.FromHeader(header);
                            scanner.writer = scanner.device as IWriter<Frame, PayloadHeader>;
                            scanner.syncer = new NotSynced();
                            created = true;
                        }
                        break;
                }                               
                return created;
            }
            internal static bool CreateGroup(GroupCreationParameters creation, out Scanner[] scanners, ISyncer<PayloadHeader> syncer)
            {
                var created = false;
                scanners = null;
                switch (creation.Type)
                {
                    // Every Uri yields a scanner, so created is false only when Uris is empty.
                    case ScannerType.Virtual:                        
                        // Colors are indexed by position and repeat from the eighth file on.
                        // Missing files are not checked here.
                        scanners = creation.Uris.Select((uri, index) =>
                        {
                            var scanner = new Scanner();
                            scanner.device = new ScnzReader(uri);
                            scanner.reader = scanner.device as IReader<Frame, PayloadHeader>;                            
                            var header = new FirstVersion();
                            scanner.Max = scanner.reader.Start(header);
                            scanner.Properties = new ScannerProperties()
                            {
                                Color = DeviceColors[index % DeviceColors.Length],
                                Name = Path.GetFileNameWithoutExtension(uri)
                            };
                            scanner.Properties.FromHeader(header);
                            scanner.writer = scanner.device as IWriter<Frame, PayloadHeader>;
                            // All scanners in the group share the one syncer passed in, each with
                            // its own index.
                            scanner.syncer = new DepthAlignedSynced(index, syncer);
                            return scanner;
                        }).Where(scanner => scanner != null).ToArray();
                        created = scanners.Any();
                        break;
                    // Live groups are not built: the method returns false and scanners stays null.
                    case ScannerType.Live: 
                        break;
                }
                return created;
            }        
            #endregion
        }
        #endregion
    }
}
