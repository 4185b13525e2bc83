namespace MediaForge
{
    /// <summary>
    /// One row of the metadata grid. OriginalValue keeps the value as read, so a save writes only
    /// the rows whose Value was edited.
    /// </summary>
    public class MetadataItem
    {
        public string Property { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string OriginalValue { get; set; } = string.Empty;
    }
}
