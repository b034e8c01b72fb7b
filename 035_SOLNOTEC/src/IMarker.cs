// ReSharper disable once CheckNamespace
internal interface IMarker
{
    /// <summary>
    /// The interface is internal, so only this assembly can implement or call Mark.
    /// </summary>
    void Mark();
}
