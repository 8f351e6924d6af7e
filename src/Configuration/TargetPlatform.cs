namespace Configuration
{
    public enum TargetPlatform
    {
        /// <summary>
        /// Any is the default value, so a new PackageInfo starts with platform Any.
        /// </summary>
        Any,
        Windows,
        MacOSX,
        Linux
    }
}
