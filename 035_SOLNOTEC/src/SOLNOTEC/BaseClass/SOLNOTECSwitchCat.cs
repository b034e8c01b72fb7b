/*
 * Lists switch kinds; unknown comes first, so it is the default value.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECSwitchCat
    {
        unknown,
        switched,
        outlet
    }
}
