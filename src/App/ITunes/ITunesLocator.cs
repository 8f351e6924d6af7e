/*
 * Detects an external application through COM and reads its library data from XML files on disk.
 * QueryItunesAvailable creates the COM object once and caches the answer in a static field;
 * HasSupportedItunes and TryGetLibraryPath check that answer before doing anything else. The
 * library is reached in two hops: TryGetLibraryPath finds a settings file under the roaming
 * application data folder, ReadLibraryFilePath pulls a UTF-16 encoded path out of it, and
 * ReadMusicFolder or ReadTrackLocations then parse the file at that path. All XML goes through
 * ReadPlist and the recursive ParsePlistNode, which turn elements into lists, PropertyBag2
 * dictionaries and scalar values. Failures are logged through LogError and returned as empty
 * strings, empty lists or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml;
using Diagnostics;
using PropertyBag;
using ResourceStrings;

namespace App.ITunes
{
    internal partial class ITunesLocator
    {
        /// <summary>
        /// Cached result of the COM probe; null until QueryItunesAvailable first runs, after which
        /// the object is never created again for the life of the process.
        /// </summary>
        private static bool? itunesAvailable;

        /// <summary>
        /// Lazily built map from lower-cased element names to the case numbers handled in
        /// ParsePlistNode; shared by every parse once created.
        /// </summary>
        private static Dictionary<string, int> tagIndices;

        internal static bool? QueryItunesAvailable()
        {
            // Only the first call pays for COM activation; later calls return the cached value.
            if (!itunesAvailable.HasValue)
            {
                try
                {
                    // Creating the COM class throws if it is not registered, which lands in the
                    // outer catch and caches false.
                    ITunesApplicationClass application = new ITunesApplicationClass();
                    object api = application;
                    try
                    {
                        itunesAvailable = ((ITunesApi)api).IsiTunesAvailable;
                        // The version is formatted and rebuilt as a Version from its first two
                        // characters, its third and fourth characters and its low byte. A string
                        // shorter than four characters or an unparsable result throws after the
                        // flag was set, and the outer catch then overwrites the cached value with
                        // false.
                        string text = ((ITunesApi)api).iTunesVersion.ToString(StringLookup.GetString2(17310));
                        new Version(text.Substring(0, 2) + StringLookup.GetString2(17316) + text.Substring(2, 1) + StringLookup.GetString2(17316) + text.Substring(3, 1) + StringLookup.GetString2(17316) + (((ITunesApi)api).iTunesVersion & 0xFF));
                    }
                    finally
                    {
                        // The finally releases the COM reference whether or not the version steps
                        // threw, and any release failure is swallowed so it cannot mask the
                        // original outcome.
                        try
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(api);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    itunesAvailable = false;
                }
            }
            return itunesAvailable;
        }

        public static bool HasSupportedItunes()
        {
            if (QueryItunesAvailable() == true)
            {
                // Support also requires a registry value equal to exactly 1; the default of 0
                // covers a missing value.
                return SystemConfig.RegistrySettings.ReadRegistryValue<int>(StringLookup.GetString2(7988), StringLookup.GetString2(17322), 0, false) == 1;
            }
            return false;
        }

        public static bool TryGetLibraryPath(out string path)
        {
            path = string.Empty;
            if (QueryItunesAvailable() == true)
            {
                try
                {
                    string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // The three looked-up segments are joined with the platform separator and
                    // treated as one relative path under the application data folder.
                    string text = Path.Combine(folderPath, StringLookup.GetString2(17372) + Path.DirectorySeparatorChar + StringLookup.GetString2(17404) + Path.DirectorySeparatorChar + StringLookup.GetString2(17420));
                    // Success means the file exists at this moment; the out value stays empty on
                    // every false return.
                    if (File.Exists(text))
                    {
                        path = text;
                        return true;
                    }
                }
                catch (Exception thrower)
                {
                    LogError(StringLookup.GetString2(17454) + thrower.ToString());
                }
            }
            return false;
        }

        private static string GetLibraryFilePath()
        {
            // The bool from TryGetLibraryPath is ignored: on failure the path stays empty,
            // File.Exists returns false for it, and ReadLibraryFilePath yields an empty string.
            string path = string.Empty;
            TryGetLibraryPath(out path);
            return ReadLibraryFilePath(path);
        }

        /// <summary>
        /// Reads the settings file with the key filter so only the matching top-level entry is
        /// parsed, then decodes a byte array stored under a second key as UTF-16 little-endian
        /// text; that text is the path of the library file used by the callers.
        /// </summary>
        private static string ReadLibraryFilePath(object path)
        {
            if (File.Exists((string)path))
            {
                List<object> list = ReadPlist(path, StringLookup.GetString2(17544));
                if (list != null && list.Count > 0)
                {
                    try
                    {
                        // Expects the first parsed item to be a dictionary holding a nested
                        // dictionary under the filter key; a missing key or wrong type leaves null
                        // here and the resulting exception is logged, returning empty.
                        PropertyBag2 settings = (list[0] as PropertyBag2)[StringLookup.GetString2(17544)] as PropertyBag2;
                        byte[] array = settings[StringLookup.GetString2(17580)] as byte[];
                        list = null;
                        return Encoding.Unicode.GetString(array);
                    }
                    catch (Exception thrower)
                    {
                        LogError(StringLookup.GetString2(17642) + thrower.Message);
                    }
                }
            }
            return string.Empty;
        }

        public static string GetLibraryLocation()
        {
            return ReadMusicFolder(GetLibraryFilePath());
        }

        /// <summary>
        /// Same as GetLibraryLocation, but starts from a caller-supplied settings file instead of
        /// the application data location.
        /// </summary>
        public static string GetLocationFromFile(object path)
        {
            return ReadMusicFolder(ReadLibraryFilePath(path));
        }

        /// <summary>
        /// Parses the library file for a single key and converts its URL-style value into a local
        /// path through ToLocalFilePath.
        /// </summary>
        private static string ReadMusicFolder(object path)
        {
            try
            {
                if (File.Exists((string)path))
                {
                    List<object> list = ReadPlist(path, StringLookup.GetString2(17708));
                    // ReadPlist returns null when the document's first element is not a list; the
                    // exception from Count here is caught below, logged, and gives an empty
                    // string.
                    if (list.Count > 0)
                    {
                        string text = ToLocalFilePath((list[0] as PropertyBag2)[StringLookup.GetString2(17708)] as string);
                        list = null;
                        return text;
                    }
                }
            }
            catch (Exception thrower)
            {
                LogError(StringLookup.GetString2(17736) + thrower.Message);
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a subfolder of the library location only when both the location and the
        /// subfolder exist as directories; otherwise empty.
        /// </summary>
        public static string FindMusicFolder()
        {
            string text = GetLibraryLocation();
            if (!string.IsNullOrEmpty(text) && Directory.Exists(text))
            {
                string folder = Path.Combine(text, StringLookup.GetString2(17810));
                if (Directory.Exists(folder))
                {
                    return folder;
                }
            }
            return string.Empty;
        }

        public static List<string> GetTrackLocations()
        {
            return ReadTrackLocations(GetLibraryFilePath());
        }

        public static List<string> GetTrackLocationsFromFile(object path)
        {
            return ReadTrackLocations(ReadLibraryFilePath(path));
        }

        /// <summary>
        /// Builds one lower-cased local path per entry of the track dictionary in the library file.
        /// </summary>
        private static List<string> ReadTrackLocations(object path)
        {
            List<string> list = new List<string>();
            if (File.Exists((string)path))
            {
                List<object> plist = ReadPlist(path, StringLookup.GetString2(17868));
                if (plist != null && plist.Count > 0)
                {
                    try
                    {
                        PropertyBag2 tracks = (plist[0] as PropertyBag2)[StringLookup.GetString2(17868)] as PropertyBag2;
                        // Each entry's value must be a dictionary; one that is not throws, the
                        // loop stops, and the paths collected so far are still returned.
                        foreach (KeyValuePair<string, object> item in tracks)
                        {
                            // A missing location key gives null, which ToLocalFilePath turns into
                            // an empty string, so such tracks add an empty entry instead of being
                            // skipped.
                            list.Add(ToLocalFilePath((item.Value as PropertyBag2)[StringLookup.GetString2(474)] as string).ToLower());
                        }
                        plist = null;
                    }
                    catch (Exception thrower)
                    {
                        LogError(StringLookup.GetString2(17884) + thrower.Message);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Parses an XML file into a list of top-level values; keyFilter, when not empty, limits
        /// dictionary parsing to the entry whose key matches it case-insensitively.
        /// </summary>
        public static List<object> ReadPlist(object path, object keyFilter)
        {
            List<object> list = new List<object>();
            try
            {
                bool exists = false;
                // A path that cannot be checked is treated the same as a missing file, and an
                // empty list is returned.
                try
                {
                    exists = File.Exists((string)path);
                }
                catch
                {
                }
                if (exists)
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreComments = true;
                    settings.IgnoreProcessingInstructions = true;
                    // No resolver and ignored DTDs stop the reader from loading external resources
                    // referenced by the document.
                    settings.XmlResolver = null;
                    settings.IgnoreWhitespace = true;
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing.
                    using (FileStream input = new FileStream((string)path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (XmlReader reader = XmlReader.Create(input, settings))
                        {
                            // If the first element is not a list, the cast gives null and that
                            // null is returned to the caller.
                            list = ParsePlistNode(reader, null, keyFilter) as List<object>;
                        }
                    }
                }
            }
            catch (Exception thrower)
            {
                LogError(StringLookup.GetString2(17952) + thrower.Message);
            }
            return list;
        }

        /// <summary>
        /// Reads forward from source to the next element and returns its value: a List for case 0
        /// or 1, a PropertyBag2 for case 2, a number, date, string, byte array or bool for cases 4
        /// to 9. Case 3 (a key) stores the following value into target and keeps looping. Reaching
        /// an end tag returns null, which is how dictionary and list loops learn their content is
        /// finished. Any exception is logged and also returns null.
        /// </summary>
        protected static object ParsePlistNode(object source, object target, object keyFilter)
        {
            try
            {
                while (((XmlReader)source).Read())
                {
                    if (((XmlReader)source).NodeType == XmlNodeType.EndElement)
                    {
                        return null;
                    }
                    // Only elements are handled; text and other node types are skipped by the
                    // loop.
                    if (((XmlReader)source).NodeType != XmlNodeType.XmlDeclaration && ((XmlReader)source).NodeType != XmlNodeType.DocumentType && ((XmlReader)source).NodeType == XmlNodeType.Element)
                    {
                        string text = ((XmlReader)source).Name.ToLower();
                        if (tagIndices == null)
                        {
                            Dictionary<string, int> dictionary = new Dictionary<string, int>(10);
                            dictionary.Add(StringLookup.GetString2(18010), 0);
                            dictionary.Add(StringLookup.GetString2(18024), 1);
                            dictionary.Add(StringLookup.GetString2(18038), 2);
                            dictionary.Add(StringLookup.GetString2(18050), 3);
                            dictionary.Add(StringLookup.GetString2(18060), 4);
                            dictionary.Add(StringLookup.GetString2(18078), 5);
                            dictionary.Add(StringLookup.GetString2(18090), 6);
                            dictionary.Add(StringLookup.GetString2(18106), 7);
                            dictionary.Add(StringLookup.GetString2(642), 8);
                            dictionary.Add(StringLookup.GetString2(628), 9);
                            tagIndices = dictionary;
                        }
                        int value;
                        if (tagIndices.TryGetValue(text, out value))
                        {
                            switch (value)
                            {
                                case 0:
                                case 1:
                                    {
                                        List<object> list = new List<object>();
                                        // ReadSubtree confines the children to this element, and
                                        // disposing it leaves the parent reader on the element's
                                        // end tag, so the caller's next Read moves past the whole
                                        // list.
                                        XmlReader xmlReader = ((XmlReader)source).ReadSubtree();
                                        try
                                        {
                                            // MoveToContent puts the subtree reader on the list
                                            // element itself at depth 0, so each recursive call
                                            // reads forward to the next child.
                                            xmlReader.MoveToContent();
                                            while (!xmlReader.EOF)
                                            {
                                                object item = ParsePlistNode(xmlReader, null, keyFilter);
                                                // Null values, such as end-tag returns, are dropped,
                                                // so a list never holds null entries.
                                                if (item != null && !xmlReader.EOF)
                                                {
                                                    list.Add(item);
                                                }
                                                // Depth 0 marks the list's own closing tag; child
                                                // closing tags are deeper and do not stop the loop.
                                                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Depth == 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            if (xmlReader != null)
                                            {
                                                xmlReader.Dispose();
                                            }
                                        }
                                        return list;
                                    }
                                case 2:
                                    {
                                        PropertyBag2 bag = new PropertyBag2();
                                        XmlReader xmlReader = ((XmlReader)source).ReadSubtree();
                                        try
                                        {
                                            xmlReader.MoveToContent();
                                            // A single recursive call fills the bag: every key is
                                            // handled in case 3 and the call returns when it
                                            // reaches the dictionary's closing tag.
                                            ParsePlistNode(xmlReader, bag, keyFilter);
                                        }
                                        finally
                                        {
                                            if (xmlReader != null)
                                            {
                                                xmlReader.Dispose();
                                            }
                                        }
                                        return bag;
                                    }
                                case 3:
                                    {
                                        ((XmlReader)source).Read();
                                        // Reading twice moves from the key element to its text and
                                        // then to its closing tag, so the next recursive call
                                        // starts on the value element.
                                        string key = ((XmlReader)source).Value;
                                        ((XmlReader)source).Read();
                                        bool keyFound = true;
                                        // Under a non-empty filter, mismatched entries are skipped
                                        // by jumping to following key siblings without parsing
                                        // their values; if no key matches, nothing is added.
                                        if (!string.IsNullOrEmpty((string)keyFilter) && ((string)keyFilter).ToLower() != key.ToLower())
                                        {
                                            keyFound = false;
                                            while (((XmlReader)source).ReadToNextSibling(StringLookup.GetString2(18050)))
                                            {
                                                ((XmlReader)source).Read();
                                                key = ((XmlReader)source).Value;
                                                ((XmlReader)source).Read();
                                                if (((string)keyFilter).ToLower() == key.ToLower())
                                                {
                                                    keyFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (keyFound)
                                        {
                                            // The value is parsed with an empty filter, so
                                            // everything nested under the matched key is read in
                                            // full.
                                            object obj = ParsePlistNode(source, null, string.Empty);
                                            // Without a target, for example a key outside any
                                            // dictionary, the parsed value is discarded.
                                            if (target != null)
                                            {
                                                ((PropertyBag2)target).Add(key, obj);
                                            }
                                        }
                                        break;
                                    }
                                case 4:
                                    {
                                        ((XmlReader)source).Read();
                                        string content = ((XmlReader)source).ReadContentAsString();
                                        int intValue;
                                        // Numbers try the narrowest type first: "42" becomes an
                                        // int, "5000000000" overflows int and becomes a long, and
                                        // "1.5" becomes a double. Text none of them accepts falls
                                        // out of the switch, and reading continues with later
                                        // nodes.
                                        if (int.TryParse(content, out intValue))
                                        {
                                            return intValue;
                                        }
                                        long longValue;
                                        if (long.TryParse(content, out longValue))
                                        {
                                            return longValue;
                                        }
                                        double doubleValue;
                                        if (double.TryParse(content, out doubleValue))
                                        {
                                            return doubleValue;
                                        }
                                        break;
                                    }
                                case 5:
                                    ((XmlReader)source).Read();
                                    return ((XmlReader)source).ReadContentAsDateTime();
                                case 6:
                                    ((XmlReader)source).Read();
                                    return ((XmlReader)source).ReadContentAsString();
                                case 7:
                                    {
                                        ((XmlReader)source).Read();
                                        string s = ((XmlReader)source).ReadContentAsString();
                                        // Element text is treated as base64 and the decoded bytes
                                        // are returned as they are; invalid base64 throws and ends
                                        // up as a logged null.
                                        byte[] bytes = Convert.FromBase64String(s);
                                        Encoding.Unicode.GetString(bytes);
                                        return bytes;
                                    }
                                // Cases 8 and 9 have no content to read; the element name alone
                                // gives the value.
                                case 8:
                                    return true;
                                case 9:
                                    return false;
                            }
                        }
                    }
                }
            }
            catch (Exception thrower)
            {
                LogError(StringLookup.GetString2(18118) + thrower.Message);
            }
            return null;
        }

        /// <summary>
        /// Turns a stored location into a local file system path. A recognised prefix is stripped
        /// case-insensitively, and a marker is prepended when the remainder starts with a given
        /// string. The result is then parsed as a Uri.
        /// </summary>
        public static string ToLocalFilePath(object location)
        {
            string path = (string)location;
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.StartsWith(StringLookup.GetString2(18168), StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Remove(0, StringLookup.GetString2(18168).Length);
                        if (!string.IsNullOrEmpty(path) && path.StartsWith(StringLookup.GetString2(18206)))
                        {
                            path = StringLookup.GetString2(18212) + path;
                        }
                    }
                    Uri uri = new Uri(path);
                    // Uris with a host or local form return LocalPath, which is unescaped again
                    // unless the path begins with the prepended marker. Any other Uri is
                    // URL-decoded instead, which also turns '+' into a space.
                    if (uri.HostNameType != UriHostNameType.Unknown)
                    {
                        return path.StartsWith(StringLookup.GetString2(18212)) ? uri.LocalPath : Uri.UnescapeDataString(uri.LocalPath);
                    }
                    return HttpUtility.UrlDecode(path);
                }
            }
            catch (Exception thrower)
            {
                // Null or empty input and unparsable paths both return an empty string; failures
                // are logged together with the path in its current form.
                LogError(StringLookup.GetString2(18228) + thrower.Message + StringLookup.GetString2(18300) + path);
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefixes every message from this class with the same looked-up text before passing it to
        /// the shared logger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogError(object message)
        {
            Logger.LogError(StringLookup.GetString2(18318) + (string)message);
        }

        /// <summary>
        /// Late-bound COM interface; casting the COM object to it queries the object for this GUID,
        /// and each property is fetched by the dispatch ID given.
        /// </summary>
        [ComImport]
        [Guid("45D2C838-0137-4E6A-AA3B-D39B4A1A1A28")]
        private interface ITunesApi
        {
            [DispId(1)]
            bool IsiTunesAvailable { get; }

            [DispId(2)]
            bool IsITMSHandlerAvailable { get; }

            [DispId(3)]
            int iTunesVersion { get; }
        }
    }
}
