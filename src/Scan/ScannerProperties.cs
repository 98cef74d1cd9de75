/*
 * Property-grid model for a Kinect 2 scanner, with category, description and read-only attributes
 * for display. FromHeader copies resolution and sync offset from either header type, and for a
 * live header also the name and ID; any other header is ignored. ToHeader returns a new default
 * FirstVersion and does not use these values.
 */
using PropertyTools.DataAnnotations;
using System;
using System.ComponentModel;
using System.Runtime;
using System.Security.Cryptography;
using System.Windows;
using ObleVex.Base;
using ObleVex.Scan.Headers;

namespace ObleVex.Scan
{
    internal sealed class ScannerProperties : DeviceProperties
    {
        #region public properties
        [Category("Device")]
        [ReadOnly(true)]
        [Description("The video stream resolution.")]
        public ImageResolution Resolution { get; internal set; }

        TimeSpan syncoffset;
        /// <summary>
        /// Keeps the offset loaded by FromHeader, while SyncOffset itself can be set later.
        /// </summary>
        TimeSpan originalSyncOffset;
        [Category("Synchronization")]
        [DisplayName("Time")]
        [EnableBy("IsSynced")]
        [Description("The Timestamp Offset")]
        [ReadOnly(true)]
        public TimeSpan SyncOffset 
        { 
            get { return syncoffset; } 
            set { syncoffset = value; OnPropertyChanged("SyncOffset"); } 
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public bool IsSynced { get; internal set; }

        [Description("Use RGB Image for rendering or single color")]
        [DisplayName("Textured?")]
        [Category("Render")]
        [DefaultValue(true)]
        public bool WithTexture
        {
            get { return withTexture; }
            set { withTexture = value; OnPropertyChanged("WithTexture"); }
        }        
        [Description("Mirror points in 3D space")]
        [Category("Render")]
        [DefaultValue(false)]    
        [DisplayName("Mirrored?")]
        public bool WithMirroring
        {
            get { return withMirroring; }
            set { withMirroring = value; OnPropertyChanged("WithMirroring"); }
        }        
        #endregion

        #region fields
        bool withTexture;
        bool withMirroring;

        #endregion

        #region DeviceProperties
        public override DeviceType Type { get { return DeviceType.Kinect4Windows2; } }        
        #endregion

        #region internal operations
        internal override IHeader ToHeader()
        { 
            return new FirstVersion();
        }

        internal override void FromHeader(IHeader header)
        {
            if (header is FirstVersion)
            {
                var _header = header as FirstVersion;
                Resolution = _header.Resolution;
                // SyncInfo.Timestamp is read as ticks, 10,000 per millisecond.
                SyncOffset = new TimeSpan(_header.SyncInfo.Timestamp);
                originalSyncOffset = SyncOffset;
            }
            else if(header is LiveHeader)
            {                
                var _header = header as LiveHeader;
                // Name is still null here if the ID was not yet known; the onID callback fills it
                // in later.
                Name = _header.Name;
                // The sensor's unique ID serves as both UniqueID and SerialNo.
                UniqueID = _header.ID;
                SerialNo = _header.ID;
                // A live header always reports 1920x1080.
                Resolution = header.Resolution;
                SyncOffset = new TimeSpan(header.SyncInfo.Timestamp);
                originalSyncOffset = SyncOffset;
            }
        }
        #endregion
    }
}
