/*
 * Exposes an eight-outlet power distribution unit as an extension device whose outlets can be
 * switched from tiles, properties and programmable operations. The constructor registers the user
 * attributes and the per-outlet properties, and onStrings stores the connection settings as they
 * arrive. Connect starts a background thread that wires the iBootPDU events to this class, links
 * it with the stored address and credentials, and requests a refresh. Each update copies outlet
 * state, name and display flag into the T, N and V properties and compares the new state with
 * _lastStates to raise the matching On or Off event.
 */
namespace SOLNOTEC.Extensions
{
    using Crestron.RAD.DeviceTypes.ExtensionDevice;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Crestron.RAD.Common.Attributes.Programming;
    using Crestron.RAD.Common.Interfaces.ExtensionDevice;
    using SOLNOTEC.Device;
    using Crestron.RAD.Common.Enums;

    /// <summary>
    /// Represents a Dataprobe extension device.
    /// </summary>
    public class DataprobeExtension : 
        SOLNOTECExtensionCloud
    {
        private const string en = @"Dataprobe";
        private const string ei = "dp";
        private const bool et = false;

        /// <summary>
        /// Created once per extension and used for every outlet action, so the event handlers
        /// attached in spinUp stay with this one instance.
        /// </summary>
        private iBootPDU _device { get; set; } = new iBootPDU();

        private const string cFilter = "Specifies which outlets are to be displayed.  If left blank all outlets will be displayed. To specify an outlet(s) comma seperate the outlet number (1,2)";
        private const string cIP = "IP Address of the Dataprobe iBootPDU8 device";
        private const string cUsername = "Username required to login into the Dataprobe iBootPDU8";
        private const string cPassword = "Password required to login into the Dataprobe iBootPDU8";

        /// <summary>
        /// The constants are passed to the base constructor in the order ei, en, et, and any
        /// exception during setup goes to onException instead of escaping the constructor.
        /// </summary>
        public DataprobeExtension() : base(ei,en ,et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception e) { onException("Constructor",e); }
        }

        private void establishAttributes()
        {
            establishAttributesLicense("https://drivers.example/product/dataprobe-iboot-pdu8/");
            establishAttributesScreen(false,true);

            // The filter attribute defaults to an empty string; the address, username and password
            // defaults come from _fillIns.getParameter with "", "admin" and "admin" as the second
            // arguments.
            AddUserAttribute(UserAttributeType.String, "filterOutlets", "Outlet(s) Display Filter", cFilter, true, UserAttributeRequiredForConnectionType.Connected, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.String, "ipAddress", "IP Address", cIP, true, UserAttributeRequiredForConnectionType.Connected, UserAttributeDataType.String, _fillIns.getParameter("ip","")) ;
            AddUserAttribute(UserAttributeType.String, "ipUsername", "Username", cUsername, true, UserAttributeRequiredForConnectionType.Connected, UserAttributeDataType.String, _fillIns.getParameter("username","admin")) ;
            AddUserAttribute(UserAttributeType.String, "ipPassword", "Password", cPassword, true, UserAttributeRequiredForConnectionType.Connected, UserAttributeDataType.String, _fillIns.getParameter("password","admin")) ;

            _onClick = false;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
    
            // Creates three properties per outlet with a two-digit suffix, so i = 3 gives the keys
            // T03, N03 and V03; onUpdate, onClear and SetDriverPropertyValue rely on these exact
            // keys for outlets 1 to 8.
            for( int i = 1; i <= 8; i++ )
            {
                _properties[$"T{i:00}"] = CreateProperty<bool>(new PropertyDefinition($"T{i:00}", "", DevicePropertyType.Boolean));
                _properties[$"N{i:00}"] = CreateProperty<string>(new PropertyDefinition($"N{i:00}", "", DevicePropertyType.String));
                _properties[$"V{i:00}"] = CreateProperty<bool>(new PropertyDefinition($"V{i:00}", "", DevicePropertyType.Boolean));
            }
            _properties["RefreshIcon"] = CreateProperty<string>(new PropertyDefinition("RefreshIcon", "", DevicePropertyType.String));
            _properties["refv"] = CreateProperty<bool>(new PropertyDefinition("refv", "", DevicePropertyType.Boolean));
        }

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand " + command);

            // The license is checked before the command is looked at, so no command runs while
            // unlicensed.
            if( !_license.isLicensed ) return new OperationResult(OperationResultCode.Error,"License Expired");

            // The command is lower-cased, so "Refresh" and "REFRESH" both match; any other command
            // does nothing and still returns Success.
            switch( command.ToLower() )
            {
                case "refresh": _device.Refresh(); break;
            }
            
            return ( new OperationResult(OperationResultCode.Success) );
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($@"SDPV	[{propertyKey}]:[{value}]");

            if( !_license.isLicensed ) return new OperationResult(OperationResultCode.Error,"License Expired");

            ( ( PropertyValue<T> )_properties[ propertyKey ] ).Value = value;

            // The stored value is committed before the outlet is switched, so the property shows
            // the requested state even before the device reports back.
            Commit();

            // Only T01 to T08 send a command, with the number from the key as the 1-based outlet;
            // all other keys are just stored and committed.
            switch (propertyKey)
            {
                case "T01": _device.setOutlet(1, Convert.ToBoolean(value)); break;
                case "T02": _device.setOutlet(2, Convert.ToBoolean(value)); break;
                case "T03": _device.setOutlet(3, Convert.ToBoolean(value)); break;
                case "T04": _device.setOutlet(4, Convert.ToBoolean(value)); break;
                case "T05": _device.setOutlet(5, Convert.ToBoolean(value)); break;
                case "T06": _device.setOutlet(6, Convert.ToBoolean(value)); break;
                case "T07": _device.setOutlet(7, Convert.ToBoolean(value)); break;
                case "T08": _device.setOutlet(8, Convert.ToBoolean(value)); break;
            }
            return (new OperationResult(OperationResultCode.Success));
        }
        
        [ProgrammableEvent("Outlet 1 Turned On")] public event Action EOutlet1On;
        [ProgrammableEvent("Outlet 1 Turned Off")] public event Action EOutlet1Off;
        [ProgrammableEvent("Outlet 2 Turned On")] public event Action EOutlet2On;
        [ProgrammableEvent("Outlet 2 Turned Off")] public event Action EOutlet2Off;
        [ProgrammableEvent("Outlet 3 Turned On")] public event Action EOutlet3On;
        [ProgrammableEvent("Outlet 3 Turned Off")] public event Action EOutlet3Off;
        [ProgrammableEvent("Outlet 4 Turned On")] public event Action EOutlet4On;
        [ProgrammableEvent("Outlet 4 Turned Off")] public event Action EOutlet4Off;
        [ProgrammableEvent("Outlet 5 Turned On")] public event Action EOutlet5On;
        [ProgrammableEvent("Outlet 5 Turned Off")] public event Action EOutlet5Off;
        [ProgrammableEvent("Outlet 6 Turned On")] public event Action EOutlet6On;
        [ProgrammableEvent("Outlet 6 Turned Off")] public event Action EOutlet6Off;
        [ProgrammableEvent("Outlet 7 Turned On")] public event Action EOutlet7On;
        [ProgrammableEvent("Outlet 7 Turned Off")] public event Action EOutlet7Off;
        [ProgrammableEvent("Outlet 8 Turned On")] public event Action EOutlet8On;
        [ProgrammableEvent("Outlet 8 Turned Off")] public event Action EOutlet8Off;

        /// <summary>
        /// Keyed by 1-based outlet number and holding the state last seen, either from a change
        /// notification or from the previous onUpdate pass.
        /// </summary>
        private readonly Dictionary<int, bool> _lastStates = new Dictionary<int, bool>();

        /// <summary>
        /// Called by the device's onOutletChanged event and by onUpdate when a state differs from
        /// _lastStates; the outlet number is 1-based, so outlet 5 reads Outlets[4], and a false
        /// state there raises EOutlet5Off.
        /// </summary>
        private void handleOutletChanged(int outlet)
        {
            onConsole($"O:{outlet} S:{_device.Outlets[outlet-1].State}");
            bool state = _device.Outlets[outlet - 1].State;
            // Recorded so that onUpdate raises no second event for a change setOutlet reported.
            _lastStates[outlet] = state;
            // A number outside 1 to 8 matches no branch and raises no event.
            if( state )
            {
                      if( outlet == 1 ) EOutlet1On?.Invoke();
                else  if( outlet == 2 ) EOutlet2On?.Invoke();
                else if( outlet == 3 ) EOutlet3On?.Invoke();
                else if( outlet == 4 ) EOutlet4On?.Invoke();
                else if( outlet == 5 ) EOutlet5On?.Invoke();
                else if( outlet == 6 ) EOutlet6On?.Invoke();
                else if( outlet == 7 ) EOutlet7On?.Invoke();
                else if( outlet == 8 ) EOutlet8On?.Invoke();
            }
            else
            {
                      if( outlet == 1 ) EOutlet1Off?.Invoke();
                else  if( outlet == 2 ) EOutlet2Off?.Invoke();
                else if( outlet == 3 ) EOutlet3Off?.Invoke();
                else if( outlet == 4 ) EOutlet4Off?.Invoke();
                else if( outlet == 5 ) EOutlet5Off?.Invoke();
                else if( outlet == 6 ) EOutlet6Off?.Invoke();
                else if( outlet == 7 ) EOutlet7Off?.Invoke();
                else if( outlet == 8 ) EOutlet8Off?.Invoke();
            }
        }
        /// <summary>
        /// Returns the outlet names in device order and supplies the selectable values for the
        /// outlet parameter of TurnOn and TurnOff.
        /// </summary>
        private List<string> Names() => _device.Outlets.Select( x => x.Name ).ToList();

        [ProgrammableOperation("Outlet On")] 
        public void TurnOn([DynamicAvailableValues(nameof(DataprobeExtension), nameof(Names), Crestron.RAD.Common.Attributes.Programming.OperationType.Set)] string outlet)
        {
            // Names are matched without regard to case and the first match wins; an unknown name
            // makes the call return without doing anything.
            int index = _device.Outlets.FindIndex( x => string.Equals(x.Name, outlet, StringComparison.OrdinalIgnoreCase) );
            if( index < 0 ) return;
            // FindIndex is 0-based while setOutlet takes 1-based outlet numbers, so the second
            // outlet is index 1 and is sent as 2.
            _device.setOutlet( index + 1, true);
        }
        [ProgrammableOperation("Outlet Off")] 
        public void TurnOff([DynamicAvailableValues(nameof(DataprobeExtension), nameof(Names), Crestron.RAD.Common.Attributes.Programming.OperationType.Set)] string outlet)
        {
            int index = _device.Outlets.FindIndex( x => string.Equals(x.Name, outlet, StringComparison.OrdinalIgnoreCase) );
            if( index < 0 ) return;
            _device.setOutlet( index + 1, false);
        }
        [ProgrammableOperation("Refresh")] public void Refresh() => _device.Refresh();

        private string _ipAddress { get; set; }
        private string _ipUsername { get; set; }
        private string _ipPassword { get; set; }
        private string _filterOutlets { get; set; }
        /// <summary>
        /// The base class sees every key first; the four connection keys are then kept here for
        /// spinUp, and each stays null until its key has been received.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key,value);
            switch( key )
            {
                case "ipAddress": _ipAddress = value; break;
                case "ipUsername": _ipUsername = value; break;
                case "ipPassword": _ipPassword = value; break;
                case "filterOutlets": _filterOutlets = value; break;
            }
        }
        public override void Connect()
        {
            onConsole($@"Connect");
            try
            {
                // Connected is set before the background work starts, so it does not mean that the
                // device link has succeeded.
                Connected = true;

                Thread thread = new Thread(spinUp);
                thread.Start();
            }
            catch (Exception e) { onException("Connect",e); }
        }

        /// <summary>
        /// Runs on its own thread after a one-second pause. All handlers are attached before Link
        /// and Refresh, so the results of the first refresh already reach onUpdate and
        /// handleOutletChanged.
        /// </summary>
        private void spinUp()
        {
            onConsole($@"spinUp");

            Thread.Sleep(1000);

            _license.Link(_licenseKey);
                
            _device.onConsole += onConsole;
            _device.onException += onException;
            _device.onBegin += onBegin;
            _device.onEnd += onEnd;
            _device.onUpdate += onUpdate;
            _device.onHTTPNotFound += handleHTTPInvalid;
            _device.onInvalidLogin += handleLoginInvalid;
            _device.onErrorEncountered += onErrorLog;
            _device.onOutletChanged += handleOutletChanged;

            // The filter is passed to the device before it is linked and refreshed.
            _device.handleOutletFilter(_filterOutlets);

            _device.Link(_ipAddress,_ipUsername,_ipPassword);
            _device.Refresh();

        }

        /// <summary>
        /// Both failure handlers report through onError with the same red icon and differ only in
        /// the message key.
        /// </summary>
        private void handleHTTPInvalid()
        {
            onError("^HTTPInvalid","icRemoteButtonRed",true);
        }
        private void handleLoginInvalid()
        {
            onError("^LoginInvalid","icRemoteButtonRed",true);
        }

        /// <summary>
        /// Clears the V flag of every outlet and refv, while the T and N values keep their last
        /// contents.
        /// </summary>
        protected override void onClear(string message)
        {
            for( int i = 1; i <= 8; i++ )
            {
                ( ( PropertyValue<bool> )_properties[$"V{i:00}"] ).Value = false;
            }
            ( ( PropertyValue<bool> )_properties["refv"] ).Value = false;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole($@"onUpdate {_initializing}:{_hasError}");

                // No properties are written while an error is flagged or setup is still running,
                // so the outlet values shown stay as they were until a later update.
                if( _hasError || _initializing ) return;

                onConsole($@"{_device.Outlets.Count}");

                ( ( PropertyValue<string> )_properties[ "mainIcon"] ).Value = "icPower";
                ( ( PropertyValue<string> )_properties[ "mainStatus"] ).Value= "iBoot-PDU8";

                // i counts from 1 in device order, so the list position lines up with the 1-based
                // property keys and _lastStates entries.
                int i = 1;
                foreach( Outlet item in _device.Outlets )
                {
                    onConsole($@"{item}");
                    bool previous;
                    // Nothing is raised for an outlet with no recorded state, so the first pass
                    // only fills _lastStates. If outlet 3 was recorded false and is now true,
                    // handleOutletChanged(3) raises EOutlet3On; when setOutlet's change notice has
                    // already stored true, the states match and no second event follows.
                    if( _lastStates.TryGetValue(i, out previous) && previous != item.State ) handleOutletChanged(i);
                    _lastStates[i] = item.State;
                    ( ( PropertyValue<bool> )_properties[$"T{i:00}"] ).Value = item.State;
                    ( ( PropertyValue<string> )_properties[$"N{i:00}"] ).Value = item.Name;
                    ( ( PropertyValue<bool> )_properties[$"V{i:00}"] ).Value = item.Display;
                    i++;
                }
                ( ( PropertyValue<bool> )_properties["refv"] ).Value = true;
                // Commit runs once, after every property for this pass has been written.
                Commit();
            }
            catch( Exception ex ) { onException("onUpdate",ex); }
        }

    }
}
