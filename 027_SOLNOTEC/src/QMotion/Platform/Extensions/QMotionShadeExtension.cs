/*
 * Presents one QMotion shade as a gateway extension tile. The constructor copies the shade's ID
 * and name, hooks the platform's debug, licence and error callbacks, and declares the screen,
 * click and property entries. Tile commands, writes to the level slider and programmable
 * operations call the QMotion device's shade methods. onUpdate then republishes the shade's Level
 * and an Opened, Closed or Stopped event is raised. Connect has to run first, because onUpdate
 * writes nothing while _initializing or an error is set.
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
    public class QMotionShadeExtension:SOLNOTECGatewayExtension
    {
        private QMotionDevice _shade { get; set; }
        private SOLNOTEC.Devices.QMotion _device { get; set; }
        private Boolean _isOpened { get; set; } = false;
        /// <summary>
        /// The shade object is kept and read later: Toggle reads its isOpened flag and onUpdate
        /// reads its Level. Each shade extension adds its own handler to the platform's shared
        /// onError delegate.
        /// </summary>
        public QMotionShadeExtension(IPlatform platform, SOLNOTEC.Devices.QMotion device, QMotionDevice shade)
        {
            ID = shade.ID;
            Name = shade.Name;
            Desc = "QMotion Shade";
            Manuf = "QMotion";
            Model = "QMotion Shade";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = platform;
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            _platform.onError += onErrorMessage;
            Extension = "Shade";
            Linked = false;
            _device = device;
            _shade = shade;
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

            // level is a Short from 0 to 100 in steps of 1. Writes to it go to ShadeMove, and
            // onUpdate fills it from the shade's Level.
            _properties["level"] = CreateProperty<short>(
                new PropertyDefinition("level", "", DevicePropertyType.Short, 0, 100, 1));

            // Filled in onUpdate with a formatted string; for example, a shade level of 70 gives
            // ^Percent|70.
            _properties["Percent"] = CreateProperty<string>(
                new PropertyDefinition("Percent", "", DevicePropertyType.ObjectString));
        }

        /// <summary>
        /// Refuses with an error result when unlicensed. Otherwise it reports Success for any
        /// command, matched or not, and even when the action threw, because exceptions are only
        /// passed to onException.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole?.Invoke(Extension + " Extension DoCommand C:" + command + " P:" + ((parameters.Length > 0) ? parameters[0] : ""));
            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            try {
                switch(command) {
                    case "toggle": ShadeToggle(); break;
                    case "open": ShadeOpen(); break;
                    case "stop": ShadeStop(); break;
                    case "close": ShadeClose(); break;
                }
            } catch (Exception e) { onException?.Invoke($"{Extension} Extension DoCommand", e); }
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Converts the incoming value with Convert.ToInt16 before passing it to ShadeMove as an
        /// Int32. Keys other than level are ignored yet still return Success.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole.Invoke(string.Format("SDPV {0}:{1}", propertyKey, value));
            if (!_isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");
            switch (propertyKey)
            {
                case "level": ShadeMove(Convert.ToInt16(value)); break;
            };
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("Shades Toggle")]
        public void ShadeToggle()
        {
            // Decides by the shade object's isOpened flag, not by this extension's _isOpened
            // field.
            if (_shade.isOpened) ShadeClose(); else ShadeOpen();
        }

        [ProgrammableOperation("Shades Open")]
        public void ShadeOpen()
        {
            onConsole.Invoke(string.Format("Open L:{0}", _isLicensed));
            if (!_isLicensed) return;
            // The device call comes before onUpdate and the event. If it throws, neither the
            // refresh nor ShadesAreOpened happens.
            _device.openShade(_shade);
            onUpdate();
            ShadesAreOpened?.Invoke();
        }

        [ProgrammableOperation("Shades Stop")]
        public void ShadeStop()
        {
            onConsole.Invoke(string.Format("Shade Stop L:{0}", _isLicensed));
            // Unlike open, close and move, a stop is followed by statusShade, so onUpdate reads
            // the shade's Level only after that status call.
            _device.stopShade(_shade);
            _device.statusShade(_shade);
            onUpdate();
            ShadesAreStopped?.Invoke();
        }

        [ProgrammableOperation("Shades Close")]
        public void ShadeClose()
        {
            onConsole.Invoke(string.Format("ShadeClose L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _device.closeShade(_shade);
            onUpdate();
            ShadesAreClosed?.Invoke();
        }

        [ProgrammableOperation("Shades Move")]
        public void ShadeMove(
            [Display("Percentage")]
            [Unit(Unit.Percent)]
            [Default(50)]
            [Min(0)]
            [Max(100)]
            Int32 percentage)
        {
            onConsole.Invoke(string.Format("ShadeMove L:{0}", _isLicensed));
            if (!_isLicensed) return;
            _device.moveShade(_shade, percentage);
            onUpdate();
            // Only a request of 0 raises Shades Opened; any other value, such as 25 or 100, raises
            // Shades Closed.
            if (percentage == 0) ShadesAreOpened?.Invoke(); else ShadesAreClosed?.Invoke();
        }

        [ProgrammableEvent("Shades Opened")]
        public event Action ShadesAreOpened;

        [ProgrammableEvent("Shades Closed")]
        public event Action ShadesAreClosed;

        [ProgrammableEvent("Shades Stopped")]
        public event Action ShadesAreStopped;

        public override void Connect()
        {
            onConsole?.Invoke(Extension + " Extension Connect " + _shade.Name);
            try {
                // Clearing _initializing before statusShade and onUpdate lets onUpdate's guard
                // pass, so the first refresh shows the level read after statusShade.
                Connected = true;
                _initializing = false;
                _isInitialized = true;
                _device.statusShade(_shade);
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
            // Hands this extension to the platform's onDisconnect callback before base.Dispose
            // runs.
            onDisconnect?.Invoke(this);
            base.Dispose();
        }

        private void onErrorMessage(string message)
        {
            // Adapts the platform's single-string error to the base onError with the red button
            // icon and true.
            onError(message, "icRemoteButtonRed", true);
        }

        protected override void onUpdate()
        {
            onConsole?.Invoke(string.Format("{0} Extension onUpdate {1} {2}", Extension, _initializing, _hasError));
            // Skipped while initializing or in error. Otherwise mainIcon stays the closed-shade
            // icon at every level, and Commit follows the property writes.
            if (_initializing || _hasError) return;

            _properties["mainIcon"].Value = "icShadesClosed";
            _properties["secIcon"].Value = "";
            _properties["mainStatus"].Value = Name;

            var percent = String.Format("^Percent|{0}", _shade.Level);
            onConsole?.Invoke("Percent: " + percent);
            _properties["Percent"].Value = percent;
            _properties["level"].Value = (short)_shade.Level;

            Commit();
        }
    }
}
