namespace SOLNOTEC.SDK.Virtual.GarageDoor
{
    /// <summary>
    /// Represents the <see cref="Class1"/>
    /// </summary>
    public class Class1
    {
    }
}
