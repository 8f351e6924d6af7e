/*
 * Turns a textual selection expression into a tree of PathMatcher filters and applies it to files
 * on disk or to archive entries. Setting Expression runs NormalizeExpression's regex rewrites.
 * ParseExpression then splits the text on spaces and tabs and builds time, size, name, attribute
 * and group filters, joining them through ContentFilter nodes and using a stack of parse states
 * for grouping. The resulting matcher lives in one field shared by every selection method, and
 * each method calls its Evaluate once per candidate, so Expression must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections;
using System.Text.RegularExpressions;
using ArchiveExtraction;

public partial class FileFilter
{
    #region Data members and constructors
    /// <summary>
    /// Root of the filter tree built from Expression; it is null while the expression is null or
    /// blank.
    /// </summary>
    internal PathMatcher matcher;
    private bool followLinks;
    /// <summary>
    /// Maps lower-cased keyword tokens to the case numbers of the switch in ParseExpression; it is
    /// built on first use and shared by all instances.
    /// </summary>
    private static Dictionary<string, int> tokenTable;
    #endregion

    #region Properties
    /// <summary>
    /// The getter reports the matcher's own ToString, not the text that was assigned, so the two
    /// may differ after normalization.
    /// </summary>
    public string Expression
    {
        get
        {
            if (matcher == null) return null;
            return matcher.ToString();
        }
        set
        {
            // Whitespace-only text clears the matcher instead of being parsed. A parse error
            // propagates before the assignment, so the previous matcher stays in place.
            if (value != null && value.Trim() != "")
            {
                matcher = ParseExpression(value);
                return;
            }
            matcher = null;
        }
    }

    /// <summary>
    /// EnumerateFiles reads this flag: when it is false, subfolders flagged as reparse points are
    /// neither evaluated nor descended into.
    /// </summary>
    public bool FollowLinks
    {
        get { return followLinks; }
        set { followLinks = value; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Rewrites the raw expression with a fixed list of regex substitutions before it is tokenized.
    /// Each pair is a search text and its replacement, applied in list order, so each later pair
    /// sees the output of the earlier ones.
    /// </summary>
    private static string NormalizeExpression(object expression)
    {
        string[][] replacements = {
            new string[] { ResourceStrings.StringLookup.GetString2(27326), ResourceStrings.StringLookup.GetString2(27366) },
            new string[] { ResourceStrings.StringLookup.GetString2(27384), ResourceStrings.StringLookup.GetString2(27402) },
            new string[] { ResourceStrings.StringLookup.GetString2(27416), ResourceStrings.StringLookup.GetString2(27432) },
            new string[] { ResourceStrings.StringLookup.GetString2(27444), ResourceStrings.StringLookup.GetString2(27460) },
            new string[] { ResourceStrings.StringLookup.GetString2(27472), ResourceStrings.StringLookup.GetString2(27482) },
            new string[] { ResourceStrings.StringLookup.GetString2(27490), ResourceStrings.StringLookup.GetString2(27506) },
            new string[] { ResourceStrings.StringLookup.GetString2(27518), ResourceStrings.StringLookup.GetString2(27534) },
            new string[] { ResourceStrings.StringLookup.GetString2(27546), ResourceStrings.StringLookup.GetString2(27574) },
            new string[] { ResourceStrings.StringLookup.GetString2(27588), ResourceStrings.StringLookup.GetString2(27574) },
            new string[] { ResourceStrings.StringLookup.GetString2(27630), ResourceStrings.StringLookup.GetString2(27574) },
            new string[] { ResourceStrings.StringLookup.GetString2(18206), ResourceStrings.StringLookup.GetString2(526) }
        };
        string text = (string)expression;
        string pattern;
        for (int index = 0; index < replacements.Length; index++)
        {
            // Search texts are wrapped in Patterns.Prefix and Patterns.Suffix and passed to
            // Regex.Replace as patterns, so any regex metacharacters in them keep their meaning.
            pattern = Patterns.Prefix + replacements[index][0] + Patterns.Suffix;
            text = Regex.Replace(text, pattern, replacements[index][1]);
        }

        // The two final passes use Patterns.MatchAll instead of the prefix and suffix. The last
        // one swaps matches of a separator-based pattern for a placeholder, which the name branch
        // of ParseExpression turns back into the separator.
        pattern = ResourceStrings.StringLookup.GetString2(18206) + Patterns.MatchAll;
        text = Regex.Replace(text, pattern, ResourceStrings.StringLookup.GetString2(526));
        pattern = ResourceStrings.StringLookup.GetString2(876) + Patterns.MatchAll;
        return Regex.Replace(text, pattern, ResourceStrings.StringLookup.GetString2(27668));
    }

    /// <summary>
    /// Bottom-up parser: each criterion consumes its keyword plus the next two tokens (operator and
    /// value) and pushes CriterionDone, and the code after the switch folds it into any waiting
    /// ContentFilter. Conjunctions chain left to right, so a X b Y c yields (a X b) Y c; an
    /// OpenParen state blocks folding until the matching closing token.
    /// </summary>
    private static PathMatcher ParseExpression(object expression)
    {
        if (expression == null) return null;
        expression = NormalizeExpression(expression);
        string separator = ResourceStrings.StringLookup.GetString2(876);
        string quote = ResourceStrings.StringLookup.GetString2(2216);
        if (((string)expression).IndexOf(separator) == -1)
            expression = ResourceStrings.StringLookup.GetString2(27674) + (string)expression;

        string[] tokens = ((string)expression).Trim().Split(new char[] { ' ', '\t' });
        // Fewer than three tokens cannot form even one keyword-operator-value criterion.
        if (tokens.Length < 3) throw new ArgumentException((string)expression);

        // current holds the most recently completed subtree. pending holds ContentFilter nodes
        // whose right side is still missing, one for each ConjunctionPending entry on states.
        PathMatcher current = null;
        ItemType conjunction = ItemType.NONE;
        ParseState state;
        Stack<ParseState> states = new Stack<ParseState>();
        Stack<PathMatcher> pending = new Stack<PathMatcher>();
        states.Push(ParseState.Start);

        for (int i = 0; i < tokens.Length; i++)
        {
            // Keyword lookup is case-insensitive, but value tokens are later read from the
            // original tokens array with their case kept.
            string token = tokens[i].ToLower();
            if (token == null) throw new ArgumentException(quote + tokens[i] + quote);

            // The table is filled on the first token of the first parse and reused by every later
            // parse.
            if (tokenTable == null)
            {
                Dictionary<string, int> table = new Dictionary<string, int>(16);
                table.Add(ResourceStrings.StringLookup.GetString2(27692), 0);
                table.Add(ResourceStrings.StringLookup.GetString2(27702), 1);
                table.Add(ResourceStrings.StringLookup.GetString2(27712), 2);
                table.Add(ResourceStrings.StringLookup.GetString2(2238), 3);
                table.Add(ResourceStrings.StringLookup.GetString2(8636), 4);
                table.Add(ResourceStrings.StringLookup.GetString2(27720), 5);
                table.Add(ResourceStrings.StringLookup.GetString2(27734), 6);
                table.Add(ResourceStrings.StringLookup.GetString2(27748), 7);
                table.Add(ResourceStrings.StringLookup.GetString2(27762), 8);
                table.Add(ResourceStrings.StringLookup.GetString2(27778), 9);
                table.Add(ResourceStrings.StringLookup.GetString2(27790), 10);
                table.Add(ResourceStrings.StringLookup.GetString2(1046), 11);
                table.Add(ResourceStrings.StringLookup.GetString2(27810), 12);
                table.Add(ResourceStrings.StringLookup.GetString2(27824), 13);
                table.Add(ResourceStrings.StringLookup.GetString2(17186), 14);
                // Adjacent spaces or tabs make Split return empty strings; these map to case 15
                // and are skipped.
                table.Add("", 15);
                tokenTable = table;
            }

            int tokenIndex;
            // Only keyword positions reach this lookup, because every criterion advances i past
            // its operator and value.
            if (!tokenTable.TryGetValue(token, out tokenIndex))
                throw new ArgumentException(quote + tokens[i] + quote);

            switch (tokenIndex)
            {
                // A conjunction must follow a completed criterion and leave at least three more
                // tokens for the next one. It builds a ContentFilter with current as its left side
                // and pushes an extra CriterionDone plus ConjunctionPending. The node waits on
                // pending until its right side finishes.
                case 0:
                case 1:
                case 2:
                    state = states.Peek();
                    if (state != ParseState.CriterionDone)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    if (tokens.Length <= i + 3)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    conjunction = (ItemType)Enum.Parse(typeof(ItemType), tokens[i].ToUpper(), true);
                    ContentFilter conjunctionFilter = new ContentFilter();
                    conjunctionFilter.Left = current;
                    conjunctionFilter.SetRight(null);
                    conjunctionFilter.Conjunction = conjunction;
                    current = conjunctionFilter;
                    states.Push(state);
                    states.Push(ParseState.ConjunctionPending);
                    pending.Push(current);
                    break;
                // A group may open only at the start, after a conjunction or after another opening
                // token, and it needs at least four later tokens: a criterion plus the closing
                // token. The OpenParen it pushes keeps later folding from reaching conjunctions
                // outside the group.
                case 3:
                    state = states.Peek();
                    if (state != ParseState.Start && state != ParseState.ConjunctionPending && state != ParseState.OpenParen)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    if (tokens.Length <= i + 4)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    states.Push(ParseState.OpenParen);
                    break;
                // Pops the inner group's CriterionDone, requires the OpenParen beneath it, and
                // replaces both with one CriterionDone. The whole group then folds into an outer
                // conjunction as a single operand.
                case 4:
                    state = states.Pop();
                    if (states.Peek() != ParseState.OpenParen)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    states.Pop();
                    states.Push(ParseState.CriterionDone);
                    break;
                // The keyword itself names the TimeField and the next token the operator. The
                // value is tried against five formats in turn, and only the last attempt's
                // FormatException escapes.
                case 5:
                case 6:
                case 7:
                    if (tokens.Length <= i + 2)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    DateTime time;
                    try
                    {
                        time = DateTime.ParseExact(tokens[i + 2], ResourceStrings.StringLookup.GetString2(26816), null);
                    }
                    catch (FormatException)
                    {
                        try
                        {
                            time = DateTime.ParseExact(tokens[i + 2], ResourceStrings.StringLookup.GetString2(27848), null);
                        }
                        catch (FormatException)
                        {
                            try
                            {
                                time = DateTime.ParseExact(tokens[i + 2], ResourceStrings.StringLookup.GetString2(27890), null);
                            }
                            catch (FormatException)
                            {
                                try
                                {
                                    time = DateTime.ParseExact(tokens[i + 2], ResourceStrings.StringLookup.GetString2(27914), null);
                                }
                                catch (FormatException)
                                {
                                    time = DateTime.ParseExact(tokens[i + 2], ResourceStrings.StringLookup.GetString2(27938), null);
                                }
                            }
                        }
                    }
                    // The parsed value carries no zone, so it is tagged as local and stored in
                    // UTC; with a UTC+2 offset, a parsed 10:00 becomes 08:00.
                    DateTime localTime = DateTime.SpecifyKind(time, DateTimeKind.Local);
                    time = localTime.ToUniversalTime();
                    TimeFilter timeFilter = new TimeFilter();
                    timeFilter.Field = (TimeField)Enum.Parse(typeof(TimeField), tokens[i], true);
                    timeFilter.Operator = (MatchMode)EnumHelper.Parse(typeof(MatchMode), tokens[i + 1]);
                    timeFilter.Time = time;
                    current = timeFilter;
                    // Steps over the operator and value just consumed so they are never looked up
                    // as keywords.
                    i += 2;
                    states.Push(ParseState.CriterionDone);
                    break;
                // A suffix on the value picks a multiplier. One-character suffixes drop one
                // character and two-character suffixes drop two, and the three pairs scale by
                // 1024, 1024² and 1024³; for example, 3 with a middle-pair suffix gives 3 ×
                // 1,048,576 = 3,145,728. Suffix tests use the upper-cased text, and a value with
                // no suffix is parsed as is.
                case 8:
                case 9:
                    if (tokens.Length <= i + 2)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    long size = 0L;
                    string sizeText = tokens[i + 2];
                    if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27962)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 1)) * 1024L;
                    else if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27968)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 2)) * 1024L;
                    else if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27976)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 1)) * 1024L * 1024L;
                    else if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27982)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 2)) * 1024L * 1024L;
                    else if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27990)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 1)) * 1024L * 1024L * 1024L;
                    else if (sizeText.ToUpper().EndsWith(ResourceStrings.StringLookup.GetString2(27996)))
                        size = long.Parse(sizeText.Substring(0, sizeText.Length - 2)) * 1024L * 1024L * 1024L;
                    else
                        size = long.Parse(tokens[i + 2]);
                    SizeFilter sizeFilter = new SizeFilter();
                    sizeFilter.Size = size;
                    sizeFilter.Operator = (MatchMode)EnumHelper.Parse(typeof(MatchMode), tokens[i + 1]);
                    current = sizeFilter;
                    i += 2;
                    states.Push(ParseState.CriterionDone);
                    break;
                // Name criteria accept only the EqualTo and NotEqualTo operators; any other
                // operator throws.
                case 10:
                case 11:
                    if (tokens.Length <= i + 2)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    MatchMode nameOperator = (MatchMode)EnumHelper.Parse(typeof(MatchMode), tokens[i + 1]);
                    if (nameOperator != MatchMode.NotEqualTo && nameOperator != MatchMode.EqualTo)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    string namePattern = tokens[i + 2];
                    // A quoted value loses its quotes and gets back the separator text that
                    // NormalizeExpression had replaced, so a single token can carry a pattern that
                    // would otherwise have split.
                    if (namePattern.StartsWith(quote) && namePattern.EndsWith(quote))
                        namePattern = namePattern.Substring(1, namePattern.Length - 2).Replace(ResourceStrings.StringLookup.GetString2(27668), separator);
                    NameFilter nameFilter = new NameFilter();
                    nameFilter.SetPattern(namePattern);
                    nameFilter.Operator = nameOperator;
                    current = nameFilter;
                    i += 2;
                    states.Push(ParseState.CriterionDone);
                    break;
                // Attribute-style criteria accept only the EqualTo and NotEqualTo operators, like
                // names.
                case 12:
                case 13:
                case 14:
                    if (tokens.Length <= i + 2)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    MatchMode attributeOperator = (MatchMode)EnumHelper.Parse(typeof(MatchMode), tokens[i + 1]);
                    if (attributeOperator != MatchMode.NotEqualTo && attributeOperator != MatchMode.EqualTo)
                        throw new ArgumentException(String.Join(separator, tokens, i, tokens.Length - i));
                    PathMatcher attributeMatcher;
                    // Only the keyword at table index 14 builds an AttributeFilter. The other two
                    // keywords of this case build a GroupFilter with the same handling of value
                    // and operator.
                    if (token == ResourceStrings.StringLookup.GetString2(17186))
                    {
                        AttributeFilter attributeFilter = new AttributeFilter();
                        attributeFilter.SetValue(tokens[i + 2]);
                        attributeFilter.Operator = attributeOperator;
                        attributeMatcher = attributeFilter;
                    }
                    else
                    {
                        GroupFilter groupFilter = new GroupFilter();
                        groupFilter.SetValue(tokens[i + 2]);
                        groupFilter.Operator = attributeOperator;
                        attributeMatcher = groupFilter;
                    }
                    current = attributeMatcher;
                    i += 2;
                    states.Push(ParseState.CriterionDone);
                    break;
                // Pushed only so that the check at the end of the loop pops it again, leaving the
                // stack unchanged.
                case 15:
                    states.Push(ParseState.Whitespace);
                    break;
                default:
                    throw new ArgumentException(quote + tokens[i] + quote);
            }

            // Folding step: a completed operand either becomes the right side of a waiting
            // conjunction or stays marked as CriterionDone.
            state = states.Peek();
            if (state == ParseState.CriterionDone)
            {
                states.Pop();
                if (states.Peek() == ParseState.ConjunctionPending)
                {
                    // Attaches current as the right side of the newest pending ContentFilter and
                    // makes that node current. It then drops the ConjunctionPending and the extra
                    // CriterionDone the conjunction pushed, which leaves the older CriterionDone
                    // on top to mark the combined operand as complete.
                    while (states.Peek() == ParseState.ConjunctionPending)
                    {
                        ContentFilter owner = pending.Pop() as ContentFilter;
                        owner.SetRight(current);
                        current = owner;
                        states.Pop();
                        state = states.Pop();
                        if (state != ParseState.CriterionDone)
                            throw new ArgumentException(ResourceStrings.StringLookup.GetString2(28004));
                    }
                }
                else states.Push(ParseState.CriterionDone);
            }

            if (state == ParseState.Whitespace) states.Pop();
        }
        // The root is whatever subtree was completed last, after all folding.
        return current;
    }

    /// <summary>
    /// A null Expression concatenates as empty, so only the two fixed strings remain.
    /// </summary>
    public override string ToString()
    {
        return ResourceStrings.StringLookup.GetString2(28012) + Expression + ResourceStrings.StringLookup.GetString2(8636);
    }

    /// <summary>
    /// Dereferences matcher directly, so Expression must already hold a parsed matcher.
    /// </summary>
    private bool Evaluate(string fileName) { bool result = matcher.Evaluate(fileName); return result; }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are compiled only when the
    /// SelectorTrace symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("SelectorTrace")]
    private void TraceOutput(string format, params object[] args) { if (matcher != null && matcher.IsVerbose()) Console.WriteLine(format, args); }

    /// <summary>
    /// Scans only the given directory's files, without descending into subfolders.
    /// </summary>
    public ICollection<string> FindFiles(string directory) { return EnumerateFiles(directory, false); }

    /// <summary>
    /// Returns matching files of this directory first, then each qualifying subfolder (if it
    /// matches) followed by its matches. A directory that does not exist yields an empty list.
    /// </summary>
    public ReadOnlyCollection<string> EnumerateFiles(string directory, bool recursive)
    {
        if (matcher == null) throw new ArgumentException(ResourceStrings.StringLookup.GetString2(28042));
        List<string> result = new List<string>();
        // Access or IO failures end this directory's scan early but keep the matches already
        // collected. Each recursive call has its own handler, so a failing subfolder drops only
        // its own subtree.
        try
        {
            if (Directory.Exists(directory))
            {
                string[] files = Directory.GetFiles(directory);
                foreach (string file in files) if (Evaluate(file)) result.Add(file);
                if (recursive)
                {
                    string[] folders = Directory.GetDirectories(directory);
                    foreach (string folder in folders)
                        if (FollowLinks || (File.GetAttributes(folder) & FileAttributes.ReparsePoint) == 0)
                        {
                            if (Evaluate(folder)) result.Add(folder);
                            result.AddRange(EnumerateFiles(folder, recursive));
                        }
                }
            }
        }
        catch (UnauthorizedAccessException) { }
        catch (IOException) { };
        return result.AsReadOnly();
    }

    private bool Evaluate(ArchiveReader entry) { bool result = matcher.Evaluate(entry); return result; }

    /// <summary>
    /// Keeps the collection's order. A null collection throws, while an empty one returns an empty
    /// list.
    /// </summary>
    public ICollection<ArchiveReader> SelectEntries(FileItemCollection entries)
    {
        if (entries == null) throw new ArgumentNullException(ResourceStrings.StringLookup.GetString2(28114));
        List<ArchiveReader> result = new List<ArchiveReader>();
        foreach (ArchiveReader entry in entries) if (Evaluate(entry)) result.Add(entry);
        return result;
    }

    public ICollection<ArchiveReader> SelectInDirectory(FileItemCollection entries, string directory)
    {
        if (entries == null) throw new ArgumentNullException(ResourceStrings.StringLookup.GetString2(28114));
        List<ArchiveReader> result = new List<ArchiveReader>();
        // The directory is compared in two spellings: as given, and with one separator text
        // swapped for the other and every trailing one removed, because GetDirectoryName output
        // must match exactly.
        string normalized = directory == null ? null : directory.Replace(ResourceStrings.StringLookup.GetString2(18206), ResourceStrings.StringLookup.GetString2(526));
        if (normalized != null) while (normalized.EndsWith(ResourceStrings.StringLookup.GetString2(526))) normalized = normalized.Substring(0, normalized.Length - 1);
        // A null directory skips the location test, so every entry goes to the matcher.
        foreach (ArchiveReader entry in entries)
            if (directory == null || Path.GetDirectoryName(entry.GetFileName()) == directory
                || Path.GetDirectoryName(entry.GetFileName()) == normalized)
                if (Evaluate(entry)) result.Add(entry);
        return result;
    }
    #endregion

    /// <summary>
    /// Regex fragments for NormalizeExpression: Prefix and Suffix enclose every listed search text,
    /// and MatchAll follows the two standalone patterns.
    /// </summary>
    private static class Patterns
    {
        public static readonly string DefaultPattern = ResourceStrings.StringLookup.GetString2(28124);
        public static readonly string MatchAll = ResourceStrings.StringLookup.GetString2(28184);
        public static readonly string Prefix = ResourceStrings.StringLookup.GetString2(28254);
        public static readonly string Suffix = ResourceStrings.StringLookup.GetString2(28312);
    }
}
