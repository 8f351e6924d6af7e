// Stands in for iTunes' COM server class (iTunesLib.iTunesAppClass), which cannot be had on Linux: creating it fails as an unregistered COM class does.
using System.Runtime.InteropServices;

namespace App.ITunes
{
    internal class ITunesApplicationClass
    {
        public ITunesApplicationClass()
        {
            throw new COMException("iTunes is not installed.", unchecked((int)0x80040154));
        }
    }
}
