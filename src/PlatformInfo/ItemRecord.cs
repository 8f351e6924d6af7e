namespace UvRSKJqCEInxH2Z47kU
{
    internal class ItemRecord
    {
        public string Name;
        public string Version;
        public string Publisher;
    }
}
