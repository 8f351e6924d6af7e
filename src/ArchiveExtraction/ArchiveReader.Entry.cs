using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ArchiveExtraction
{
  /// <summary>
  /// Exception type for archive read failures; it carries only a message.
  /// </summary>
  public class ArchiveException : Exception
  {
    public ArchiveException (string message) : base (message)
    {
    }
  }

  public partial class ArchiveReader
  {
    private enum ReadStage
    {
      ARC_ZIP,
      ARCHIVE,
      SFX,
      MINDARMOR
    }

    private string sourcePath;
    private string entryName;
    private long size;
    private DateTime accessTime;
    private DateTime writeTime;
    private DateTime creationTime;
    private FileAttributes attributes;
    private Stream stream;
    private byte[] extraField;
    private ReadStage Stage;
    private bool entriesLoaded;
    private EntryExtractor extractor;
    private int headerReadDepth;
    private long HeaderOffset;

    /// <summary>
    /// Attributes, size and UTC timestamps are read once here, and the getters return these values
    /// rather than the file's current state. Attributes are read first because IsDirectory depends
    /// on them. A directory gets size 0 without opening a FileInfo.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ArchiveReader (string sourcePath, string entryName)
    {
      this.sourcePath = sourcePath;
      this.entryName = entryName;
      attributes = File.GetAttributes(sourcePath);
      size = IsDirectory() ? 0L : new FileInfo(sourcePath).Length;
      accessTime = File.GetLastAccessTimeUtc(sourcePath);
      writeTime = File.GetLastWriteTimeUtc(sourcePath);
      creationTime = File.GetCreationTimeUtc(sourcePath);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal string GetSourcePath ()
    {
      return sourcePath;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetEntryName ()
    {
      return entryName;
    }

    /// <summary>
    /// Only trailing '/' characters are removed, so "docs/" gives "docs" and a trailing backslash
    /// is kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetFileName ()
    {
      return entryName.TrimEnd('/');
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsDirectory ()
    {
      return (attributes & FileAttributes.Directory) != 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long GetSize ()
    {
      return size;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime GetAccessTime ()
    {
      return accessTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime GetWriteTime ()
    {
      return writeTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime GetCreationTime ()
    {
      return creationTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FileAttributes GetAttributes ()
    {
      return attributes;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private FileKind GetFileKind ()
    {
      return IsDirectory() ? FileKind.Directory : FileKind.File;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Stream GetStream ()
    {
      return stream;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private long GetLength ()
    {
      return GetStream().Length;
    }

    /// <summary>
    /// Returns 0 for every stage.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int GetFooterOffset (ReadStage stage)
    {
      return 0;
    }

    /// <summary>
    /// The kind is the ReadStage ordinal: ARC_ZIP 0, ARCHIVE 1, SFX 2, MINDARMOR 3. Reordering the
    /// enum changes these values.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int GetExtractorKind (ReadStage stage)
    {
      return (int)stage;
    }

    /// <summary>
    /// Writes back the captured UTC timestamps. isFile chooses the File or the Directory API, and
    /// each must match what is at path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetEntryAttributes (string path, bool isFile)
    {
      if (isFile) {
        File.SetCreationTimeUtc(path, creationTime);
        File.SetLastAccessTimeUtc(path, accessTime);
        File.SetLastWriteTimeUtc(path, writeTime);
      } else {
        Directory.SetCreationTimeUtc(path, creationTime);
        Directory.SetLastAccessTimeUtc(path, accessTime);
        Directory.SetLastWriteTimeUtc(path, writeTime);
      }
    }

    /// <summary>
    /// Each call replaces extraField with a new buffer of length bytes. A negative length throws
    /// OverflowException when the array is allocated.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadExtraField (Stream input, short length)
    {
      extraField = new byte[length];
      input.Read(extraField, 0, length);
    }

    private static class PlatformInfo
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Settings GetSettings ()
      {
        return new Settings();
      }

      public class Settings
      {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FlattenPaths ()
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Load always throws NotSupportedException, so packed archives cannot be read through this
    /// path.
    /// </summary>
    private static class EntryLoader
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static bool Load (string destination, ArchiveReader reader)
      {
        throw new NotSupportedException("Reading packed archives is not supported.");
      }
    }

    /// <summary>
    /// Both members always throw NotSupportedException, so no extractor instance is ever produced.
    /// </summary>
    private class EntryExtractor
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static EntryExtractor Create (string destination, int kind, Stream input)
      {
        throw new NotSupportedException("Reading self-extracting archives is not supported.");
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Extract (string destination)
      {
        throw new NotSupportedException("Reading self-extracting archives is not supported.");
      }
    }
  }
}
