namespace SOLNOTEC.SDK.Platform.Attribute
{
    /// <summary>
    /// Marks the namespace Platform.cs and the motor extension import; nothing is taken from it.
    /// </summary>
    internal class NamespaceMarker { }
}
