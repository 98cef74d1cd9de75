namespace ObleVex.Scan
{
    /// <summary>
    /// Parameters used to create a single scanner
    /// </summary>
    public struct CreationParameters
    {
        /// <summary>
        /// Path of the recording; it is used only for Virtual scanners.
        /// </summary>
        internal readonly string Uri;
        internal readonly ScannerType Type;
        internal readonly ScannerMode Mode;

        public CreationParameters(string uri, ScannerType type, ScannerMode mode)
        {
            Uri = uri;
            Type = type;
            Mode = mode;
        }
    }
}
