/*
 * Runs a driver extension that listens for TCP text and turns it into events. The constructor
 * builds a setup step holding the listening port and a configuration step with twenty command
 * strings, then creates the IPO.* properties and actions. Each applied configuration rebuilds one
 * event per non-blank command string. On the setup step or a port change it replaces the listener
 * and links it to that port. Received text is parsed into command numbers by
 * SOLNOTECString.toEvents, and each number with a matching event fires it and copies its text into
 * IPO.String.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
/******************************************************************************/
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
/******************************************************************************/
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Keeps the listener and the per-command data between configuration applies; both stay null
    /// until an apply reaches the step that fills them.
    /// </summary>
    public class Extension : CPLLCSDKExtension
    {
        private bool _notTCP = false;

        /// <summary>
        /// Port last read from the otpPort setting; written only in ApplyConfigurationItems, just
        /// before the listener links to it.
        /// </summary>
        private int otpPort_ = 0;

        /// <summary>
        /// One entry per command slot 1 to 20, rebuilt on every apply; establishEvents reads it, so
        /// it is null before the first apply.
        /// </summary>
        private List<OutputData> outputData_;

        /// <summary>
        /// Replaced on each relink after the old one is disposed; null until a setup-step apply or
        /// a port change.
        /// </summary>
        private SOLNOTECTcpListener tcpListenerDevice_;

        private List<Commands> commands_ = new List<Commands>();

        /// <summary>
        /// Starts true and is cleared once an apply runs through to its end without throwing.
        /// </summary>
        private bool cancelConfigurationChanges = true;

        /// <summary>
        /// Shared settings handed to the base constructor and to beginExtension and endExtension;
        /// being static, every instance of this class uses the same object.
        /// </summary>
        private static SOLNOTECBaseDevice argsDevice = new SOLNOTECBaseDevice
        {
            debugPrefix = "IPToHL",
            licenseKey = "YOUR-LICENSE-KEY",
            isExtension = true,
            URL = "https://docs.example/programming/TCP-Serial_Extension_Help_Files/TCPListener/TCPListener.htm",
            isSerial = false
        };

        /// <summary>
        /// Initializes a new instance of the Extension class.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, argsDevice)
        {
            /***************************************************************/
            try
            {
                // A throw in any of these steps skips the rest, including the command list below,
                // and is only reported through onException.
                establishOnStartup();

                OpenTCPDevice();

                establishActions();

                // Twenty entries numbered 1 to 20, the same range as the otpCommand_N keys.
                for (int cnt = 1; cnt < 21; cnt++)
                {
                    commands_.Add(new Commands
                    {
                        Index = cnt,
                        Display = false,
                        Error = false
                    });
                }
            }
            catch (Exception ex)
            {
                onException("Constructor ", ex);
            }
            /***************************************************************/
        }

        public override void Dispose()
        {

            // Null when no apply has linked a listener yet, hence the ?. call.
            tcpListenerDevice?.Dispose();

            base.Dispose();

            return;
        }

        private void establishOnStartup()
        {
            /***************************************************************/
            try
            {
                // The steps added between beginExtension and endExtension make up the
                // configuration, and endExtension also gets ApplyConfigurationItems for applying
                // it.
                beginExtension(argsDevice);

                /***********************************************************/
                // The setup step holds the port the listener takes, read back as otpPort.
                nd.addStep(SOLNOTEC.Support.SOLNOTECDictionary.setup);
                nd.addNumber("otpPort", "Port", "TCP port to listen on", 9000, 1, 65535);

                /***********************************************************/
                nd.addStep(SOLNOTEC.Support.SOLNOTECDictionary.configuration);

                nd.addLM(argsDevice.URL);

                nd.addScreen(false, true, false);

                nd.addMissingUI(false, true, false, false, true);

                for (int cnt = 1; cnt < 21; cnt++)
                {
                    // Keys otpCommand_1 to otpCommand_20; ApplyConfigurationItems reads the same
                    // keys back through Attributes and getString, and establishEvents and
                    // _sendFeedback reuse them as event keys.
                    nd.addString(string.Format("otpCommand_{0}", cnt), string.Format("Otp Command {0}", cnt), string.Empty, string.Empty, false, false);
                }
                /***********************************************************/
                nd.addSaveEnabled();

                //***********************************************************/
                endExtension(argsDevice, ApplyConfigurationItems);
            }
            catch (Exception ex)
            {
                onException(string.Format("establishOnStartup()"), ex);
            }
            /***************************************************************/

            return;

        }

        /// <summary>
        /// Only creates the tile properties; no socket is opened here, since the listener is
        /// created and linked in ApplyConfigurationItems.
        /// </summary>
        private void OpenTCPDevice()
        {
            /***************************************************************/
            try
            {
                onConsole(string.Format("OpenTcpDevice()"));

                establishPropertiesMain();

                // The tile's version, code and received-string texts that onInitialize and
                // _sendFeedback write.
                foreach (string key in new[] { "IPO.Version", "IPO.AuthCode", "IPO.String" })
                {
                    Properties[key] = new SOLNOTECProperty<string>(this, key, null, null, null, null, false, true, false);
                }
            }
            catch (Exception ex)
            {
                onException("OpenTcpDevice()", ex);

            }
            /***************************************************************/

            return;
        }

        private bool _notTcp()
        {
            return this._notTCP;
        }

        private void _notTcp(bool value)
        {
            this._notTCP = value;
        }

        private void establishActions()
        {
            /***************************************************************/
            onConsole(string.Format("establishActions()"));

            establishActionsEnableDisable("IPO.");

            return;
        }

        /// <summary>
        /// Needs outputData filled, which ApplyConfigurationItems does just before calling it. Each
        /// slot's old event is removed before a new one is made, so a slot whose text became blank
        /// ends with no event and _sendFeedback then ignores its number.
        /// </summary>
        private void establishEvents()
        {
            /***************************************************************/
            onConsole(string.Format("establishEvent()"));

            establishEventsEnableDisable("IPO.");

            foreach (OutputData ot in outputData)
            {
                string key = string.Format("otpCommand_{0}", ot.Index);

                if (Events.ContainsKey(key))
                {
                    SOLNOTECEvent.Remove(this, Events, key);

                }

                if (!string.IsNullOrWhiteSpace(ot.Response))
                {
                    // For slot 3 with text "ABC" the description reads "OTPCommand 3 detected
                    // string ABC".
                    Events[key] = new SOLNOTECEvent(this, key, string.Format("OTPCommand {0} detected string {1}", ot.Index, ot.Response), true);

                }

            }

        }

        private int otpPort()
        {
            return this.otpPort_;
        }

        private void otpPort(int port)
        {
            this.otpPort_ = port;
        }

        private List<OutputData> outputData
        {
            get
            {
                return this.outputData_;
            }
            set
            {
                this.outputData_ = value;
            }
        }

        private SOLNOTECTcpListener tcpListenerDevice
        {
            get
            {
                return this.tcpListenerDevice_;
            }
            set
            {
                this.tcpListenerDevice_ = value;
            }
        }
        private bool configurationCancel()
        {
            return this.cancelConfigurationChanges;
        }
        private void configurationCancel(bool cancel)
        {
            this.cancelConfigurationChanges = cancel;

            return;
        }

        /// <summary>
        /// Called by the core of the driver when the driver needs to apply configuration changes.
        /// </summary>
        /// <param name="action"><see cref="DataDrivenConfigurationController.ApplyConfigurationAction">ApplyConfigurationAction</see></param>
        /// <param name="stepId">The identification string passed when calling addStep</param>
        /// <param name="values">A dictionary of key/values to be processed</param>
        /// <returns><see cref="ConfigurationItemErrors">ConfigurationItemErrors</see></returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {

            // The API step and a cancel return null early, skipping the base apply and any
            // listener change. Otherwise a non-null base result is returned as is, and only a null
            // one lets the commands, events and listener be rebuilt.
            try
            {
                /***********************************************************/
                onConsole(string.Format("'{0}'", action));

                if (stepId == SOLNOTEC.Support.SOLNOTECDictionary.API)
                {
                    return null;
                }

                if (action == DataDrivenConfigurationController.ApplyConfigurationAction.CancelConfigurationChanges)
                {
                    return null;
                }
                /***********************************************************/
                var returnedValue = base.ApplyConfigurationItems(action, stepId, values);

                if (returnedValue is object)
                {
                    return returnedValue;
                }

                /***********************************************************/
                outputData = new List<OutputData>();

                // All twenty slots are rebuilt on each apply whether changed or not; Changed
                // records whether that slot's attribute changed in this apply.
                for (int cnt = 1; cnt < 21; cnt++)
                {
                    bool changeCheck = Attributes[string.Format("otpCommand_{0}", cnt)].Changed;
                    string cmd = nd.getString(string.Format("otpCommand_{0}", cnt));
                    outputData.Add(new OutputData
                    {
                        Index = cnt,
                        Changed = changeCheck,
                        Response = cmd
                    });
                }

                // Events first, then the enable/disable state, both from the outputData just
                // built.
                establishEvents();
                establishEnableDisableState();

                /***************************************************************/
                RaiseDefinitionChangedEvent();

                /***************************************************************/
                if (Attributes["otpPort"].Changed || stepId == SOLNOTEC.Support.SOLNOTECDictionary.setup)
                {
                    // Runs on every setup-step apply even when the port is unchanged, so that step
                    // always gets a fresh listener; the port is read as a long and narrowed to
                    // int.
                    otpPort((int)nd.getLong("otpPort"));

                    // The previous listener is disposed first, which frees its port.
                    tcpListenerDevice?.Dispose();
                    tcpListenerDevice = new SOLNOTECTcpListener();

                    // Console output from the listener is wired only when testing, while
                    // exceptions are always forwarded.
                    if (isTesting)
                    {
                        tcpListenerDevice.onConsole += onConsole;
                    }

                    tcpListenerDevice.onException += onException;

                    // Every trimmed block of received text goes to _receivedCallback, which maps it
                    // to events.
                    tcpListenerDevice.onRxTrim += _receivedCallback;

                    // Links to the port stored a few lines above through otpPort(int).
                    tcpListenerDevice.Link(otpPort());

                }
                /***************************************************************/
                RaiseDefinitionChangedEvent();

                onEnd();

                // Reached only when every step above finished without throwing.
                configurationCancel(cancel: false);

                /***********************************************************/
            }
            catch (Exception ex)
            {
                /*******************************************************/
                onException(string.Format("ApplyConfigurationItems()"), ex);

            }

            // Reached after success or a caught exception; the final result comes from
            // handleApplyConfigurationItemsReturn.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Example: received "?1,4-6" gives 1, 4, 5 and 6, each passed to _sendFeedback in that
        /// order, where numbers without an event are dropped.
        /// </summary>
        void _receivedCallback(string trim)
        {
            /***************************************************************/
            try
            {
                /***********************************************************/
                onConsole(string.Format("_timerCallback() rx '{0}'", trim));

                foreach (int command in SOLNOTECString.toEvents(trim))
                {
                    _sendFeedback(command);

                }

            }
            catch (Exception ex)
            {
                onException("_timerCallback() ", ex);
            }
            /***************************************************************/

            return;
        }

        void _sendFeedback(int index)
        {
            /***************************************************************/
            try
            {
                /***********************************************************/
                onConsole(string.Format("_sendFeedback({0})", index));

                // Only slots 1 to 20 exist, so numbers such as 0 or 21 in the received text are
                // ignored.
                if (index < 1 || index > 20)
                {
                    return;
                }
                string key = string.Format("otpCommand_{0}", index);
                /*******************************************************/
                if (!Events.ContainsKey(key))
                {
                    // A slot whose configured text is blank has no event.
                    return;
                }
                /***********************************************************/
                Events[key].Trigger();
                /***********************************************************/
                onConsole(Events[key].Friendly ?? string.Empty);
                /***********************************************************/
                Properties["IPO.String"].asString().Value = Events[key].Friendly;
            }
            catch (Exception ex)
            {
                onException("send_Feedback ", ex);

            }
            /***************************************************************/

            return;
        }

        /// <summary>
        /// Does nothing until there is no error, initializing has finished and the driver is
        /// licensed. Then it writes the three IPO.* properties and marks the driver initialized; if
        /// any check fails, isInitialized keeps its earlier value.
        /// </summary>
        public override void onInitialize()
        {
            onConsole(string.Format("in onInitialize with (hasError='{0}', settingsAreRunning='{1}', licensed='{2}' )", _hasError, initializing, isLicensed));
            if (_hasError || initializing || !isLicensed)
            {
                return;
            }

            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                Properties["IPO.Version"].asString().Value = ",56707,57460,";
                Properties["IPO.AuthCode"].asString().Value = string.Empty;
                Properties["IPO.String"].asString().Value = string.Empty;
            }

            isInitialized = true;

            return;
        }

        /// <summary>
        /// Holder for one command slot's number, configured text and changed flag, built anew on
        /// each apply.
        /// </summary>
        internal sealed class OutputData
        {
            private int index_;
            private string response_;
            private bool changed_;

            public OutputData()
            {

            }

            public int Index
            {
                get
                {
                    return index_;
                }
                set
                {
                    index_ = value;
                }
            }

            public string Response
            {
                get
                {
                    return response_;
                }
                set
                {
                    response_ = value;
                }
            }

            public bool Changed
            {
                get
                {
                    return changed_;
                }
                set
                {
                    changed_ = value;
                }
            }

            /// <summary>
            /// Example: slot 2 with text ABC prints "Index=2, Response=ABC".
            /// </summary>
            public override string ToString()
            {
                return string.Format("Index={0}, Response={1}", Index, Response);
            }
        }
    }
}
