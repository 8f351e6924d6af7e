/*
 * Sends extraction down a path chosen by the reader's stage, maps an entry name to a target path
 * inside a destination folder, and reads the extra field from an entry's local header. ExtractTo
 * seeks the shared stream near its end before handing it to a loader or extractor.
 * ResolveOutputPath uses IsInsideFolder to reject paths that leave the destination.
 * ReadLocalHeaderExtra puts the stream back where it found it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ArchiveExtraction
{
  public partial class ArchiveReader
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExtractTo (string destination)
    {
      if (Stage == ReadStage.ARC_ZIP)
        return;
      if (Stage == ReadStage.ARCHIVE) {
        if (destination == null)
          throw new ArchiveException(ResourceStrings.StringLookup.GetString2(34528));
        // The stream is placed 12 bytes before its end before the loader, which receives this
        // reader, runs.
        GetStream().Seek(GetLength() - 12L, SeekOrigin.Begin);
        entriesLoaded = EntryLoader.Load(destination, this);
        return;
      }
      if (Stage != ReadStage.SFX && Stage != ReadStage.MINDARMOR)
        return;
      if (destination == null)
        throw new ArchiveException(ResourceStrings.StringLookup.GetString2(34528));
      // An extractor built on an earlier call is reused instead of being created again.
      if (extractor != null) {
        extractor.Extract(destination);
        return;
      }
      // Both the footer size and the extractor kind depend on the stage, and the stream is
      // positioned that far from the end first.
      int footerSize = GetFooterOffset(Stage);
      GetStream().Seek(GetLength() - footerSize, SeekOrigin.Begin);
      int kind = GetExtractorKind(Stage);
      extractor = EntryExtractor.Create(destination, kind, GetStream());
    }
    
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ResolveOutputPath (string directory, Stream stream, out string path)
    {
      // With no directory, a stream is required; path stays null and the result only says whether
      // the entry counts as a directory.
      if (directory == null) {
        if (stream == null)
          throw new ArgumentNullException (ResourceStrings.StringLookup.GetString2(34566));
        path = null;
        if (IsDirectory())
          return true;
        return GetEntryName().EndsWith(ResourceStrings.StringLookup.GetString2(18206));
      }
      string name = GetEntryName().Replace(ResourceStrings.StringLookup.GetString2(526), ResourceStrings.StringLookup.GetString2(18206));
      // A colon at index 1 marks a drive prefix, so "C:x" becomes "x".
      if (name.IndexOf(':') == 1)
        name = name.Substring(2);
      if (name.StartsWith(ResourceStrings.StringLookup.GetString2(18206)))
        name = name.Substring(1);
      // Flattening keeps only the last name part, so "a/b/c.txt" becomes "c.txt".
      if (PlatformInfo.GetSettings().FlattenPaths())
        path = System.IO.Path.Combine(directory, name.IndexOf('/') != -1 ? System.IO.Path.GetFileName(name) : name);
      else
        path = System.IO.Path.Combine(directory, name);
      path = path.Replace(ResourceStrings.StringLookup.GetString2(18206), ResourceStrings.StringLookup.GetString2(526));
      // The check runs on the combined path, so a name that climbs out with ".." is refused before
      // any folder is created.
      if (!IsInsideFolder(directory, path))
        throw new ArchiveException("Entry path lies outside the destination folder: " + GetEntryName());
      // Non-directory entries return false with path already set, and no folder is created for
      // them.
      if (!IsDirectory() && !GetEntryName().EndsWith(ResourceStrings.StringLookup.GetString2(18206)))
        return false;
      if (!System.IO.Directory.Exists(path)) {
        System.IO.Directory.CreateDirectory(path);
        SetEntryAttributes(path, false);
      } else if (GetFileKind() == FileKind.Directory) {
        SetEntryAttributes(path, false);
      }
      return true;
    }
    
    
    private static bool IsInsideFolder (string folder, string path)
    {
      // An empty folder means the current directory. Trimming and then appending one separator
      // makes root "C:\out" accept "C:\out\a" but not "C:\outer", ignoring case.
      string root = System.IO.Path.GetFullPath(folder.Length == 0 ? "." : folder).TrimEnd('\\', '/');
      string full = System.IO.Path.GetFullPath(path).TrimEnd('\\', '/');
      return full.Equals(root, StringComparison.OrdinalIgnoreCase)
        || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
    
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadLocalHeaderExtra ()
    {
      headerReadDepth++;
      long position = GetStream().Position;
      GetStream().Seek (HeaderOffset, SeekOrigin.Begin);
      byte[] header = new byte[30];
      GetStream().Read (header, 0, header.Length);
      // Bytes 26–27 and 28–29 hold the name and extra lengths, low byte first, so bytes 5,1 give
      // 261.
      int index = 26;
      short nameLength = (short)(header [index++] + header [index++] * 256);
      short extraLength = (short)(header [index++] + header [index++] * 256);
      // The name is skipped to reach the extra field.
      GetStream().Seek (nameLength, SeekOrigin.Current);
      ReadExtraField(GetStream(), extraLength);
      GetStream().Seek (position, SeekOrigin.Begin);
      headerReadDepth--;
    }
  }
}
