/*
 * Enum of modes, where unknown comes first and so is the default value.
 */
namespace SOLNOTEC.License {
    public enum mode {
        unknown,
        udp,
        mc,
    }
}
