using System.Collections.Generic;

namespace PlatformInfo
{
    internal class NetworkAdapterConfig
    {
        public string Name;
        public string Description;
        public string MacAddress;
        /// <summary>
        /// Starts as an empty list so callers can append addresses without a null check.
        /// </summary>
        public List<string> Addresses = new List<string>();
    }
}
