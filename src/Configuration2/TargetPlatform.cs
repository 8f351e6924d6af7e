namespace VFoLmeUX8khKkUbZOFD
{
    public enum TargetPlatform
    {
        Any,
        Windows,
        MacOSX,
        Linux
    }
}
