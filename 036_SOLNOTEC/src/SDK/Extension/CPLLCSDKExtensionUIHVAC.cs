using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SOLNOTEC.SDK.Extension
{
  /// <summary>
  /// Manage a UI element on an Apple/Android Companion App
  /// </summary>
  public class CPLLCSDKExtensionUIHVAC : CPLLCSDKExtensionUIBase
  {
    // ----------------------------------------------------------------------------------------------
    // DEBUGGING SUPPORT
    // ----------------------------------------------------------------------------------------------
    private const string UIX = "CPLLCSDKXUIHVAC";

    // ----------------------------------------------------------------------------------------------
    // FIXED VALUES
    // ----------------------------------------------------------------------------------------------
    public const int totalIDs = 5;
    public Action<string,string> onStateChanged;
    /// <summary>
    /// Raised by every setpoint change, mode, fan, swing or smart selection and sync press. It
    /// fires before the isDevice check, so listeners hear it even when no command reaches the
    /// device.
    /// </summary>
    public Action onButtonPressed;

    // ----------------------------------------------------------------------------------------------
    // Subpages
    // ----------------------------------------------------------------------------------------------
    private string _uiPage { get; set; }
    private string _uiSubTitle { get; set; }
    /// <summary>
    /// Same result as getLabel. Both need displayTherm to have been set at construction, because
    /// otherwise _thermostat stays null.
    /// </summary>
    public string getFB()
    {
      return _thermostat.getLabel();
    }
    public string getLabel()
    {
      return _thermostat.getLabel();
    }

    /// <summary>
    /// Name reads and writes _type, which starts as the device coverType.
    /// </summary>
    public override string Name
    {
      get {  return _type; }
      set { _type = value; }
    }
    private CPLLCSDKExtensionUIPrompts _prompts { get; set; }
    private IThermostat _thermostat { get; set; }
    private CPLLCSDKExtensionUIDropDown _modes { get; set; }
    private CPLLCSDKExtensionUIDropDown _fanModes { get; set; }
    private CPLLCSDKExtensionUIDropDown _swing { get; set; }
    private CPLLCSDKExtensionUIDropDown _smart { get; set; }
    private CPLLCSDKExtensionUIButton _sync { get; set; }
    
    // ----------------------------------------------------------------------------------------------
    // DEVICE SUPPORT
    // ----------------------------------------------------------------------------------------------
    private CPLLCHVACDevice _localDevice { get; set; }

    // ----------------------------------------------------------------------------------------------
    // PERSISTENT
    // ----------------------------------------------------------------------------------------------
    private List<string> _modesList { get; set; }
    private List<string> _fanModesList { get; set; }
    private List<string> _swingList { get; set; }
    private List<string> _smartList { get; set; }

    /// <summary>
    /// Thermostat Constructor
    /// </summary>
    /// <param name="owner">The SOLNOTECCore object managing the SIMPL UI</param>
    /// <param name="device">The HVAC Device driver</param>
    /// <param name="id">The first ID used by the UI elements</param>
    /// <param name="isList">Are we configuring for a multi-thermostat system</param>
    public CPLLCSDKExtensionUIHVAC(ICPLLCOwner owner, CPLLCHVACDevice device, int id, bool isList = false) : base()
    {
      _owner = owner;
      _device = device;
      _type = _device.coverType;

      _id = id;
      _isList = isList;
      _localDevice = device;

      // The prompts get the starting id without advancing it, so they share that id with the first
      // element created below.
      _prompts = new CPLLCSDKExtensionUIPrompts(_owner, _device, id, false);

      // Ids are handed out in a fixed order: thermostat, mode, fan, swing, smart, sync. Each
      // element that is shown advances id by its totalIDs, and hidden elements take no ids.
      // Reordering these blocks shifts every later id.
      if (_localDevice.displayTherm)
      {
        // Centigrade setpoints are held as double and others as long. The change handlers in Link
        // choose getDouble or getLong with the same isCentigrade test.
        if (_localDevice.isCentigrade)
        {
          _thermostat = new CPLLCSDKExtensionUIThermostat<double>(_owner, _localDevice, id);
        }
        else
        {
          _thermostat = new CPLLCSDKExtensionUIThermostat<long>(_owner, _localDevice, id);
        }
        id += _thermostat.totalIDs;
      }
      if (_localDevice.displayModes)
      {
        _modes = new CPLLCSDKExtensionUIDropDown(_owner, _device, "Mode", id);
        id += _modes.totalIDs;
      }
      if (_localDevice.displayFan)
      {
        _fanModes = new CPLLCSDKExtensionUIDropDown(_owner, _device, "Fan Mode", id);
        id += _fanModes.totalIDs;
      }
      if (_localDevice.displaySwing)
      {
        _swing = new CPLLCSDKExtensionUIDropDown(_owner, device, "Swing", id);
        id += _swing.totalIDs;
      }
      if (_localDevice.displaySmart)
      {
        _smart = new CPLLCSDKExtensionUIDropDown(_owner, device, "Smart", id);
        id += _smart.totalIDs;
      }

      if (_localDevice.displaySync)
      {
        // ----------------------------------------------------------------------------------------------
        // SYNC BUTTON
        // ----------------------------------------------------------------------------------------------
        CPLLCSDKUIXButton sync = new CPLLCSDKUIXButton()
        {
          active = true,
          icon = "icRepeat",
          text = "Sync",
          uiFeedback = "^Sync",
          uiText = "Sync",
          noAttributes = true
        };
        // The sync button always takes exactly one id, for example id 40 in and 41 after.
        _sync = new CPLLCSDKExtensionUIButton (_owner, _device, sync, id); id++;
      }
    }

    /// <summary>
    /// Manage the ending of the Advanced UI for this plugin
    /// </summary>
    public override void Dispose()
    {
      onConsole?.Invoke($"{UIX}[{_type}] Dispose");

      _prompts?.Dispose();
      _thermostat?.Dispose();
      _modes?.Dispose();
      _fanModes?.Dispose();
    }

    /// <summary>
    /// Link the Device to the UI Extensions provided
    /// </summary>
    public override void Link(bool isTesting = false)
    {
      onConsole?.Invoke($"{UIX}[{_type}] Link {isTesting}");

      // Console output is forwarded to the children only when testing. Exceptions are always
      // forwarded.
      if (isTesting)
      {
        _prompts.onConsole += onConsole;
      }
      _prompts.onException += onException;

      if (_localDevice.displayTherm)
      {
        if (isTesting)
        {
          _thermostat.onConsole += onConsole;
        }
        _thermostat.onException += onException;

        // Each setpoint handler raises onButtonPressed first. It then pushes the value to the
        // device only when isDevice is true.
        _thermostat.onSetpointChanged += () =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] thermostat onSetpointChanged");
          onButtonPressed?.Invoke();

          if (!_localDevice.isDevice)
          {
            return;
          }
          // A conditional of double and long has type double in C#. The long branch is widened, so
          // the setter always receives a double, for example 72 becomes 72.0.
          _localDevice.setTargetTemp(_localDevice.isCentigrade ? _thermostat.getDouble() : _thermostat.getLong());
        };

        _thermostat.onHeatSetpointChanged += () =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] thermostat onHeatSetpointChanged");
          onButtonPressed?.Invoke();

          if (!_localDevice.isDevice)
          {
            return;
          }
          _localDevice.setHeatTemp(_localDevice.isCentigrade ? _thermostat.getDouble() : _thermostat.getLong());
        };

        _thermostat.onCoolSetpointChanged += () =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] thermostat onCoolSetpointChanged");
          onButtonPressed?.Invoke();

          if (!_localDevice.isDevice)
          {
            return;
          }
          _localDevice.setCoolTemp(_localDevice.isCentigrade ? _thermostat.getDouble() : _thermostat.getLong());
        };

        _thermostat.onAutoSetpointChanged += () =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] thermostat onAutoSetpointChanged");
          onButtonPressed?.Invoke();

          if (!_localDevice.isDevice)
          {
            return;
          }
          _localDevice.setAutoTemp(_localDevice.isCentigrade ? _thermostat.getDouble() : _thermostat.getLong());
        };
      }
      if (_localDevice.displayModes)
      {
        if (isTesting)
        {
          _modes.onConsole += onConsole;
        }
        _modes.onException += onException;

        // A mode pick is mirrored into the thermostat and the thermostat is redrawn. _thermostat
        // is null when displayTherm is off, and the ?. skips it. Failures go to onException rather
        // than to the caller.
        _modes.onDropDownSelected += (s) =>
        {
          try
          {
            onConsole?.Invoke($"{UIX}[{_type}] modes onDropDownSelected [{s}] {_device.isDevice}");
            _thermostat?.setMode(s, false);
            _thermostat?.updateUI(true, true);
            onButtonPressed?.Invoke();
          }
          catch (Exception e)
          {
            onException?.Invoke($"{UIX}[{_type}] modes onDropDownSelected [{s}]", e);
          }
        };

        // Device commands from a dropdown are sent without the isDevice check that the setpoint
        // and sync handlers apply.
        _modes.onDeviceUpdate += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] modes onDeviceUpdate {s}");
          _localDevice.sendModeCommand(s);
        };
      }
      if (_localDevice.displayFan)
      {
        if (isTesting)
        {
          _fanModes.onConsole += onConsole;
        }
        _fanModes.onException += onException;

        _fanModes.onDropDownSelected += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] fanModes onDropDownSelected {s}");
          onButtonPressed?.Invoke();
        };

        _fanModes.onDeviceUpdate += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] fanModes onDeviceUpdate {s}");
          _localDevice.sendFanCommand(s);
        };
      }
      if (_localDevice.displaySwing)
      {
        if (isTesting)
        {
          _swing.onConsole += onConsole;
        }
        _swing.onException += onException;

        _swing.onDropDownSelected += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] swing onDropDownSelected {s}");
          onButtonPressed?.Invoke();
        };
        _swing.onDeviceUpdate += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] swing onDeviceUpdate {s}");
          _localDevice.sendSwingCommand(s);
        };
      }
      if (_localDevice.displaySmart)
      {
        if (isTesting)
        {
          _smart.onConsole += onConsole;
        }
        _smart.onException += onException;

        _smart.onDropDownSelected += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] smart onDropDownSelected {s}");
          onButtonPressed?.Invoke();
        };

        _smart.onDeviceUpdate += (s) =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] smart onDeviceUpdate {s}");
          _localDevice.sendSmartCommand(s);
        };
      }
      if (_localDevice.displaySync)
      {
        if (isTesting)
        {
          _sync.onConsole += onConsole;
        }
        _sync.onException += onException;

        _sync.onButtonPressed += () =>
        {
          onConsole?.Invoke($"{UIX}[{_type}] sync onButtonPressed");
          onButtonPressed?.Invoke();
          // A sync press is always reported through onButtonPressed, but the device sync runs only
          // when isDevice is true.
          if (!_device.isDevice)
          {
            return;
          }
          _localDevice.sync();
        };
      }
    }

    /// <summary>
    /// Establish the attributes of each UI element.
    /// </summary>
    public override void establishAttributes()
    {
      // Every dropdown starts at "off" until retrieveAttributes supplies the current device value.
      onConsole?.Invoke($"{UIX}[{_type}] establishAttributes  {_device.hasUi}");

      _thermostat?.establishAttributes();
      _modes?.establishAttributes("off");
      _fanModes?.establishAttributes("off");
      _swing?.establishAttributes("off");
      _smart?.establishAttributes("off");
      _sync?.establishAttributes();
    }

    /// <summary>
    /// Retrieve the Attributes and update the associated advanced UI
    /// </summary>
    public override void retrieveAttributes()
    {
      onConsole?.Invoke($"{UIX}[{_type}] retrieveAttributes {_isList}");

      _thermostat?.retrieveAttributes();
      // Each dropdown is given the device's current value, so the UI matches the device after a
      // restart.
      _modes?.retrieveAttributes(_localDevice.currentMode);
      _fanModes?.retrieveAttributes(_localDevice.currentFanMode);
      _swing?.retrieveAttributes(_localDevice.currentSwing);
      _smart?.retrieveAttributes(_localDevice.currentSmart);
      _sync?.retrieveAttributes();
    }

    /// <summary>
    /// Establish the properties of each UI element.
    /// </summary>
    public override void establishProperties()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishProperties");

      // The thermostat range and step come from the device. Dropdown choices are only the keys of
      // the device mode dictionaries, and their values are not passed.
      _thermostat?.establishProperties(_localDevice.min, _localDevice.max, _localDevice.step);
      _modes?.establishProperties(_localDevice.modes.Keys.ToList<string>());
      _fanModes?.establishProperties(_localDevice.fanModes.Keys.ToList<string>());
      _swing?.establishProperties(_localDevice.swingModes.Keys.ToList<string>());
      _smart?.establishProperties(_localDevice.smartModes.Keys.ToList<string>());
      _sync?.establishProperties();
    }

    /// <summary>
    /// Establish the actions of each UI element.
    /// </summary>
    public override void establishActions()
    {
      onConsole?.Invoke($"{UIX}[{_type}] establishActions {_isList}");

      _thermostat?.establishActions();

      _modes?.establishActions(true);
      _fanModes?.establishActions(true);
      _swing?.establishActions(true);
      _smart?.establishActions(true);
      _sync?.establishActions(false, true);
    }

    /// <summary>
    /// Establish the events of each UI element.
    /// </summary>
    public override void establishEvents()
    {
      onConsole?.Invoke($"{UIX}{_type}] establishEvents");

      _thermostat?.establishEvents();
      _modes?.establishEvents();
      _fanModes?.establishEvents();
      _swing?.establishEvents();
      _smart?.establishEvents();
      _sync?.establishEvents(false, false, true);

      // Set only after every child has established its events.
      _hasEvents = true;
    }

    /// <summary>
    /// Create the associated R-M XML for the Advanced UI for the SIMPL interface
    /// </summary>
    /// <param name="indent">The amount of white space to add to the left of the XML</param>
    /// <returns>the R-M XML to be incorporated into the SIMPL UI interface lists</returns>
    public override string createUI(int indent)
    {
      onConsole?.Invoke($"{UIX}{_type}] createUI {indent}  {_device.hasAuto}");

      // In C#, concatenating a null string adds nothing, so hidden elements contribute no XML. The
      // button group begin and end markers are still always emitted, even when both dropdowns in a
      // group are hidden.
      return _thermostat?.createUI(indent)
      + CPLLCSDKUIX.uiButtonGroupBegin(indent)
      + _modes?.createUI(indent + 3)
      + _fanModes?.createUI(indent + 3)
      + CPLLCSDKUIX.uiButtonGroupEnd(indent)
      + CPLLCSDKUIX.uiButtonGroupBegin(indent)
      + _swing?.createUI(indent + 3)
      + _smart?.createUI(indent + 3)
      + CPLLCSDKUIX.uiButtonGroupEnd(indent)
      + _sync?.createUI(indent, true, true);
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

      _thermostat?.initializeUI();
      _modes?.initializeUI();
      _fanModes?.initializeUI();
      _swing?.initializeUI();
      _smart?.initializeUI();
      _sync?.initializeUI("^Sync", "icRepeat");

      // Set after all children so that updateUI knows initialization is complete.
      _isInitialized = true;
    }

    /// <summary>
    /// Update the Device values.
    /// </summary>
    public override void updateDeviceValues()
    {
      onConsole?.Invoke($"{UIX}[{_type}] updateDeviceValues");

      _thermostat?.updateDeviceValues();
      _modes?.updateDeviceValues(_localDevice.currentMode);
      _fanModes?.updateDeviceValues(_localDevice.currentFanMode);
      _swing?.updateDeviceValues(_localDevice.currentSwing);
      _smart?.updateDeviceValues(_localDevice.currentSmart);
    }

    /// <summary>
    /// Update the UI
    /// 
    /// Since going enabled or disabled or making invisible is a really big ask of this
    /// code to manage in addition to standard use, it has been broken into distinct UI
    /// Functions.
    /// 
    /// This function is intended to be used for default operation of the UI.
    /// 
    /// Just using true and false for the settings due to complexities made it much, much easier
    /// to implement at least for the first time.  And it works better for parameters as documentation.
    /// </summary>
    public override void updateUI(bool visible = true, bool enabled = true)
    {
      onConsole?.Invoke($"{UIX}[{_type}] updateUI");

      // updateUI can run before initializeUI, in which case it initializes first.
      if (!_isInitialized)
      {
        //THIS IS A BAD DAY
        initializeUI();
      }

      // ----------------------------------------------------------------------------------------------
      // ALL Properties are deferred Internally to Stop Page Jumping and BULK Transmit
      // ----------------------------------------------------------------------------------------------
      using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
      {
        // Leaving the using block ends the batch, including when a child update throws.
        _thermostat?.updateUI();

        _modes?.updateUI();
        _fanModes?.updateUI();
        _swing?.updateUI();
        _smart?.updateUI();

        _sync?.updateUI();
      }
    }
    //-----------------------------------------------
  }
}
