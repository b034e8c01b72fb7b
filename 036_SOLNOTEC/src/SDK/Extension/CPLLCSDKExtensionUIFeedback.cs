using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
  /// <summary>
  /// Manage a UI element on an Apple/Android Companion App
  /// </summary>
  public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
  {
    //-----------------------------------------------
    // DEBUG SUPPORT
    private const string UIX = "CPLLCSDKXUIFeedback";

    //-----------------------------------------------
    // FIXED VALUES
    public const int totalIDs = 0;
    /// <summary>
    /// Raised with true when the "on" action runs and with false when the "off" action runs. While
    /// nothing is assigned, feedback is only logged.
    /// </summary>
    public Action<bool> onFeedbackReceived;

    /// <summary>
    /// The ON Feedback
    /// </summary>
    private CPLLCSDKUIXButton _on { get; set; }
    /// <summary>
    /// The OFF Feedback
    /// </summary>
    private CPLLCSDKUIXButton _off { get; set; }

    /// <summary>
    /// Construct UI feedback
    /// 
    /// no elements to create, just subscribe to events or feedbacks
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="device"></param>
    /// <param name="on"></param>
    /// <param name="off"></param>
    /// <param name="id"></param>
    public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id) : base()
    {
      _owner = owner;
      _device = device;
      _type = _device.coverType;

      _on = on;
      _off = off;
      _id = id;
    }

    /// <summary>
    /// No properties to establish
    /// </summary>
    public override void establishProperties()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishProperties");
    }

    /// <summary>
    /// No Attributes to create for Feedback observations
    /// </summary>
    /// <param name="value"></param>
    public void establishAttributes(string value = "off")
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishAttributes {value}");
    }

    /// <summary>
    /// No Attributes to update
    /// </summary>
    public override void retrieveAttributes()
    {
    }

    /// <summary>
    /// Determine if we are waiting for a specific feedback
    /// </summary>
    public override void establishActions()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishActions");

      CPLLCSDKUIX.uiRemoveSpaces(_type);

      // Action names come from the id padded to three digits. For example, id 7 gives "fb007on"
      // and "fb007off".
      string onExecute = $"fb{_id:000}on";
      string offExecute = $"fb{_id:000}off";

      // Any action already under this name is removed before SQ registers it again, so
      // establishActions can be repeated for the same id.
      SOLNOTECAction.Remove(_owner, onExecute);
      SOLNOTECAction.SQ(_owner, onExecute, $"{_device.coverType} Feedback {_on.text}")
        .onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] Feedback {_on.text}");
          onFeedbackReceived?.Invoke(true);
        };

      SOLNOTECAction.Remove(_owner, offExecute);
      SOLNOTECAction.SQ(_owner, offExecute, $"{_device.coverType} Feedback {_off.text}")
        .onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] Feedback {_off.text}");
          onFeedbackReceived?.Invoke(false);
        };
    }
  }
}
