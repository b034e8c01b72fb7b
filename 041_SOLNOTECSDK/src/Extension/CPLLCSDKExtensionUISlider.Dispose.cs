namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A slider holds nothing to release; Dispose lets a device adapter dispose it with its other blocks.
    /// </summary>
    public partial class CPLLCSDKExtensionUISlider<T>
    {
        public void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _sliderType + "] Dispose");
        }
    }
}
