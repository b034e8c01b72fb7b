/*
 * Lists license modes; unknown comes first, so it is the default value.
 */
namespace SOLNOTEC.License
{
    public enum mode
    {
        unknown,
        udp,
        mc
    }
}
