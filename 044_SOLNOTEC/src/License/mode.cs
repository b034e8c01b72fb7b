/*
 * Transport modes, with unknown first so an unset value reads as unknown.
 */
namespace SOLNOTEC.License
{
    public enum mode
    {
        unknown, udp, mc
    }
}
