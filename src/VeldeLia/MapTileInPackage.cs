namespace VeldeLia
{
    /// <summary>
    /// A tile read from a legacy map package: its stored name, its bytes and its index entry.
    /// </summary>
    public class MapTileInPackage
    {
        public byte[] Binary { get; set; }
        public string FileName { get; set; }
        public Index Index { get; set; }
    }
}
