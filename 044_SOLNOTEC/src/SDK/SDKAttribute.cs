/*
 * Defines the shared contracts for the driver's extension classes. These are attribute and
 * property wrappers looked up by name, and an owner interface holding arguments, configuration,
 * logging, transport and string-keyed dictionaries of attributes, properties, type definitions,
 * events and actions. A device-extension interface declares the establish and update steps.
 * SOLNOTECCons supplies the string keys used for those entries, UI fields, saved values and
 * connection parameters. PropertyTypes tags the value type an attribute carries. The interfaces
 * fix member names and signatures only; storage and call order belong to the implementing classes.
 */
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.ReflectedAttributes;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SOLNOTEC.SDK
{
    #region Program Device Attribute/Property Helper Classes

    #region Attribute classes

    /// <summary>
    /// This non-generic form carries Name, Changed and a PropertyTypes tag, so attributes of
    /// different value types can share one Dictionary&lt;string, ICPLLCAttribute&gt;. The typed
    /// value is declared on ICPLLCAttribute&lt;T&gt;, which does not inherit from this interface.
    /// </summary>
    public interface ICPLLCAttribute
    {
        string Name { get; set; }
        bool Changed { get; set; }
        PropertyTypes Type { get; set; }
    }
    /// <summary>
    /// Holds both Value and Original next to Changed, so an implementer can compare a new value
    /// with the one it started from. The interface itself does not tie Changed to that comparison.
    /// </summary>
    public interface ICPLLCAttribute<T>
    {
        T Value { get; set; }
        T Original { get; set; }
        bool Changed { get; set; }
    }
    #endregion

    #region Property classes

    /// <summary>
    /// Value is typed as object here, so reading it out of the owner's Properties dictionary needs
    /// a cast. The typed Value is declared separately on ICPLLCProperty&lt;T&gt;, which does not
    /// inherit from this interface.
    /// </summary>
    public interface ICPLLCProperty
    {
        string Name { get; set; }
        object Value { get; set; }
        void Remove();
    }

    public interface ICPLLCProperty<T>
    {
        T Value { get; set; }
    }
    #endregion

    #region Support classes
    /// <summary>
    /// Values containing a colon, such as "onlineIndicator:isOnline" or "light:isOn", use the same
    /// prefix:name form as the EntityDataType ids in Definitions. The bare values are plain field,
    /// action or event names.
    /// </summary>
    public static class SOLNOTECCons // can define fixed values to use as constants
    {
        #region Attribute names

        public const string cIsOnline = "onlineIndicator:isOnline";
        public const string cIsReady = "readyIndicator:isReady";
        public const string cValue = "value";
        public const string cPropertyUI = "extension:uiDefinition";

        public const string cMainIcon = "mainIcon";
        public const string cSecIcon = "secIcon";
        public const string cMainTitle = "mainTitle";
        public const string cMainStatus = "mainStatus";
        public const string cControls = "controls";
        public const string cPress = "cpress";
        public const string cPincode = "pinCode";
        public const string cKeypad = "keypad";
        public const string cPin = "pin";
        /// <summary>
        /// cSave and caSave hold the same string "save", and cpVisibleAuto and caUiAuto further
        /// down both hold "auto". A lookup keyed by these strings cannot tell such pairs apart if
        /// they share one dictionary.
        /// </summary>
        public const string cSave = "save";

        public const string cPollingSeconds = "pollingSeconds";

        public const string caChange = "change";
        public const string caCheck = "check";
        public const string caCancel = "cancel";
        public const string caSave = "save";
        public const string caKeypress = "keypress";

        public const string ceEnabled = "enableThis";
        public const string ceDisabled = "disableThis";
        public const string cePinUnlocked = "pinUnlocked";
        public const string cePinLocked = "pinLocked";

        public const string caEnabled = "enabled";
        public const string caDisable = "disabled";

        /// <summary>
        /// These bare UI values ("open", "close", "toggle", "stop") differ from the device action
        /// values below ("deviceOpen" and so on) and from the "entry:open" style ids in the Entry
        /// region.
        /// </summary>
        public const string caUiOpen = "open";
        public const string caUiClose = "close";
        public const string caUiToggle = "toggle";
        public const string caUiStop = "stop";

        public const string caOpen = "deviceOpen";
        public const string caClose = "deviceClose";
        public const string caToggle = "deviceToggle";
        public const string caStop = "deviceStop";

        public const string cpIconClose = "icClose";
        public const string cpIconOpen = "icOpen";
        public const string cpIconStop = "icStop";
        public const string cpLabelClose = "labelClose";
        public const string cpLabelOpen = "labelOpen";
        public const string cpLabelStop = "labelStop";
        public const string cpVisibleClose = "cclose";
        public const string cpVisibleOpen = "copen";
        public const string cpVisibleStop = "cstop";
        public const string cpEnableClose = "off";
        public const string cpEnableOpen = "on";
        public const string cpEnableStop = "moving";

        public const string cpSetPosition = "setPosition";
        public const string cpSetTiltPosition = "setTiltPosition";
        public const string cpSetPositionRange = "setPositionRange";
        public const string cpVisiblePosition = "hasPosition";
        public const string cpVisibleTiltOn = "hasTiltOpen";
        public const string cpVisibleTiltStop = "hasTiltStop";
        public const string cpVisibleTiltOff = "hasTiltClose";
        public const string cpVisibleTiltPosition = "hasTiltPosition";

        public const string caFeedbackOpen = "feedbackOpened";
        public const string caFeedbackClose = "feedbackClosed";

        /// <summary>
        /// ceClosed ("closed") and ceStop ("stopped") are unrelated to ceClose ("entry:close") in
        /// the Entry region despite the similar names. Check the value, not the name, when choosing
        /// one.
        /// </summary>
        public const string ceOpened = "opened";
        public const string ceOpening = "opening";
        public const string ceClosing = "closing";
        public const string ceClosed = "closed";
        public const string ceStop = "stopped";

        public const string cUiHome = "uiHome";
        public const string cUiRoom = "uiRoom";
        public const string cUiClick = "uiClick";
        public const string cUiFeedback = "uiFeedback";
        public const string cUiTile = "uiTile";
        public const string cUiPolling = "uiPolling";

        public const string cUiAuto = "uiAutoEnabled";
        public const string cUiAutoSeconds = "uiAutoSeconds";

        public const string cUiStop = "uiStopEnabled";

        public const string cUiOpeningTime = "uiTimeOpening";
        public const string cUiClosingTime = "uiTimeClosing";

        public const string cUiControlsTitle = "uiControlsTitle";
        public const string cUiCloseIcon = "uiCloseIcon";
        public const string cUiCloseText = "uiCloseText";
        public const string cUiCloseFeedback = "uiCloseFeedback";
        public const string cUiOpenIcon = "uiOpenIcon";
        public const string cUiOpenText = "uiOpenText";
        public const string cUiOpenFeedback = "uiOpenFeedback";
        public const string cUiStopIcon = "uiStopIcon";
        public const string cUiStopText = "uiStopText";
        public const string cUiStopFeedback = "uiStopFeedback";

        public const string ciInitialPin = "uiInitialPin";
        public const string ciPinSeconds = "uiPinSeconds";

        public const string cLicenseKey = "licenseKey";

        public const string cLMOB = "LMOB";
        public const string csSOLNOTEC = "SOLNOTEC";

        public const string csTCP = "TCP";          // protocol
        public const string csSerial = "Serial";    // protocol


        /// <summary>
        /// The underscore-wrapped parameter names are distinct strings from cUsername and cPassword
        /// below, so the two credential key sets cannot be swapped for each other.
        /// </summary>
        public const string ciHost = "_Host_";  // ip address parameter name
        public const string ciPort = "_Port_";  // port parameter name
        public const string ciUsername = "_Username_"; // username parameter name
        public const string ciPassword = "_Password_"; // password parameter name

        public const string ciChannel = "_ChannelId_"; // Channel parameter name
        public const string ciProtocol = "_Protocol_";  // protocol parameter name
        public const string ciBaudRate = "_BaudRate_";  // rate parameter name
        public const string ciDataBits = "_DataBits_";  // bits parameter name
        public const string ciStopBits = "_StopBits_";  // bits parameter name
        public const string ciParity = "_Parity_";      // parity parameter name
        public const string ciHW = "_HardwareHandshake_";       // handshake parameter name
        public const string ciSW = "_SoftwareHandshake_";     // handshake parameter name

        public const string cUsername = "Username";
        public const string cPassword = "Password";

        /// <summary>
        /// The saved keys are different strings from the live names they sit beside. For example,
        /// csPinCode is "savedPincode" while cPincode is "pinCode", so stored and displayed values
        /// never collide.
        /// </summary>
        public const string csEnabled = "savedEnabled"; 
        public const string csPinCode = "savedPincode";
        public const string csState = "savedState";
        public const string csAutoClose = "savedAutoClose";

        public const string cpRange = "autoRange";
        public const string cpAutoClose = "autoClose";
        public const string caSetAutoClose = "setAutoClose";
        public const string cpVisibleAuto = "auto";
        public const string cpLabelUnits = "units";
        public const string cpAutoOff = "autoOff";
        public const string caAutoClose = "closeAuto";
        public const string caUiAuto = "auto";
        public const string caMinutes = "Minutes";
        public const string caSeconds = "Seconds";

        public const string cpSpeedRange = "speedRange";
        public const string cpSpeedLevel = "speedLevel";
        public const string caSetSpeedLevel = "setSpeedLevel";
        public const string caSpeedLevel = "levelSpeed";
        public const string cpVisibleSpeed = "speed";
        public const string caSpeed = "Speed";

        public const string cLMRequired = "LMRQ";
        #endregion

        #region Light Properties
        /// <summary>
        /// Light keys come in two forms: bare field names such as "level" or "hue", and prefixed
        /// ids such as "lightDimmer:level" or "lightColor:hue". The same field can appear in both,
        /// as with clHue and clHueLight.
        /// </summary>
        public const string clColorMode = "lightTunable:mode";
        public const string clSetLevels = "lightTunable:setLevels";
        public const string clLevel = "level";
        public const string clLevelRange = "levelRange";
        public const string clHue = "hue";
        public const string clHueLight = "lightColor:hue";
        public const string clHueRange = "lightColor:hueRange";
        public const string clHueSet = "lightColor:setHue";
        public const string clSat = "saturation";
        public const string clSatLight = "lightColor:saturation";
        public const string clSatRange = "lightColor:saturationRange";
        public const string clSatSet = "lightColor:setSaturation";
        public const string clInt = "intensity";
        public const string clIntRange = "intensityRange";

        public const string clLDLevel = "lightDimmer:level";
        public const string clLDSet = "lightDimmer:setLevel";
        public const string clLDRange = "lightDimmer:levelRange";
        public const string clLDRaise = "lightDimmer:raise";
        public const string clLDLower = "lightDimmer:lower";

        public const string clTemp = "colorTemperature";
        public const string clTempRange = "lightColorTemperature:range";
        public const string clEmTemp = "emulatedColorTemperature";
        public const string clEmTempRange = "lightEmulatedColorTemperature:range";
        public const string clEMLevel = "lightEmulatedColorTemperature:level";
        public const string clEMLevelSet = "lightEmulatedColorTemperature:setLevel";
        public const string clEMLevelRaise = "lightEmulatedColorTemperature:raise";
        public const string clEMLevelLower = "lightEmulatedColorTemperature:lower";

        public const string clTransitionTime = "transitionTime";
        public const string clWarmDimMode = "warmDimMode";
        public const string clKelvin = "Kelvin";
        public const string clMilliseconds = "Milliseconds";
        public const string clAction = "action";

        public const string clIsOn = "light:isOn";
        public const string clOn = "light:on";
        public const string clOff = "light:off";
        public const string clHigh = "high";
        public const string clLow = "low";

        public const string clEnumTuningMode = "lightTunable:TuningMode";

        #endregion

        #region Entry Properties
        
        /// <summary>
        /// These action and attribute ids differ only in case from the enum type ids below:
        /// "entry:state" against "entry:State", and "entry:error" against "entry:Error". Using the
        /// wrong constant yields a different string.
        /// </summary>
        public const string ceOpen = "entry:open";
        public const string ceClose = "entry:close";
        public const string ceToggle = "entry:toggle";
        public const string ceHoldOpen = "entry:holdOpen";
        public const string ceState = "entry:state";
        public const string ceError = "entry:error";

        /// <summary>
        /// These values equal the EntityDataType ids on Definitions.EntryState and
        /// Definitions.EntryError. Renaming either side breaks the match between them.
        /// </summary>
        public const string ceEnumState = "entry:State";
        public const string ceEnumError = "entry:Error";

        #endregion
    }

    /// <summary>
    /// The licenseStateChanged(bool) signature also appears on ICPLLCOwner, so a class implementing
    /// both interfaces fulfils it with one method.
    /// </summary>
    public interface ICPLLCDevice
    {
        void Link();
        void licenseStateChanged(bool state);
    }

    public interface ICPLLCDeviceExtension
    {
        /// <summary>
        /// Takes the same ApplyConfigurationItemValuesFunc delegate type that
        /// ICPLLCOwner.endExtension receives, so a configuration callback can be handed from one to
        /// the other unchanged.
        /// </summary>
        void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void establishProperties();
        void establishActions();
        void establishEvents();
        void handleInitialization();
        void updateUIInitialize();
        void updateUI();
    }

    /// <summary>
    /// Every member has a setter, including the five dictionaries, so any holder of the reference
    /// can change a flag or swap a whole collection. Every dictionary is keyed by string, which is
    /// where the SOLNOTECCons values are used.
    /// </summary>
    public interface ICPLLCOwner // common parts shared by all extension instances
    {
        bool isTesting { get; set; }
        bool isLicensed { get; set; }
        bool isInitialized { get; set; }
        bool initializing { get; set; }
        CPLLCIO nd { get; set; }
        bool isEnabled { get; set; }
        DriverControllerCreationArgs Args { get; set; }
        DriverImplementationResources Resources { get; set; }
        DataDrivenConfigurationController ConfigurationController { get; set; }
        DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
        ReflectedAttributeDriverEntity Entity { get; set; }
        Extension.CPLLCSDKExtensionBase Base { get; set; }
        IComponentLogger Logger { get; set; }
        DriverEntityTransportTxChannel Transport { get; set; }
        Dictionary<string, ICPLLCAttribute> Attributes { get; set; }
        Dictionary<string, ICPLLCProperty> Properties { get; set; }
        Dictionary<string, ICPLLCTypeDefinition> TypeDefinitions { get; set; }
        Dictionary<string, SOLNOTECEvent> Events { get; set; }
        Dictionary<string, SOLNOTECAction> Actions { get; set; }
        Dictionary<string, string> eDict { get; set; }
        void beginExtension();
        void standardPromptsExtension();
        void pollingExtension();
        void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        /// <summary>
        /// The item argument is optional on beginProperties, beginActions and beginEvents, so
        /// callers may omit it.
        /// </summary>
        void beginProperties(System.String item = "");
        void beginActions(String item = "");
        /// <summary>
        /// isRelay defaults to true here and in establishActionsAutoClose, so a caller must pass
        /// false explicitly to get the other behaviour.
        /// </summary>
        void establishActionsOnOffToggle(bool isRelay = true);
        void establishActionsStop();
        void establishActionsFeedback();
        void establishActionsAutoClose(bool isRelay = true);
        void establishActionsSpeed();
        void beginEvents(String item = "");
        void establishEventsOnOff();
        void toggleEvent();
        void toggleEventClosed();
        void toggleEventOpened();
        void establishEventsOpenCloseStop();
        void stateEvent();
        void stateEventClosed();
        void stateEventClosing();
        void stateEventOpening();
        void stateEventOpened();
        void initializeUISettings();
        void updatePropertiesAutoClose();
        void updateTransition();
        void updateState();
        bool initializeHasAuto();
        bool initializeFeedbackOnly();
        void startPolling();
        void stopPolling();
        void checkForAutoClose();
        void handleTransitionExpired();
        void cancelAutoTimer();
        bool checkForTransition(bool direction);
        void licenseStateChanged(bool state);
        void extensionLink();
        /// <summary>
        /// Rx is the only queue the owner exposes, and like the other members it can be replaced
        /// through its setter.
        /// </summary>
        Support.PCQueue<Extension.toggle> Rx { get; set; }
    }

    /// <summary>
    /// Unknown comes first, so an unset tag reads as Unknown. CommandFunction, EntryState and
    /// EntryError share names with the entity enums in Definitions. The two range entries name the
    /// DriverEntityValueRange and DriverEntityValueRelativeRange types.
    /// </summary>
    public enum PropertyTypes
    {
        Unknown,
        String,
        Double,
        Int16,
        Int32,
        Int64,
        Boolean,
        DriverEntityValueRange,
        DriverEntityValueRelativeRange,
        List,
        CommandFunction,
        LightTunableTuningMode,
        EntryState,
        EntryError,
    }

    public delegate void sendNothing();
    public delegate void sendString(String message);
    public delegate void sendException(String area, Exception ex);
    public delegate void sendBool(Boolean state);
    /// <summary>
    /// params lets callers pass any number of arguments, which arrive as one object array. A call
    /// with no arguments delivers an empty array, while an explicit null delivers a null array.
    /// </summary>
    public delegate void ParamsAction(params object[] arguments);
    #endregion
    #endregion Program Device Attribute/Property Helper Classes
}
