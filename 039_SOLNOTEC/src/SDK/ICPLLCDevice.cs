/*
 * Contracts for library devices: one covers linking and license changes, the other lists the setup
 * steps and UI refreshes that Extension calls on its tri-state device, with attributes established
 * first using a configuration callback.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK {
    public interface ICPLLCDevice {
        void Link();
        void licenseStateChanged(bool state);
    }
    public interface ICPLLCDeviceExtension {
        void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void establishProperties();
        void establishActions();
        void establishEvents();
        void handleInitialization();

        void updateUIInitialize();
        void updateUI();
    }
}
