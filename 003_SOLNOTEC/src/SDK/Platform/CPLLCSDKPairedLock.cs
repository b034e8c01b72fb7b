/*
 * Wraps a lock device as a platform extension entity. The constructor turns off UI and stop
 * support, enables actions and events, and removes the UI properties. It then builds a
 * CPLLCSDKDeviceLock adapter with ApplyConfigurationItems as its configuration callback. Link
 * forwards console and exception events and links the adapter. Trigger fires an event picked by
 * name. Once the base class has handled a configuration step and eDict is empty, the adapter's
 * setup is completed.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        private SOLNOTECLockDevice ld;
        private CPLLCSDKDeviceLock device;

        public CPLLCSDKPairedLock(CPLLCSDKPlatform owner, SOLNOTECLockDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            ld = device;
            this.Base = this;

            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Lock;

            ld.debugPrefix = "CPLLCSDKPairedLock:";
            ld.hasUi = false;
            ld.hasStop = false;
            ld.hasActions = true;
            ld.hasEvents = true;
            ld.isExtension = false;
            removePropertiesUI();

            // The lock flags are set and the UI properties removed before the adapter is built on
            // the device.
            this.device = new CPLLCSDKDeviceLock(this.Base, ld);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedLock: " + ld.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only the local field changes; this.Device and the adapter keep their objects. The
            // cast throws for a device that is not a lock.
            ld = (SOLNOTECLockDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedLock:", isTesting));

            // Console forwarding is added only while testing, while exception forwarding is added
            // every time Link runs.
            if (isTesting)
            {
                _name = ld.Name;
                nd.onConsole += onConsole;
                device.onConsole += onConsole;
            }

            nd.onException += onException;
            device.onException += onException;

            device.Link();
        }

        public override void Trigger(string user)
        {
            onConsole("--CPLLCSDKPairedLock.Trigger: " + user);
            // The user string is the key into Events. An unknown key is ignored without error; a
            // known one fires that event's Trigger.
            if (Events.ContainsKey(user))
            {
                Events[user].Trigger();
            }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedLock:", ld.Name, action, stepId));
            // The closing step returns null immediately and skips the base class.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // When eDict is empty, setup runs in this order: attributes, actions, events,
            // initialization, definition change, onEnd, and finally polling when enabled.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (ld.hasPolling)
                    ld.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
        }
    }

}
