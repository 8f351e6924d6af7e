namespace ArchiveExtraction
{
    /// <summary>
    /// Separates file entries from directory entries; ArchiveReader.GetFileKind derives it from the
    /// attributes.
    /// </summary>
    public enum FileKind
    {
        File,
        Directory
    }
}
