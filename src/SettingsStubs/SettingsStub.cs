/*
 * Declares an empty attribute type deriving from SettingsAttribute, adding nothing.
 */
using MediaMallTechnologies.PlayOn.Plugin;
using System.Runtime.CompilerServices;

namespace SettingsStubs
{
    internal class SettingsStub : MediaMallTechnologies.PlayOn.Plugin.SettingsAttribute
    {
    }
}
