/*
 * Declares an empty subclass of RegistryOptionsPlugin that adds no members.
 */
using MediaMallTechnologies.PlayOn.Plugin;
using System.Runtime.CompilerServices;

namespace PluginStubs
{
    internal class PluginStub : Plugins.Registry.RegistryOptionsPlugin
    {
    }
}
