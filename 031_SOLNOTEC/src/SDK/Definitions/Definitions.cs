// The names the paired tiles take their tile settings from (the base device's ui, defAuto and coverType are strings),
// and namespaces the tiles and the platform base import and take nothing from.
namespace SOLNOTEC.SDK.Definitions.UI
{
    /// <summary>The device's ui: the name of its UI definition file (uidefinitions/&lt;ui&gt;.xml).</summary>
    public static class DeviceUI
    {
        public const string cover = "Cover";
        public const string mouse = "Mouse";
    }

    /// <summary>The device's defAuto: whether the auto-close choice shows by default.</summary>
    public static class DeviceShowUi
    {
        public const string showTrue = "On";
        public const string showFalse = "Off";
    }

    /// <summary>The device's coverType: how the tile lays its buttons out.</summary>
    public static class DeviceCoverType
    {
        public const string fullwidth = "fullwidth";
        public const string pills = "pills";
    }
}

namespace SOLNOTEC.SDK.Definitions.Utility
{
    /// <summary>Texts the tiles pass to the SDK.</summary>
    public static class SOLNOTECLanguage
    {
        /// <summary>The description of the enable/disable events.</summary>
        public const string ofEvent = "Device";
    }
}

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// The tile categories as the tiles name them here (SOLNOTEC.SDK.Definitions.DeviceUxCategory), each the host's
    /// Definitions.DeviceUxCategory value.
    /// </summary>
    public static class DeviceUxCategory
    {
        public const global::Definitions.DeviceUxCategory Fan = global::Definitions.DeviceUxCategory.Fan;
        public const global::Definitions.DeviceUxCategory Light = global::Definitions.DeviceUxCategory.Light;
        public const global::Definitions.DeviceUxCategory Lock = global::Definitions.DeviceUxCategory.Lock;
        public const global::Definitions.DeviceUxCategory Outlet = global::Definitions.DeviceUxCategory.Outlet;
        public const global::Definitions.DeviceUxCategory Sensor = global::Definitions.DeviceUxCategory.Sensor;
        public const global::Definitions.DeviceUxCategory Shade = global::Definitions.DeviceUxCategory.Shade;
    }
}
namespace SOLNOTEC.SDK.Definitions.UI.Property { internal class NamespaceMarker { } }
namespace SOLNOTEC.SDK.Definitions.UI.Action { internal class NamespaceMarker { } }
namespace SOLNOTEC.Membership { internal class NamespaceMarker { } }
namespace SOLNOTEC.BaseClass.Member { internal class NamespaceMarker { } }
namespace SOLNOTEC.SDK.Platform { internal static class Member { } }
namespace SOLNOTEC.Definitions { internal class NamespaceMarker { } }
