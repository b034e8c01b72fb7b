/*
 * Drives an open/close cover entity for the owner. Actions set the device's isOn flag, and Update
 * maps isOn and isMoving to the state property and to the owner's state events. isOn true counts
 * as closed or closing, and false as open or opening. The isLicensed property serves two purposes:
 * licenseStateChanged writes the licence state into it, Update overwrites it with the device's
 * availability, and setDevice refuses commands while it is false. Link publishes the definition,
 * runs Update and starts polling; Dispose stops polling.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceCover : ICPLLCDevice
    {
        #region Actions
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        public Action<Boolean> onStateChanged;
        public Action<Boolean> onMoving;
        #endregion

        #region Creation
        /// <summary>
        /// Category picks the coverType prefix that the pulse action names use. The first "Cove"
        /// assignment covers any category the switch does not list. For example,
        /// SOLNOTECCoverCat.shade gives "Shad", so the close pulse is registered as "Shad-Close".
        /// </summary>
        public CPLLCSDKDeviceCover(ICPLLCOwner owner,  SOLNOTECCoverDevice device)
        {
            Parent = owner;
            Base = device;
            Base.coverType = "Cove";
            switch (Base.Category)
            {
                case SOLNOTECCoverCat.unknown:
                    Base.coverType = "Device";
                    break;
                case SOLNOTECCoverCat.shade:
                    Base.coverType = "Shad";
                    break;
                case SOLNOTECCoverCat.curtin:
                    Base.coverType = "Curt";
                    break;
                case SOLNOTECCoverCat.garagedoor:
                    Base.coverType = "Garag";
                    break;
                case SOLNOTECCoverCat.door:
                    Base.coverType = "Elev";
                    break;
                case SOLNOTECCoverCat.gate:
                    Base.coverType = "Cove";
                    break;
            }
        }
        #endregion

        #region Properties
        SOLNOTECCoverDevice Base { get; set; }
        ICPLLCOwner Parent { get; set; }
        SOLNOTECTimer tt { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Order: the definition-changed event, one Update, then polling. An exception at any step
        /// skips the remaining steps and goes to onException.
        /// </summary>
        public void Link()
        {
            if (onConsole != null)
            {
                onConsole("LINK " + Base.Name + " Exception");
            }
            try
            {
                Parent.Entity.RaiseDefinitionChangedEvent();
                Update();
                Parent.startPolling();

            }
            catch(Exception ex)
            {
                if (onException != null)
                {
                    onException("SOLNOTEC Error " + Base.Name + " Link Exception", ex);
                }
            }
        }

        /// <summary>
        /// Whenever the owner is licensed, the next Update replaces this value with
        /// Base.isAvailable.
        /// </summary>
        public void licenseStateChanged(Boolean state)
        {
            ((SOLNOTECProperty<Boolean>)Parent.Properties["isLicensed"]).Value = state;
        }

        public void Dispose()
        {
            Parent.stopPolling();
        }

        /// <summary>
        /// Uses the same extension sequence as the button driver, but without the polling extension
        /// and without an attribute hook.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole(string.Format(
                        "{0} {1} H/W TESTING = {2} dev.MODEL = {3} dev.ID = {4} DRIVER = {5}",
                        "Establish Attributes",
                        Base.Name,
                        Parent.isTesting,
                        Base.Model,
                        Base.ID,
                        Parent));
                }

                Parent.beginExtension();
                Parent.nd.addStep("My SDK Modules");
                Parent.standardPromptsExtension();
                Parent.endExtension(func);
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("SOLNOTEC Error " + Base.Name + " establishAttributes Exception", ex);
                }
            }
        }
        /// <summary>
        /// All four properties use the default arguments, so each is shown in the UI, is not
        /// programmable, is not refreshed and has no range or list. isEnabled starts true; the
        /// other three start at their type defaults.
        /// </summary>
        public void establishProperties()
        {
            if (onConsole != null)
            {
                onConsole(string.Format(
                    "{0} {1} {2}",
                    "Establish Properties",
                    Base.Name,
                    Parent));
            }

            Parent.Properties["isLicensed"] = new SOLNOTECProperty<Boolean>(
                entity: Parent.Entity,
                name: "isLicensed");

            Parent.Properties["isEnabled"] = new SOLNOTECProperty<Boolean>(
                Parent.Entity,
                "isEnabled")
            {
                Value = true
            };
            Parent.Properties["state"] = new SOLNOTECProperty<Definitions.EntryState>(
                Parent.Entity,
                "state");
            // A nullable T resolves to Unknown in SOLNOTECProperty. The null written in Update is
            // then published as an empty value.
            Parent.Properties["error"] = new SOLNOTECProperty<Definitions.EntryError?>(
                 Parent.Entity,
                 "error");
        }
        /// <summary>
        /// Open maps to setDevice(false) and close to setDevice(true), for both the UI controls and
        /// the pulse actions. textOpen and textClose are set before registration because the pulse
        /// names are built from them.
        /// </summary>
        public void establishActions()
        {
            if (onConsole != null)
            {
                onConsole(string.Format(
                    "{0} {1} {2}",
                    "Extablish Actions",
                    Base.Name,
                    Parent));
            }
            Base.textOpen = "Open";
            Base.textClose = "Close";
            SOLNOTECAction.UI(Parent.Entity, Parent.Actions, "DOpenControl").onExecuted += delegate(String s, IDictionary<string, DriverEntityValue> d)
            {
                setDevice(false);
            };
            SOLNOTECAction.UI(Parent.Entity, Parent.Actions, "DCloseControl").onExecuted += delegate(String s, IDictionary<string, DriverEntityValue> d)
            {
                setDevice(true);
            };
            SOLNOTECAction.SQ(Parent.Entity, Parent.Actions, "DOpenPulse", Base.coverType+ "-"+Base.textOpen).onExecuted += delegate(String s, IDictionary<string, DriverEntityValue> d)
            {
                setDevice(false);
            };
            SOLNOTECAction.SQ(Parent.Entity, Parent.Actions, "DClosePulse", Base.coverType + "-"+ Base.textClose).onExecuted += delegate(String s, IDictionary<string, DriverEntityValue> d)
            {
                setDevice(true);
            };
        }
        /// <summary>
        /// There are two gates: the isLicensed property, which Update sets from availability, and
        /// the owner's own licence flag. If either is false the command is dropped before isOn
        /// changes. Otherwise checkForTransition sees the new value before Update publishes the
        /// state.
        /// </summary>
        void setDevice(Boolean newValue)
        {
            if (onConsole != null)
            {
                onConsole(string.Format(
                    "{0} isOn = {1} isMoving = {2} incoming = {3} Licensed {4} ",
                    Base.Name,
                    Base.isOn,
                    Base.isMoving,
                    newValue,
                    Parent.isLicensed
                    ));
            }

            if (!((SOLNOTECProperty<Boolean>)Parent.Properties["isLicensed"]).Value) return;
            if (!Parent.isLicensed) return;
            Base.isOn = newValue;
            Parent.checkForTransition(newValue);
            Update();           
        }
        
        /// <summary>
        /// The owner sets up the open, close and stop events; this class only logs and delegates.
        /// </summary>
        public void establishEvents()
        {
            if (onConsole != null)
            {
                onConsole(string.Format(
                    "{0} {1} {2}",
                    "Extablish Events",
                    Base.Name,
                    Parent));
            }

            Parent.establishEventsOpenCloseStop();
        }
        /// <summary>
        /// Starts owner polling, as Link also does.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole("LINK " + Base.Name + " Exception" );
                }
                Parent.startPolling();
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("SOLNOTEC Error " + Base.Name + " handleInitialization Exception", ex);
                }
            }
        }
        /// <summary>
        /// Returns silently when the owner is unlicensed. Otherwise availability is published
        /// first, and an unavailable device stops there with its error and state left untouched.
        /// </summary>
        public void Update()
        {
            if (onConsole != null)
            {
                onConsole(string.Format(
                    "{0} {1} Cat = {2} licensed = {3} isOn = {4} isMoving = {5} Available = {6} ",
                    "Set Device",
                    Base.Name,
                    Base.Category,
                    Parent.isLicensed,
                    Base.isOn,
                    Base.isMoving,
                    Base.isAvailable
                    ));
            }
            if (!Parent.isLicensed) return;

            try
            {
                ((SOLNOTECProperty<Boolean>)Parent.Properties["isLicensed"]).Value = Base.isAvailable;
                if (!Base.isAvailable) return;

                ((SOLNOTECProperty<Definitions.EntryError?>)Parent.Properties["error"]).Value = null;

                // Moving with isOn gives Closing and moving without it gives Opening; stopped with
                // isOn gives Closed and stopped without it gives Open. Each case also fires the
                // owner's matching state event. For example, DCloseControl sets isOn true, and if
                // isMoving is false the state becomes Closed at once.
                if (Base.isMoving)
                {
                    if (Base.isOn)
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)Parent.Properties["state"]).Value = Definitions.EntryState.Closing;
                        Parent.stateEventClosing();
                    }
                    else
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)Parent.Properties["state"]).Value = Definitions.EntryState.Opening;
                        Parent.stateEventOpening();
                    }
                }
                else
                {
                    if (Base.isOn)
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)Parent.Properties["state"]).Value = Definitions.EntryState.Closed;
                        Parent.stateEventClosed();
                    }
                    else
                    {
                        ((SOLNOTECProperty<Definitions.EntryState>)Parent.Properties["state"]).Value = Definitions.EntryState.Open;
                        Parent.stateEventOpened();

                    }
                }
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("SOLNOTEC Error " + Base.Name + " Update Exception", ex);
                }
            }
        }
        #endregion
    }
}
