using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ArchiveExtraction;

internal enum ItemType
{
    NONE,
    AND,
    OR,
    XOR
}

internal enum ParseState
{
    Start,
    OpenParen,
    CriterionDone,
    ConjunctionPending,
    Whitespace
}

internal enum TimeField
{
    atime,
    mtime,
    ctime
}

internal enum MatchMode
{
    [Description(">")] GreaterThan,
    [Description(">=")] GreaterThanOrEqualTo,
    [Description("<")] LesserThan,
    [Description("<=")] LesserThanOrEqualTo,
    [Description("=")] EqualTo,
    [Description("!=")] NotEqualTo
}

internal static class EnumHelper
{
    public static object Parse(Type enumType, string text)
    {
        foreach (Enum value in Enum.GetValues(enumType))
            if (GetDescription(value) == text) return value;
        return Enum.Parse(enumType, text, true);
    }

    public static string GetDescription(Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes.Length > 0 ? attributes[0].Description : value.ToString();
    }
}

internal abstract class PathMatcher
{
    public abstract bool Evaluate(string path);

    public abstract bool Evaluate(ArchiveReader entry);

    public virtual bool IsVerbose() { return false; }

    protected static bool Compare(MatchMode mode, int order)
    {
        switch (mode)
        {
            case MatchMode.GreaterThan: return order > 0;
            case MatchMode.GreaterThanOrEqualTo: return order >= 0;
            case MatchMode.LesserThan: return order < 0;
            case MatchMode.LesserThanOrEqualTo: return order <= 0;
            case MatchMode.EqualTo: return order == 0;
            default: return order != 0;
        }
    }
}

internal class ContentFilter : PathMatcher
{
    internal ItemType Conjunction;
    internal PathMatcher Left;
    private PathMatcher right;

    public void SetRight(PathMatcher value)
    {
        right = value;
        if (value == null) Conjunction = ItemType.NONE;
        else if (Conjunction == ItemType.NONE) Conjunction = ItemType.AND;
    }

    public override bool Evaluate(string path)
    {
        return Combine(Left.Evaluate(path), delegate { return right.Evaluate(path); });
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        return Combine(Left.Evaluate(entry), delegate { return right.Evaluate(entry); });
    }

    private bool Combine(bool left, Func<bool> rightResult)
    {
        switch (Conjunction)
        {
            case ItemType.AND: return left && rightResult();
            case ItemType.OR: return left || rightResult();
            case ItemType.XOR: return left ^ rightResult();
            default: throw new ArgumentException(Conjunction.ToString());
        }
    }

    public override string ToString()
    {
        return "(" + Left + " " + Conjunction + " " + right + ")";
    }
}

internal class TimeFilter : PathMatcher
{
    internal TimeField Field;
    internal MatchMode Operator;
    internal DateTime Time;

    public override bool Evaluate(string path)
    {
        DateTime value;
        if (Field == TimeField.atime) value = File.GetLastAccessTimeUtc(path);
        else if (Field == TimeField.mtime) value = File.GetLastWriteTimeUtc(path);
        else value = File.GetCreationTimeUtc(path);
        return Compare(Operator, value.CompareTo(Time));
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        DateTime value;
        if (Field == TimeField.atime) value = entry.GetAccessTime();
        else if (Field == TimeField.mtime) value = entry.GetWriteTime();
        else value = entry.GetCreationTime();
        return Compare(Operator, value.CompareTo(Time));
    }

    public override string ToString()
    {
        return Field + " " + EnumHelper.GetDescription(Operator) + " " + Time.ToLocalTime().ToString("yyyy-MM-dd-HH:mm:ss");
    }
}

internal class SizeFilter : PathMatcher
{
    internal long Size;
    internal MatchMode Operator;

    public override bool Evaluate(string path)
    {
        long length = File.Exists(path) ? new FileInfo(path).Length : 0L;
        return Compare(Operator, length.CompareTo(Size));
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        return Compare(Operator, entry.GetSize().CompareTo(Size));
    }

    public override string ToString()
    {
        return "size " + EnumHelper.GetDescription(Operator) + " " + Size;
    }
}

internal class NameFilter : PathMatcher
{
    internal MatchMode Operator;
    private string pattern;
    private Regex regex;

    public void SetPattern(string value)
    {
        pattern = value.Replace('/', '\\');
        regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
    }

    public override bool Evaluate(string path)
    {
        string name = path.Replace('/', '\\');
        if (pattern.IndexOf('\\') == -1) name = name.Substring(name.LastIndexOf('\\') + 1);
        bool result = regex.IsMatch(name);
        return Operator == MatchMode.EqualTo ? result : !result;
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        return Evaluate(entry.GetFileName());
    }

    public override string ToString()
    {
        return "name " + EnumHelper.GetDescription(Operator) + " '" + pattern + "'";
    }
}

internal class AttributeFilter : PathMatcher
{
    internal MatchMode Operator;
    private bool directory;

    public void SetValue(string value)
    {
        if (value.ToLower() != "f" && value.ToLower() != "d") throw new ArgumentException(value);
        directory = value.ToLower() == "d";
    }

    public override bool Evaluate(string path)
    {
        bool result = directory ? Directory.Exists(path) : File.Exists(path);
        return Operator == MatchMode.EqualTo ? result : !result;
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        bool result = entry.IsDirectory() == directory;
        return Operator == MatchMode.EqualTo ? result : !result;
    }

    public override string ToString()
    {
        return "type " + EnumHelper.GetDescription(Operator) + " " + (directory ? "d" : "f");
    }
}

internal class GroupFilter : PathMatcher
{
    internal MatchMode Operator;
    private FileAttributes attributes;
    private string letters;

    public void SetValue(string value)
    {
        attributes = 0;
        letters = value.ToUpper();
        foreach (char letter in letters)
        {
            if (letter == 'H') attributes |= FileAttributes.Hidden;
            else if (letter == 'R') attributes |= FileAttributes.ReadOnly;
            else if (letter == 'S') attributes |= FileAttributes.System;
            else if (letter == 'A') attributes |= FileAttributes.Archive;
            else throw new ArgumentException(value);
        }
    }

    public override bool Evaluate(string path)
    {
        return Match(Directory.Exists(path), File.GetAttributes(path));
    }

    public override bool Evaluate(ArchiveReader entry)
    {
        return Match(entry.IsDirectory(), entry.GetAttributes());
    }

    private bool Match(bool isDirectory, FileAttributes fileAttributes)
    {
        bool result = !isDirectory && (fileAttributes & attributes) == attributes;
        return Operator == MatchMode.EqualTo ? result : !result;
    }

    public override string ToString()
    {
        return "attributes " + EnumHelper.GetDescription(Operator) + " " + letters;
    }
}
