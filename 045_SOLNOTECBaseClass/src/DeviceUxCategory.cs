namespace Definitions
{
    /// <summary>
    /// The kind of device a platform-managed device shows as (PlatformManagedDevice.UxCategory).
    /// </summary>
    public enum DeviceUxCategory
    {
        Fan,
        Hvac,
        Light,
        Lock,
        Outlet,
        Sensor,
        Shade
    }
}
