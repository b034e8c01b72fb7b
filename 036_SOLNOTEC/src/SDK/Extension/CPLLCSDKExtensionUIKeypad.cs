using SOLNOTEC.BaseClass;
using System;
using System.Collections.Generic;
using Debug = SOLNOTEC.Common.SOLNOTECDebug;

namespace SOLNOTEC.SDK.Extension
{
  /// <summary>
  /// Manage a Basic UI element on a standard Contemporary Remote like TLx-10 and XPanel
  /// </summary>
  public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
  {
    //-----------------------------------------------
    // DEBUG SUPPORT
    private const string UIX = "CPLLCSDKXUIKeypad";

    //-----------------------------------------------
    // CONSTRUCTOR ELEMENTS
    public const int totalIDs = 1;
    /// <summary>
    /// Receives the whole accumulated Value after each key, not the single key pressed.
    /// </summary>
    public Action<string> onValueChanged;   // An event we like for analyze for our code
    public string prVisible { get; set; }                       // The property that governs visibility
    public string prEnable { get; set; }                        // The property that governs active
    public string caCommand { get; set; }                       // The command that gets a button push
    public string caUiCommand { get; set; }                     // The command to use the advanced UI
    public string ceEvent { get; set; }                         // The event we should generat for _event_

    //-----------------------------------------------
    // Keypress Logic
    public string Value { get; set; }
    //-----------------------------------------------

    /// <summary>
    /// Construct a keypad UI
    /// </summary>
    /// <param name="owner">The SOLNOTEC Code Class</param>
    /// <param name="device">The Device this UI is attached to</param>
    /// <param name="id">The ID of the keypad</param>
    public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id) : base()
    {
      _owner = owner;
      _device = device;
      _type = _device.coverType;

      _id = id;

      // Build a Property string
      prVisible = $"kp{_id:000}V";
      // Together with prVisible, every name comes from the id padded to three digits. For example,
      // id 5 gives "kp005V", "kp005E", "setKp005", "kp005" and "ce005".
      prEnable = $"kp{_id:000}E";
      caUiCommand = $"setKp{_id:000}";
      caCommand = $"kp{_id:000}";
      ceEvent = $"ce{_id:000}";
    }

    /// <summary>
    /// Create a Visible and Enable property
    /// </summary>
    public override void establishProperties()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishProperties");

      // updateUI reads both of these entries and casts them to bool properties, so
      // establishProperties must run before updateUI.
      _owner.Properties[prEnable] = new SOLNOTECProperty<bool>(_owner, prEnable);
      _owner.Properties[prVisible] = new SOLNOTECProperty<bool>(_owner, prVisible);
    }

    /// <summary>
    /// Create the keypress action
    /// </summary>
    public override void establishActions()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishActions");

      SOLNOTECAction.Remove(_owner, caUiCommand);
      // The action is stored under the fixed key "pinKeypress". A second keypad on the same owner
      // replaces the first one's entry in Actions.
      _owner.Actions["pinKeypress"] = new SOLNOTECAction(_owner, caCommand, caCommand);
      _owner.Actions["pinKeypress"].AddParameter<long>("args");
      _owner.Actions["pinKeypress"].Create();
      _owner.Actions["pinKeypress"].onExecuted += (a, v) =>
      {
        try
        {
          long arg = v["args"].GetValue<long>();

          onConsole?.Invoke($"{UIX}[{_type}] keypress {arg} {_owner.isLicensed}");
          // While unlicensed or disabled, keys are ignored. Value stays unchanged and
          // onValueChanged is not raised.
          if (!_owner.isLicensed || !_owner.isEnabled)
          {
            return;
          }
          // 10 clears and 11 deletes the last character. Any other number is appended as decimal
          // text. For example, "12" then key 3 gives "123", then key 11 gives "12", then key 10
          // gives "". Backspace on an empty or null Value yields "". A value such as 12 appends
          // both digits.
          switch (arg)
          {
            case 10:
              Value = "";
              break;
            case 11:
              Value = string.IsNullOrEmpty(Value) ? "" : Value.Substring(0, Value.Length - 1);
              break;
            default:
              Value += $"{arg}";
              break;
          }
          onValueChanged?.Invoke(Value);
        }
        catch (Exception e)
        {
          // Exceptions from reading args or from onValueChanged listeners are routed here instead
          // of escaping the action.
          onException.Invoke($"{UIX}[{_type}] keypress", e);
        }
      };
    }

    /// <summary>
    /// No events to create for the keypad
    /// </summary>
    /// <param name="useEvent"></param>
    public override void establishEvents(bool useEvent = true)
    {
      onConsole?.Invoke($"{UIX}{_type}] establishEvents");
    }

    /// <summary>
    /// Manage the Simple UI Interface generation.  This will be picked up by the client code
    /// and processed by the SOLNOTECSimpl module.
    /// </summary>
    /// <param name="text1">The label of the first function button</param>
    /// <param name="text2">The label of the second function button</param>
    /// <param name="indent">The amount of nesting spaces on the UI end.</param>
    /// <returns>XML representation for the UI interface of R-M</returns>
    //-----------------------------------------------
    public string createUI(string text1, string text2, int indent = 15)
    {
      onConsole?.Invoke($"{UIX}[{_type}] createUi {_id}:{indent}");

      // A function button is enabled only when its label is non-empty. Both null and "" give
      // "#false".
      string v1 = string.IsNullOrEmpty(text1) ? "#false" : "#true";
      string v2 = string.IsNullOrEmpty(text2) ? "#false" : "#true";

      return
        CPLLCSDKUIX.uiBeginOfLine("keypad", indent)
        + CPLLCSDKUIX.uiId($"kp{_id:00}") + $"buttonpressaction=\"command:{caCommand}\" "
        + CPLLCSDKUIX.uiVisible(prVisible)
        + CPLLCSDKUIX.uiEnabled(prEnable)
        + CPLLCSDKUIX.uiEndofLine(false)
        + CPLLCSDKUIX.uiBeginOfLine(indent + 9) + $"functionbutton1enabled=\"{v1}\" functionbutton1label=\"{text1}\" "
        + CPLLCSDKUIX.uiEndofLine(false)
        + CPLLCSDKUIX.uiBeginOfLine(indent + 9) + $"functionbutton2enabled=\"{v2}\" functionbutton2label=\"{text2}\" "
        + CPLLCSDKUIX.uiEndofLine(true);
    }

    /// <summary>
    /// The SIMPL+ code was able to set UI values prior to the controller being powered on.
    /// 
    /// C# does not run until the event is reached, which is to say it is after all of the
    /// SIMPL symbols in _SPLUS and _EXTENDED and GatherWiring has completed. Since this
    /// initialization of the UI symbols on controller iniitialization has occurred already.
    /// so if we set them in the initialization part of the class we will have values that
    /// match the UI prior to use.
    /// </summary>
    public override void initializeUI()
    {
      onConsole?.Invoke($"{UIX}[{_type}] initializeUI");
    }

    /// <summary>
    /// Update the UI elements to the intended values.
    /// </summary>
    public override void updateUI(bool visible = true, bool enable = true)
    {
      // Both properties must already exist from establishProperties, since the casts read them
      // directly from Properties.
      onConsole?.Invoke($"{UIX}[{_type}] updateUI {visible}:{enable}");

      (_owner.Properties[prVisible] as SOLNOTECProperty<bool>).Value = visible;
      (_owner.Properties[prEnable] as SOLNOTECProperty<bool>).Value = enable;
    }
  }
  //-----------------------------------------------
}
