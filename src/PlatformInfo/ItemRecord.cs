namespace PlatformInfo
{
    /// <summary>
    /// Plain field holder with no validation; all fields start as null.
    /// </summary>
    internal class ItemRecord
    {
        public string Name;
        public string Version;
        public string Publisher;
    }
}
