/*
 * Lists light kinds; unknown comes first, so it is the default value.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECLightCat
    {
        unknown,
        switched,
        dimmable,
        dimmableTunable,
        colorHSV,
        colorHSVTunable
    }
}
