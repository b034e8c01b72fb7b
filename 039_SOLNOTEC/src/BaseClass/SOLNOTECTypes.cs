/*
 * Enums naming the kinds of light, from switched to tunable HSV color, and the lock states,
 * including two transitional ones.
 */
namespace SOLNOTEC.BaseClass {
    public enum SOLNOTECLightCat {
        unknown,
        switched,
        dimmable,
        dimmableTunable,
        colorHSV,
        colorHSVTunable,
    }
    public enum SOLNOTECLockStatus {
        locked,
        locking,
        unlocking,
        unlocked,
    }
}
