/*
 * Presents one QMotion shade group as a gateway extension tile. The constructor copies the group's
 * ID and name, hooks the platform's debug, licence and error callbacks, and declares the screen,
 * click and property entries. Tile commands (DoCommand), writes to the level slider
 * (SetDriverPropertyValue) and programmable operations all call the QMotion device's group
 * methods. After each call, onUpdate republishes the group level and the matching programmable
 * event is raised. Connect has to run before anything is shown, because onUpdate writes nothing
 * while _initializing or an error is set.
 */
using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.QMotion.Platform.Extensions
{
    public class QMotionGroupExtension:SOLNOTECGatewayExtension
    {
        private QMotionGroup _group { get; set; }
        private SOLNOTEC.Devices.QMotion _device { get; set; }

        private Boolean _isOpened { get; set; } = false;

        /// <summary>
        /// The group object is kept and read later: Toggle reads its isOpened flag and onUpdate
        /// reads its Level. Because the platform's onError is one delegate that each extension adds
        /// itself to, every extension receives each platform error.
        /// </summary>
        public QMotionGroupExtension(IPlatform platform, SOLNOTEC.Devices.QMotion device, QMotionGroup group)
        {
            ID = group.ID;
            Name = group.Name;
            Desc = "QMotion Shade";
            Manuf = "QMotion";
            Model = "QMotion Shade";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = platform;
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            _platform.onError += onErrorMessage;
            Extension = "Group";
            Linked = false;
            _device = device;
            _group = group;
            establishAttributes();
            establishProperties();
        }

        private void establishAttributes()
        {
            establishAttributesScreen(false, true);
            establishAttributesClick(true);

            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();

            // level is a Short ranged 0 to 100 in steps of 1. SetDriverPropertyValue routes writes
            // to it into GroupMove, and onUpdate writes the group's Level back into it.
            _properties["level"] = CreateProperty<short>(
                new PropertyDefinition("level", "", DevicePropertyType.Short, 0, 100, 1));

            // Percent holds the string formatted in onUpdate; for example, a group level of 35
            // gives ^Percent|35.
            _properties["Percent"] = CreateProperty<string>(
                new PropertyDefinition("Percent", "", DevicePropertyType.ObjectString));
        }

        /// <summary>
        /// Logs the command and its first parameter (empty when there is none) and refuses with an
        /// error result when unlicensed. Otherwise it returns Success for any command, including
        /// unmatched ones and ones whose action threw, since exceptions only go to onException.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole?.Invoke(Extension + " Extension DoCommand C:" + command + " P:" + ((parameters.Length > 0) ? parameters[0] : ""));
            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            try {
                switch(command) {
                    case "toggle": GroupToggle(); break;
                    case "open": GroupOpen(); break;
                    case "stop": GroupStop(); break;
                    case "close": GroupClose(); break;
                }
            } catch (Exception e) { onException?.Invoke($"{Extension} Extension DoCommand", e); }
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// A write to level arrives as a generic T, is converted with Convert.ToInt16 and is
        /// widened to GroupMove's Int32. Any other key is ignored but still reports Success.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole.Invoke(string.Format("SDPV {0}:{1}", propertyKey, value));
            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            switch (propertyKey)
            {
                case "level": GroupMove(Convert.ToInt16(value)); break;
            };
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("Group Toggle")]
        public void GroupToggle()
        {
            // Chooses the action by the group object's own isOpened flag, not by this extension's
            // _isOpened field.
            if (_group.isOpened) GroupClose(); else GroupOpen();
        }

        [ProgrammableOperation("Group Open")]
        public void GroupOpen()
        {
            onConsole.Invoke(string.Format("Group Open L:{0}", _isLicensed));
            if (!_isLicensed) return;
            // Each action calls the device first, then refreshes the tile, then raises its event.
            // If the device call throws, the refresh and the event are both skipped; when the call
            // came through DoCommand, the exception is caught there.
            _device.openGroup(_group);
            onUpdate();
            GroupIsOpened?.Invoke();
        }

        [ProgrammableOperation("Group Stop")]
        public void GroupStop()
        {
            onConsole.Invoke(string.Format("Group Stop L:{0}", _isLicensed));
            _device.stopGroup(_group);
            onUpdate();
            GroupIsStopped?.Invoke();
        }

        [ProgrammableOperation("Group Close")]
        public void GroupClose()
        {
            onConsole.Invoke(string.Format("Group Close L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _device.closeGroup(_group);
            onUpdate();
            GroupIsClosed?.Invoke();
        }

        [ProgrammableOperation("Group Move")]
        public void GroupMove(
            [Display("Percentage")]
            [Unit(Unit.Percent)]
            [Default(50)]
            [Min(0)]
            [Max(100)]
            Int32 percentage)
        {
            onConsole.Invoke(string.Format("Group Move L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _device.moveGroup(_group, percentage);
            onUpdate();
            // The event is chosen from the requested value alone: 0 raises Group Opened, and any
            // other value, such as 40 or 100, raises Group Closed.
            if (percentage == 0) GroupIsOpened?.Invoke(); else GroupIsClosed?.Invoke();
        }

        [ProgrammableEvent("Group Opened")]
        public event Action GroupIsOpened;

        [ProgrammableEvent("Group Closed")]
        public event Action GroupIsClosed;

        [ProgrammableEvent("Group Stopped")]
        public event Action GroupIsStopped;

        public override void Connect()
        {
            onConsole?.Invoke(Extension + " Extension Connect " + _group.Name);
            try {
                // The flags are set before statusGroup and onUpdate so that onUpdate's guard lets
                // the property writes through. onUpdate therefore reads _group.Level after
                // statusGroup has run.
                Connected = true;
                _initializing = false;
                _isInitialized = true;
                _device.statusGroup(_group);
                onUpdate();
            } catch (Exception e) { onException?.Invoke(Extension + " Extension Connect", e); }
        }

        public override void Disconnect()
        {
            onConsole?.Invoke(Extension + " Extension Disconnect");
            base.Disconnect();
        }

        public override void Dispose()
        {
            onConsole?.Invoke(Extension + " Extension Dispose");
            // The platform's onDisconnect callback receives this extension before base.Dispose
            // runs.
            onDisconnect?.Invoke(this);
            base.Dispose();
        }

        private void onErrorMessage(string message)
        {
            // Adapts the platform's one-argument onError to the base class's three-argument
            // onError, passing the red button icon and true.
            onError(message, "icRemoteButtonRed", true);
        }

        protected override void onUpdate()
        {
            onConsole?.Invoke(string.Format("{0} Extension onUpdate {1} {2}", Extension, _initializing, _hasError));
            // Returns without touching any property while initializing or in error. Otherwise
            // mainIcon is the closed-shade icon whatever the level, and Commit follows all the
            // writes.
            if (_initializing || _hasError) return;

            _properties["mainIcon"].Value = "icShadesClosed";
            _properties["secIcon"].Value = "";
            _properties["mainStatus"].Value = Name;

            var percent = String.Format("^Percent|{0}", _group.Level);
            onConsole?.Invoke("Percent: " + percent);
            _properties["Percent"].Value = percent;
            _properties["level"].Value = (short)_group.Level;

            Commit();
        }
    }
}
