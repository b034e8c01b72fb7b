using System;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    public delegate void sendString(string message);
    public delegate void sendException(string area, Exception ex);
    public delegate void sendIPlatformExt(IPlatformExtension ext);

    /// <summary>
    /// A device entity of the platform (an outlet or a light).
    /// </summary>
    public interface IPlatformDevice
    {
    }

    /// <summary>
    /// An entity the platform keeps in its extensions and hands the licence state to.
    /// </summary>
    public interface IPlatformExtension
    {
        bool isLicensed { get; set; }
    }

    /// <summary>
    /// A light capability (switched, dimmable, colour, colour temperature) of a light entity: linked once, then
    /// pushes the device's values into the entity's properties on each update.
    /// </summary>
    public interface ISDKPairedLights
    {
        event sendString onConsole;
        event sendException onException;
        void Link();
        void updateValue();
    }
}
