/*
 * Attribute type deriving from SettingsAttribute that adds no members.
 */
using MediaMallTechnologies.PlayOn.Plugin;

namespace Settings.Attributes
{
    class ProviderSettingsAttribute : SettingsAttribute
    {
    }
}
