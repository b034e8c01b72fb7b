namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Where an open/close device stands: at rest open or closed, or moving towards one of them.
    /// </summary>
    public enum eTriStateType
    {
        Opened,
        Opening,
        Closed,
        Closing
    }
}
