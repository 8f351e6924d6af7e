using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ChannelPackager.Tests
{
    public class FileFilterTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ff" + Guid.NewGuid().ToString("N"));

        public FileFilterTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // Each entry is "name:size". The content is ASCII 'x', and WriteAllText writes UTF-8
            // without a BOM, so 2000 characters make 2000 bytes.
            foreach (var file in new[] { "small.txt:10", "big.txt:2000", "big.dat:3000", "ro.log:1", "sub/inner.txt:1500" })
                File.WriteAllText(Path.Combine(root, file.Split(':')[0]), new string('x', int.Parse(file.Split(':')[1])));
            // Only big.dat is dated before 2020. The other files keep the current time.
            File.SetLastWriteTime(Path.Combine(root, "big.dat"), new DateTime(2019, 6, 1));
            // Dispose clears this flag first, because Directory.Delete throws on read-only files.
            File.SetAttributes(Path.Combine(root, "ro.log"), FileAttributes.ReadOnly);
        }

        public void Dispose()
        {
            File.SetAttributes(Path.Combine(root, "ro.log"), FileAttributes.Normal);
            Directory.Delete(root, true);
        }

        private string Find(string expression, bool recursive)
        {
            var found = new FileFilter { Expression = expression }.EnumerateFiles(root, recursive);
            // Results become root-relative paths with forward slashes, sorted ordinally, so the
            // enumeration order does not matter.
            return string.Join(",", found.Select(p => p.Substring(root.Length + 1).Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal));
        }

        [Fact]
        public void FindFilesSelectsByNameAndSize()
        {
            var found = new FileFilter { Expression = "name = *.txt and size > 1kb" }.FindFiles(root);
            // Only the top level is searched: sub/inner.txt (1500 bytes) is not returned.
            Assert.Equal(new[] { Path.Combine(root, "big.txt") }, found);
        }

        [Theory]
        [InlineData("name = *.txt and size > 1kb", true, "big.txt,sub/inner.txt")]
        [InlineData("name = *.txt and (size > 1kb or name = s*)", false, "big.txt,small.txt")]
        [InlineData("(name = *.txt or name = *.dat) xor size > 1kb", false, "small.txt")]
        [InlineData("name != *.txt and size<=1K", false, "ro.log")]
        [InlineData("mtime < 2020-01-01", false, "big.dat")]
        [InlineData("mtime > 2020-01-01 and name = B*", false, "big.txt")]
        [InlineData("type = d", true, "sub")]
        [InlineData("type = f and name = ?ig.*", false, "big.dat,big.txt")]
        [InlineData("attributes = R", false, "ro.log")]
        [InlineData("attrs != R and name = b*", false, "big.dat,big.txt")]
        [InlineData("name = */sub/*.txt", true, "sub/inner.txt")]
        public void EnumerateFilesMatchesExpression(string expression, bool recursive, string expected)
        {
            Assert.Equal(expected, Find(expression, recursive));
            // The parsed Expression, read back, must select the same files.
            Assert.Equal(expected, Find(new FileFilter { Expression = expression }.Expression, recursive));
        }

        [Theory]
        [InlineData("name = *.txt and size > 1kb", null, "chan/big.txt,chan/sub/inner.txt")]
        [InlineData("name = *.txt and size > 1kb", "chan/sub", "chan/sub/inner.txt")]
        [InlineData("type = d", null, "chan/sub")]
        [InlineData("mtime < 2020-01-01", "chan", "chan/big.dat")]
        [InlineData("attributes = R", null, "chan/ro.log")]
        [InlineData("name = chan/sub/*", null, "chan/sub/inner.txt")]
        public void SelectsArchiveEntries(string expression, string directory, string expected)
        {
            using (var items = new FileItemCollection())
            {
                items.AddDirectory(root, "chan");
                var filter = new FileFilter { Expression = expression };
                // Entry names carry the "chan" prefix given to AddDirectory.
                var selected = directory == null ? filter.SelectEntries(items) : filter.SelectInDirectory(items, directory);
                Assert.Equal(expected, string.Join(",", selected.Select(e => e.GetFileName()).OrderBy(n => n, StringComparer.Ordinal)));
            }
        }

        [Theory]
        [InlineData("colour = red")]
        [InlineData("name = *.txt and")]
        [InlineData("name ~ x")]
        [InlineData("(name = a")]
        [InlineData("attributes = Q")]
        [InlineData("type = x")]
        public void BadExpressionThrows(string expression)
        {
            // Parsing happens when Expression is set, so bad input throws there.
            Assert.Throws<ArgumentException>(() => new FileFilter { Expression = expression });
        }

        [Fact]
        public void NoExpressionThrowsOnlyWhenSearching()
        {
            // An unset expression is accepted until a search runs.
            Assert.Throws<ArgumentException>(() => new FileFilter().EnumerateFiles(root, true));
            // Whitespace alone counts as no expression.
            Assert.Equal("FileFilter()", new FileFilter { Expression = " " }.ToString());
        }

        [Fact]
        public void SaveWritesZipOfFolder()
        {
            string zip = root + ".zip";
            using (var items = new FileItemCollection())
            {
                items.AddDirectory(root, "plugin");
                items.Save(zip);
            }
            try
            {
                using (var archive = new ZipArchive(File.OpenRead(zip)))
                {
                    // Directory entries end in "/" and are skipped. Each file's length must equal
                    // the size it was written with, and read-only ro.log is included.
                    var files = archive.Entries.Where(e => !e.FullName.EndsWith("/")).OrderBy(e => e.FullName, StringComparer.Ordinal);
                    Assert.Equal("plugin/big.dat:3000,plugin/big.txt:2000,plugin/ro.log:1,plugin/small.txt:10,plugin/sub/inner.txt:1500",
                        string.Join(",", files.Select(e => e.FullName + ":" + e.Length)));
                }
            }
            finally
            {
                File.Delete(zip);
            }
        }
    }
}
