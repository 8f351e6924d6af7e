using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using ArchiveExtraction;

public class FileItemCollection : IDisposable, IEnumerable<ArchiveReader>
{
    private List<ArchiveReader> entries = new List<ArchiveReader>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddDirectory(string folder, string nameInArchive)
    {
        string prefix = nameInArchive.Replace('\\', '/').Trim('/');
        if (prefix.Length > 0) prefix += "/";
        foreach (string file in Directory.GetFiles(folder))
            entries.Add(new ArchiveReader(file, prefix + Path.GetFileName(file)));
        foreach (string subfolder in Directory.GetDirectories(folder))
        {
            string name = prefix + Path.GetFileName(subfolder);
            entries.Add(new ArchiveReader(subfolder, name + "/"));
            AddDirectory(subfolder, name);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(string path)
    {
        using (FileStream output = File.Create(path))
        using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create))
        {
            foreach (ArchiveReader entry in entries)
            {
                ZipArchiveEntry zipEntry = archive.CreateEntry(entry.GetEntryName());
                zipEntry.LastWriteTime = entry.GetWriteTime().ToLocalTime();
                if (entry.IsDirectory()) continue;
                using (Stream source = File.OpenRead(entry.GetSourcePath()))
                using (Stream target = zipEntry.Open())
                    source.CopyTo(target);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator<ArchiveReader> GetEnumerator()
    {
        return entries.GetEnumerator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
        entries.Clear();
    }
}
