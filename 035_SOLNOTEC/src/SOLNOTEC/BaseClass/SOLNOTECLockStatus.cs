/*
 * Lists lock states, including the locking and unlocking states in between.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECLockStatus
    {
        locked,
        locking,
        unlocking,
        unlocked
    }
}
