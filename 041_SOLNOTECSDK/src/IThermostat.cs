using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A thermostat block of an HVAC tile (CPLLCSDKExtensionUIThermostat&lt;double&gt; or &lt;long&gt;), as the HVAC block
    /// drives it: its setpoint changes, the setpoint read as either type, its label, the ids it takes, and the UI block
    /// steps it inherits.
    /// </summary>
    public interface IThermostat
    {
        Action<string> onConsole { get; set; }
        Action<string, Exception> onException { get; set; }

        Action onSetpointChanged { get; set; }
        Action onHeatSetpointChanged { get; set; }
        Action onCoolSetpointChanged { get; set; }
        Action onAutoSetpointChanged { get; set; }

        double getDouble();
        long getLong();
        string getLabel();
        int totalIDs { get; set; }

        void setMode(string mode, bool trigger = true);
        void establishProperties(double min, double max, double step);

        void Dispose();
        void establishAttributes();
        void retrieveAttributes();
        void establishActions();
        void establishEvents();
        string createUI(int indent);
        void initializeUI();
        void updateDeviceValues();
        void updateUI(bool visible = true, bool enable = true);
    }
}
