/*
 * An extension contract whose onCSUpdate the gateway calls when an update arrives for that
 * extension's device.
 */
namespace SOLNOTEC.Gateway
{
    public interface ICSExtension : IPlatformExtension
    {
        void onCSUpdate();
    }
}
