/*
 * Makes a button-list device build an interlock list, forwards reads of its current value and mode
 * changes to that list, and logs steps to the console callback.
 */
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, BaseClass.SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
        }

        /// <summary>
        /// Override that creates the list, passing the device's coverType through.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            base.onConsole?.Invoke($"[HD-PSU-8x4] newList for {Owner().Name} ({item} x{number})");
            return new CPLLCSDKExtensionUIListInterlock(logging(), device().coverType, 100, item, number);
        }

        public string Current
        {
            // Empty string when _list is null or not an interlock list.
            get => (((object)_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty);
        }

        /// <summary>
        /// The mode is dropped when _list is not an interlock list.
        /// </summary>
        public void setMode(string mode)
        {
            base.onConsole?.Invoke($"[HD-PSU-8x4] setMode from {Owner().Name} as {mode}");
            ((object)_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
