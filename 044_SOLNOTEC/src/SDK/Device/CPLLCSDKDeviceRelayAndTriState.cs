/*
 * Two adapters, a relay and a tri-state device, connect SOLNOTEC device objects to a driver entity
 * through an ICPLLCOwner. Each constructor subscribes handleMessages to owner.Rx.onDequeued, so
 * every dequeued toggle payload either sends a command to the device or records feedback, and then
 * raises owner events and saves state. Configuration runs in stages: establishAttributes builds
 * prompts, the handle methods read answers from owner.nd back into the device, the establish
 * methods register properties, actions and events, and handleInitialization restores state and
 * starts polling. updateUI copies device state into owner.Properties inside batched updates. The
 * two classes share owner.isInitialized: the relay's handleFields clears it, updateUIInitialize
 * sets it, and updateUI calls updateUIInitialize again whenever it is false.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Extensibility;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	//---------------------------------------relay
	public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
	{
		#region declares

		/// <summary>
		/// Every call goes through ?.Invoke, so a callback that is not assigned simply drops its
		/// messages and exceptions.
		/// </summary>
		public Action<String> onConsole;
		public Action<String, Exception> onException;
		/// <summary>
		/// Invoked in establishAttributes after the standard prompts and before endExtension, so a
		/// caller can add relay-specific prompts to the same configuration step.
		/// </summary>
		public Action addAttributes;

		SOLNOTECRelayDevice _device;
		SOLNOTECRelayDevice device
		{
			get { return _device; }
			set { _device = value; }
		}

		ICPLLCOwner _owner;
		ICPLLCOwner owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		CPLLCSDKExtensionRelay _extension;
		CPLLCSDKExtensionRelay extension
		{
			get { return _extension; }
			set { _extension = value; }
		}

		/// <summary>
		/// Holds the auto-close units read in handleHasAuto; updateUI writes this value to the
		/// auto-close readback property when device.promptAuto is set.
		/// </summary>
		long _autoCloseLeverVal;
		long autoCloseProp
		{
			get { return _autoCloseLeverVal; }
			set { _autoCloseLeverVal = value; }
		}

		SOLNOTECTimer _autoTimer;
		SOLNOTECTimer autoTimer
		{
			get { return _autoTimer; }
			set { _autoTimer = value; }
		}
		#endregion

		/// <summary>
		/// Wires the relay to the owner's receive queue and creates the relay extension that
		/// supplies the relay's properties, actions, events and UI parts.
		/// </summary>
		public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
		{
			try
			{
				this.device = device;
				this.owner = owner;
				// This subscription is the only path by which toggle payloads reach this instance;
				// each dequeued payload is handled in handleMessages.
				this.owner.Rx.onDequeued += handleMessages;
				// The extension receives the owner's handleToggle delegate along with the owner
				// and device.
				this.extension = new CPLLCSDKExtensionRelay(this.owner, this.device, true, true, this.owner.Base.handleToggle);
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceRelay constructor.  Item: " + device.Name + " *** ", e); }
		}

		#region life cycle functions

		/// <summary>
		/// updateUIInitialize runs before updateUI, so the static icons and titles are set and
		/// isInitialized is true before the feedback is computed.
		/// </summary>
		public void Link()
		{
			try
			{
				onConsole?.Invoke("CPLLCSDKDeviceRelay Link.  Item: " + device.Name + " *** ");
				updateUIInitialize();
				updateUI();
				// += combines the delegate value held at this moment, so if onConsole or
				// onException is reassigned later the extension does not see the change; console
				// output is forwarded only while testing, exceptions always.
				if (owner.isTesting)
				{
					extension.onConsole += this.onConsole;
				}

				extension.onException += this.onException;
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceRelay Link.  Item: " + device.Name + " *** ", e); }
		}

		/// <summary>
		/// Does nothing here; the license is checked on each message and each UI refresh through
		/// owner.isLicensed.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
		}
		#endregion

		#region attributes

		/// <summary>
		/// The order matters: beginExtension, the configuration step, the standard prompts, any
		/// prompts from addAttributes, and finally endExtension with the apply function the
		/// framework supplied.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke(string.Format("{0:s} {1:s}.  isTesting {2:b}  model {3:s}  instanceId {4:s}  owner {5:s}", "CPLLCSDKDeviceRelay", device.Name, owner.isTesting, device.Model, device.ID, owner));
				owner.beginExtension();

				owner.nd.addStep(SOLNOTECConstants.promptConfiguration);

				owner.standardPromptsExtension();
				addAttributes?.Invoke();

				owner.endExtension(func);
			}
			catch (Exception e) { onException?.Invoke("establishAttributes  Item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region properties

		/// <summary>
		/// The base auto-close properties are registered first, then the relay properties from the
		/// extension.
		/// </summary>
		public void establishProperties()
		{
			try
			{
				owner.beginProperties("CPLLCSDKDeviceRelay");

				owner.Base.establishPropertiesAutoClose();
				extension.establishRelayProperties();
			}
			catch (Exception e) { onException?.Invoke("establishProperties  Item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region actions

		/// <summary>
		/// Unlike the other establish methods this one has no try/catch, so a failure here reaches
		/// the caller instead of onException.
		/// </summary>
		public void establishActions()
		{
			owner.beginActions(String.Empty);

			extension.establishRelayActions(true);

			owner.establishActionsFeedback();
			owner.establishActionsAutoClose(true);
		}

		/// <summary>
		/// A message from a disabled or unlicensed owner is dropped before anything changes. For
		/// every other message, device.autoClose takes the payload units. With feedback false it is
		/// a command: the device is driven, the base timer starts, events fire, and isOn is stored
		/// unless feedback-only is set. With feedback true only isOn is stored. Example: with
		/// useOnlyFeedback true, a command with state true closes the device and raises the closed
		/// event, but isOn stays unchanged until a feedback payload with state true arrives.
		/// </summary>
		void handleMessages(toggle payload)
		{
			bool state = payload.state;
			long units = payload.units;
			bool feedback = payload.feedback;

			try
			{
                onConsole?.Invoke(string.Format("{0:s} {1:s}  handleMessages  state {2:b}  units {3:d}  feedback {4:b} isEnabled {5:b}  isLicensed {6:b} isOn {7:b} isDevice {8:b}",
                    "CPLLCSDKDeviceRelay", device.Name, state, units, feedback, owner.isEnabled, owner.isLicensed, device.isOn, device.isDevice));
                if ((!owner.isEnabled) || (!owner.isLicensed)) { return; }

				autoTimer?.Dispose();
				device.autoClose = units;

				if (!feedback)
				{
					if (device.isDevice)
					{
                        // The logged isOn is still the previous state, because isOn is only
                        // updated further down.
                        onConsole?.Invoke(string.Format("CPLLCSDKDeviceRelay {0:s} prompting device to state {1:b}", device.Name, device.isOn));
                        if (state)
						{
							device.setClose();
						}
						else
						{
							device.setOpen();
						}
					}

					owner.Base.timerStart();

					// Opened and closed events fire only on the command path and only when a
					// "State" event exists and the device has events; feedback payloads never
					// raise them here. An open cancels the auto-close timer, and a close starts
					// the auto-close check.
					if ((owner.Events.ContainsKey("State")) && (device.hasEvents))
					{
						if (state == false)
						{
                            onConsole?.Invoke(string.Format("CPLLCSDKDeviceRelay {0:s}  is now opened  isOn {1:b}", device.Name, device.isOn));
                            owner.toggleEventOpened();
							autoTimer?.Dispose();
							owner.cancelAutoTimer();
						}
						else
						{
                            onConsole?.Invoke(string.Format("CPLLCSDKDeviceRelay {0:s}  is now closed  isOn {1:b}", device.Name, device.isOn));
                            owner.toggleEventClosed();
							owner.checkForAutoClose();
						}
					}

					// In feedback-only mode the stored state waits for the device's feedback
					// payload, which takes the else branch below.
					if (!device.useOnlyFeedback)
					{
						device.isOn = state;
						owner.nd.updateSaveState(device.isOn);
						owner.Base.onUpdate();
					}
				}
				else
				{
					device.isOn = state;
					owner.nd.updateSaveState(device.isOn);
					owner.Base.onUpdate();
				}
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceRelay handleMessages .  Item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region events

		public void establishEvents()
		{
			owner.beginEvents(String.Empty);
			extension.establishRelayEvents();
		}

		#endregion

		#region handle config

		/// <summary>
		/// autoCloseProp is loaded from the units field whether or not auto-close is enabled; only
		/// hasAuto is returned.
		/// </summary>
		public bool handleHasAuto()
		{
			device.hasAuto = owner.nd.getBool(SOLNOTECConstants.fldHasAuto);
			autoCloseProp = owner.nd.getLong(SOLNOTECConstants.fldUnitsIList);
			return device.hasAuto;
		}

		/// <summary>
		/// forceFeedback overrides the configuration: when it is true the result is true whatever
		/// the feedback-only field says.
		/// </summary>
		public bool handleUseFeedbackOnly()
		{
			device.useOnlyFeedback = owner.nd.getBool(SOLNOTECConstants.fldFeedbackOnly) || device.forceFeedback;
			return device.useOnlyFeedback;
		}
        #endregion

        #region fields
        public void handleFields()
        { 
			// Reads nothing when promptFields is false, so the device keeps its existing icons and
			// texts.
			onConsole?.Invoke(string.Format("{0:s} {1:s}  handleFields promptFields = {2:b}", "CPLLCSDKDeviceRelay", device.Name, device.promptFields));

            if (!device.promptFields) { return; }

            device.coverType = owner.nd.getString("fldIcons");
			device.iconClose = owner.nd.getString("fldCloseIcon");
			device.uiClose = owner.nd.getString("fldCloseTxt");
			device.uiCloseFeedback = owner.nd.getString("fldCloseTxtFB");
			device.iconOpen = owner.nd.getString("fldOpenIcon");
			device.uiOpen = owner.nd.getString("fldOpenTxt");
			device.uiOpenFeedback = owner.nd.getString("fldOpenTxtFB");

            // Clearing this makes the next updateUI call run updateUIInitialize, which pushes the
            // new icons and texts to the properties.
            owner.isInitialized = false;
        }
        #endregion

        #region initialize
        // this is executed at startup
        public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("CPLLCSDKDeviceRelay handleInitialization. item: " + device.Name + " *** ");

				// The state is refreshed and the toggle event raised before polling starts.
				owner.updateState();

				owner.toggleEvent();
				owner.startPolling();
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceRelay handleInitialization. item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region update properties

		/// <summary>
		/// Writes the labels that do not depend on the on/off state in one batched update, then
		/// marks the owner as initialized once the batch has closed.
		/// </summary>
		public void updateUIInitialize()
		{
			onConsole?.Invoke("CPLLCSDKDeviceRelay updateUIInitialize.  Item: " + device.Name + " icon: " + device.iconClose + " " + device.uiClose);
			onConsole?.Invoke("CPLLCSDKDeviceRelay updateUIInitialize.  Item: " + device.Name + " icon: " + device.iconOpen + " " + device.uiOpen);

			using (var tracker = owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpIconClose]).Value = device.iconClose;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpIconOpen]).Value = device.iconOpen;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpTitle]).Value = device.uiTitle;

				extension.initializeUI();

				// With isMinutes the seconds title is blanked and the minutes text shown;
				// otherwise the seconds title and seconds text are used.
				if (device.hasAuto)
				{
					((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpAutoTitleSec]).Value = (device.isMinutes ? SOLNOTECConstants.blank : SOLNOTECConstants.titleAutoCloseSec);
					((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpAutoClose]).Value = (device.isMinutes ? device.uiAutoMinutes : device.uiAutoSeconds);
				}
			}

			owner.isInitialized = true;
		}

		/// <summary>
		/// Returns without change if the owner has an error, is still initializing or is
		/// unlicensed. A disabled owner is still refreshed, but it shows the offline title and note
		/// in place of the state caption.
		/// </summary>
		public void updateUI()
		{
			try
			{
				onConsole?.Invoke(string.Format("{0:s} {1:s}  _hasError {2:b}  initializing {3:b}  isLicensed {4:b}  isEnabled {5:b}  isOn {6:b}", "CPLLCSDKDeviceRelay", device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled, device.isOn));
				if (owner.Base._hasError) { return; }
				if (owner.initializing) { return; }

				if (!owner.isLicensed) { return; }

				if (! owner.isInitialized)
				{
					updateUIInitialize(); 
				}

				// exists on all devices
				onConsole?.Invoke("CPLLCSDKDeviceRelay updateUI  Item: " + device.Name + " state: " + device.uiCloseFeedback + " " + device.uiOpenFeedback);

				string _image = String.Empty;
				string _caption = String.Empty;


				// Example: isOn false gives iconOpen and uiOpenFeedback, isOn true gives iconClose
				// and uiCloseFeedback; the image follows isOn even while the owner is offline.
				_image = !device.isOn ? device.iconOpen : device.iconClose;
				_caption = !device.isOn ? device.uiOpenFeedback : device.uiCloseFeedback;

				// When the owner is disabled, the offline title replaces the caption and the
				// offline note fills the info text; otherwise the info text is empty.
				string _detail = !owner.isEnabled ? SOLNOTECConstants.titleOffline : _caption;
				string _note = !owner.isEnabled ? SOLNOTECConstants.titleOfflineNote : string.Empty;


				using (var tracker = owner.Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					owner.Base.setSections();

					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpIconFeedback]).Value = _image;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpInfo]).Value = _note;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpUIFeedback]).Value = _detail;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpFeedbackPrimary]).Value = _detail;

					// The auto-close readback is written only when the device prompts for
					// auto-close.
					if (device.promptAuto)
					{
						((SOLNOTECProperty<long>)owner.Properties[SOLNOTECConstants.prpAutoCloseSecRdBk]).Value = autoCloseProp;
					}

					// Called inside the same batch so the extension's property changes are
					// published together with these.
					extension.updateUI();

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowAuto]).Value = device.hasAuto && owner.Base.showControls;

				}

				// Raised after the batch closes, on every refresh that gets past the guards.
				owner.toggleEvent();
			}

			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceRelay updateUI  Item: " + device.Name + " *** ", e); }

		}
		#endregion
	}

	//----------------------------------------- tri-state
	public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
	{
		#region declares

		public Action<String> onConsole;
		public Action<String, Exception> onException;
		public Action<bool> onStateChanged;
		public Action<bool> onMoving;

		SOLNOTECTriStateDevice _device;
		SOLNOTECTriStateDevice device
		{
			get { return _device; }
			set { _device = value; }
		}

		ICPLLCOwner _owner;
		ICPLLCOwner owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		long _autoCloseLeverVal;
		long autoCloseProp
		{
			get { return _autoCloseLeverVal; }
			set { _autoCloseLeverVal = value; }
		}

		/// <summary>
		/// Set-position level: loaded from fldStateClose in handleInitialization, replaced by the
		/// close-position action, and mirrored to prpClosePositionRdBk.
		/// </summary>
		long _posLevelClose;
		long posClose
		{
			get { return _posLevelClose; }
			set { _posLevelClose = value; }
		}

		/// <summary>
		/// Tilt level: loaded from fldStateOpen in handleInitialization, replaced by the
		/// tilt-position action, and mirrored to prpOpenPositionRdBk.
		/// </summary>
		long _posLevelOpen;
		long posOpen
		{
			get { return _posLevelOpen; }
			set { _posLevelOpen = value; }
		}

		SOLNOTECTimer _autoTimer;
		SOLNOTECTimer autoTimer
		{
			get { return _autoTimer; }
			set { _autoTimer = value; }
		}
		#endregion

		/// <summary>
		/// Unlike the relay, no extension is created; the tri-state class registers its own
		/// properties, actions and events through the owner.
		/// </summary>
		public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
		{
			try
			{
				this.device = device;
				this.owner = owner;

				this.owner.Rx.onDequeued += handleMessages;
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceTriState constructor.  Item: " + device.Name + " *** ", e); }
		}

		#region life cycle functions

		/// <summary>
		/// Same order as the relay's Link, but without a try/catch, so exceptions from either call
		/// reach the caller.
		/// </summary>
		public void Link()
		{
			updateUIInitialize();
			updateUI();
		}

		/// <summary>
		/// Stops the polling that handleInitialization started.
		/// </summary>
		public void Dispose()
		{
			owner.stopPolling();
		}

		public void licenseStateChanged(bool state)
		{
		}
		#endregion

		#region attributes

		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke(string.Format("{0:s} {1:s}.  isTesting {2:b}  model {3:s}  instanceId {4:s}  owner {5:s}", "CPLLCSDKDeviceTriState", device.Name, owner.isTesting, device.Model, device.ID, owner));
				owner.beginExtension();

				owner.nd.addStep(SOLNOTECConstants.promptConfiguration);

				owner.standardPromptsExtension();
				// Both level fields are registered with the value 50; handleInitialization reads
				// them back with getLong into posClose and posOpen.
				owner.nd.addData(SOLNOTECConstants.fldStateClose, 50L);
				owner.nd.addData(SOLNOTECConstants.fldStateOpen, 50L);
				owner.endExtension(func);
			}
			catch (Exception e) { onException?.Invoke("establishAttributes  Item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region properties

		/// <summary>
		/// Registers the auto-close, on/off/toggle and stop properties from the base, then the
		/// position and tilt properties that updateUI and the position handlers write.
		/// </summary>
		public void establishProperties()
		{
			try
			{
				owner.beginProperties(String.Empty);

				owner.Base.establishPropertiesAutoClose();
				owner.Base.establishPropertiesOnOffToggle();
				owner.Base.establishPropertiesStop();

				// The close-position property holds a DriverEntityValueRange built from 0, 100 and
				// 1.
				owner.Properties[SOLNOTECConstants.prpClosePosition] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, SOLNOTECConstants.prpClosePosition, null, null, null, null, false, true, false);
				((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties[SOLNOTECConstants.prpClosePosition]).Value = new DriverEntityValueRange(0, 100, 1);

				owner.Properties[SOLNOTECConstants.prpClosePositionRdBk] = new SOLNOTECProperty<long>(owner.Entity, SOLNOTECConstants.prpClosePositionRdBk, SOLNOTECConstants.prpClosePosition, null, null, null, false, true, false);
				owner.Properties[SOLNOTECConstants.prpOpenPositionRdBk] = new SOLNOTECProperty<long>(owner.Entity, SOLNOTECConstants.prpOpenPositionRdBk, SOLNOTECConstants.prpClosePosition, null, null, null, false, true, false);

                // These show flags are created here and given their values in updateUI from the
                // device's capabilities and owner.Base.showControls.
                owner.Properties[SOLNOTECConstants.prpShowClosePosAction] = new SOLNOTECProperty<bool>(owner.Entity, SOLNOTECConstants.prpShowClosePosAction, null, null, null, null, false, true, false);

                owner.Properties[SOLNOTECConstants.prpShowOpenTiltAction] = new SOLNOTECProperty<bool>(owner.Entity, SOLNOTECConstants.prpShowOpenTiltAction, null, null, null, null, false, true, false);
				owner.Properties[SOLNOTECConstants.prpShowCloseTiltAction] = new SOLNOTECProperty<bool>(owner.Entity, SOLNOTECConstants.prpShowCloseTiltAction, null, null, null, null, false, true, false);
                owner.Properties[SOLNOTECConstants.prpShowStopTiltAction] = new SOLNOTECProperty<bool>(owner.Entity, SOLNOTECConstants.prpShowStopTiltAction, null, null, null, null, false, true, false);
                owner.Properties[SOLNOTECConstants.prpShowClosePosTiltAction] = new SOLNOTECProperty<bool>(owner.Entity, SOLNOTECConstants.prpShowClosePosTiltAction, null, null, null, null, false, true, false);
			}
			catch (Exception e) { onException?.Invoke("establishProperties  Item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region actions

		/// <summary>
		/// Registers on/off/toggle, stop, feedback and auto-close actions, then the two position
		/// actions. Each position action is removed first and added back only when the device has
		/// that capability and has actions enabled.
		/// </summary>
		public void establishActions()
		{
			owner.beginActions(String.Empty);

			owner.establishActionsOnOffToggle(true);
			owner.establishActionsStop();

			owner.establishActionsFeedback();
			owner.establishActionsAutoClose(false);

			// Removing before the conditional set means the action is present only while both
			// flags hold when this method runs.
			SOLNOTECAction.Remove(owner.Entity, owner.Actions, SOLNOTECConstants.aryClosePosition);

			if ((device.hasSetPosition) && (device.hasActions))
			{
				SOLNOTECAction.set<long>(owner.Entity, owner.Actions, SOLNOTECConstants.aryClosePosition).onExecuted += handleSetClosePosition;
			}

			SOLNOTECAction.Remove(owner.Entity, owner.Actions, SOLNOTECConstants.aryTiltClosePosition);

			if ((device.hasSetTiltPosition) && (device.hasActions))
			{
				SOLNOTECAction.set<long>(owner.Entity, owner.Actions, SOLNOTECConstants.aryTiltClosePosition).onExecuted += handleSetTiltClosePosition;
			}
		}

		/// <summary>
		/// Disabled or unlicensed messages are dropped. A command payload drives the device before
		/// anything else. Every accepted payload cancels the auto-close timers, unlike the relay,
		/// which cancels them only on open. Feedback clears isMoving, stores isOn and raises Closed
		/// or Opened. A command is ignored past the device call while the device is moving;
		/// otherwise it runs the transition check and raises the Opening or Closing event, or
		/// Opened or Closed when no motion is under way.
		/// </summary>
		void handleMessages(toggle payload)
		{
			try
			{
				bool state = payload.state;
				long units = payload.units;
				bool feedback = payload.feedback;

				onConsole?.Invoke(string.Format("{0:s} {1:s} handleMessages state {2:b}  units {3:d}  feedback {4:b} isEnabled {5:b}  isLicensed {6:b} isOn {7:b}", "CPLLCSDKDeviceTriState", device.Name, state, units, feedback, owner.isEnabled, owner.isLicensed, device.isOn));

				if ((!owner.isEnabled) || (!owner.isLicensed)) { return; }

				if ((device.isDevice) && (!feedback))
				{
					onConsole?.Invoke(string.Format("{0:s} {1:s} prompting device to state {2:b}", "CPLLCSDKDeviceTriState", device.Name, device.isOn));
					if (state)
					{
						device.setClose();
					}
					else
					{
						device.setOpen();
					}
				}


					// The owner's auto-close timer is cancelled on both the feedback and the
					// command path.
					autoTimer?.Dispose();
					owner.cancelAutoTimer();

					if (feedback)
					{
						device.isMoving = false;
						device.isOn = state;
						owner.nd.updateSaveState(device.isOn);

						if (device.isOn)
						{
							owner.stateEventClosed();
						}
						else
						{
							owner.stateEventOpened();
						}
					}
					else
				{
					// This early return also skips owner.Base.onUpdate at the end, and the device
					// call above has already been made by this point.
					if (device.isMoving) { return; }

					owner.Base.timerStart();

					device.autoClose = units;

                    // Example: a command with state false while not moving runs
                    // checkForTransition(true); if isMoving is then true the Opening event fires,
                    // otherwise Opened. With feedback-only off, isOn becomes false and is saved.
                    if (state == false) // off
                    {

						owner.checkForTransition(true);
                            // The value logged as Current isOn is the requested state from the
                            // payload, not device.isOn.
                            onConsole?.Invoke(String.Format("{0:s} {1:s} changing state.  Current isOn {2:b}  isMoving {3:b}", "CPLLCSDKDeviceTriState", device.Name, state, device.isMoving));

                        if (device.isMoving)
                            owner.stateEventOpening();
                        else
                            owner.stateEventOpened();
                    }
                    else // on
                        {
						// Closing also calls checkForAutoClose, so auto-close is considered only
						// when the command is to close.
						owner.checkForTransition(false);
                        owner.checkForAutoClose();
                            onConsole?.Invoke(String.Format("{0:s} {1:s} changing state.  Current isOn {2:b}  isMoving {3:b}", "CPLLCSDKDeviceTriState", device.Name, state, device.isMoving));
                        if (device.isMoving)
                            owner.stateEventClosing();
                        else
                            owner.stateEventClosed();

                    }

                    // In feedback-only mode isOn keeps the state being left until a feedback
                    // payload arrives; updateUI relies on this to choose the direction caption.
                    if (!device.useOnlyFeedback)
                    { 
						device.isOn = state;
						owner.nd.updateSaveState(device.isOn);
					}

				}

				// Reached by feedback payloads and by commands that were not ignored for motion.
				owner.Base.onUpdate();
			}
			catch (Exception e) { onException?.Invoke("handleMessages", e); }
		}

		// set close level action
		void handleSetClosePosition(string name, IDictionary<string, DriverEntityValue> parameters)
		{
			// Reads the level argument, shows it in the readback, saves it as a JSON object under
			// fldStateClose, sends it to the device as an int, and starts the base timer. Example:
			// level 30 is saved as {"base":30} and sent as setPosition(30).
			posClose = SOLNOTECAction.getLong(parameters, SOLNOTECConstants.actArgLevel);
			((SOLNOTECProperty<long>)owner.Properties[SOLNOTECConstants.prpClosePositionRdBk]).Value = posClose;
			CPLLCIO.SaveValue(owner.ConfigurationController, SOLNOTECConstants.fldStateClose, "{" + $"\"base\":{posClose}" + "}");

			device.setPosition((int)posClose);

			owner.Base.timerStart();


		}

		// set tilt level action
		void handleSetTiltClosePosition(string name, IDictionary<string, DriverEntityValue> parameters)
		{
			// Same sequence for the tilt level: it goes to posOpen, prpOpenPositionRdBk,
			// fldStateOpen and setTiltPosition. Example: level 75 is saved as {"base":75}.
			posOpen = SOLNOTECAction.getLong(parameters, SOLNOTECConstants.actArgLevel);
			((SOLNOTECProperty<long>)owner.Properties[SOLNOTECConstants.prpOpenPositionRdBk]).Value = posOpen;
			CPLLCIO.SaveValue(owner.ConfigurationController, SOLNOTECConstants.fldStateOpen, "{" + $"\"base\":{posOpen}" + "}");

			device.setTiltPosition((int)posOpen);

			owner.Base.timerStart();

		}


		#endregion

		#region events

		public void establishEvents()
		{
			// The open, close and stop events come from the owner; handleMessages raises them
			// through the owner's stateEvent calls.
			owner.beginEvents(String.Empty);

			owner.establishEventsOpenCloseStop();

		}

		#endregion

		#region handle config

		/// <summary>
		/// Unlike the relay, only the flag is read; the auto-close units are not loaded here.
		/// </summary>
		public bool handleHasAuto()
		{
			device.hasAuto = owner.nd.getBool(SOLNOTECConstants.fldHasAuto);
			return device.hasAuto;
		}


		public bool handleHasStop()
		{
			// When promptStop is false, hasStop keeps its current value and forceStop is not
			// consulted.
			if (device.promptStop)
			{
				device.hasStop = owner.nd.getBool(SOLNOTECConstants.fldHasStop) || device.forceStop;
			}
            return device.hasStop;
		}

		public bool handleUseFeedbackOnly()
		{
			// There is no force flag here, so only the configuration field decides feedback-only
			// mode.
			device.useOnlyFeedback = owner.nd.getBool(SOLNOTECConstants.fldFeedbackOnly);
			return device.useOnlyFeedback;
		}
        #endregion

        #region initialize
        // this is executed at startup
        public void handleInitialization()
		{
			try
			{
				onConsole?.Invoke("CPLLCSDKDeviceTriState handleInitialization. item: " + device.Name + " *** ");

				// The saved levels are restored into the readback properties before the toggle
				// event is raised and polling starts.
				posClose = owner.nd.getLong(SOLNOTECConstants.fldStateClose);
				((SOLNOTECProperty<long>)owner.Properties[SOLNOTECConstants.prpClosePositionRdBk]).Value = posClose;

				posOpen = owner.nd.getLong(SOLNOTECConstants.fldStateOpen);
				((SOLNOTECProperty<long>)owner.Properties[SOLNOTECConstants.prpOpenPositionRdBk]).Value = posOpen;

				owner.toggleEvent();
				owner.startPolling();
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceTriState handleInitialization. item: " + device.Name + " *** ", e); }
		}
		#endregion

		#region update properties

		/// <summary>
		/// Adds the stop icon and title and separate open and close titles to the static labels;
		/// the auto-close titles depend on promptAuto rather than hasAuto.
		/// </summary>
		public void updateUIInitialize()
		{
			onConsole?.Invoke(string.Format("{0:s} {1:s}  hasStop {2:b}", "CPLLCSDKDeviceTriState", device.Name, device.hasStop));

			using (var tracker = owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpIconClose]).Value = device.iconClose;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpCloseTitle]).Value = device.uiClose;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpIconStop]).Value = device.iconStop;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpStopTitle]).Value = device.uiStop;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpIconOpen]).Value = device.iconOpen;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpOpenTitle]).Value = device.uiOpen;
				((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpTitle]).Value = device.uiTitle;
				// With isMinutes the seconds title is blanked and the minutes text shown;
				// otherwise the seconds title and seconds text are used.
				if (device.promptAuto)
				{
					((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpAutoTitleSec]).Value = (device.isMinutes ? SOLNOTECConstants.blank : SOLNOTECConstants.titleAutoCloseSec);
					((SOLNOTECProperty<String>)owner.Properties[SOLNOTECConstants.prpAutoClose]).Value = (device.isMinutes ? device.uiAutoMinutes : device.uiAutoSeconds);
				}

			}

			owner.isInitialized = true;
		}

		/// <summary>
		/// Same guards as the relay's updateUI. The feedback image and caption also cover the
		/// moving state, and the show flags for each action are set from the current state, the
		/// device's capabilities and owner.Base.showControls.
		/// </summary>
		public void updateUI()
		{
			try
			{
				onConsole?.Invoke(string.Format("{0:s} {1:s}  _hasError {2:b}  initializing {3:b}  isLicensed {4:b}  isEnabled {5:b}", "CPLLCSDKDeviceTriState", device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled));

				if (owner.Base._hasError) { return; }
				if (owner.initializing) { return; }
				if (!owner.isLicensed) { return; }

				if (!owner.isInitialized)
				{
					updateUIInitialize();
				}

				// exists on all devices

				string _image = string.Empty;
				string _caption = string.Empty;

				// While moving, the motion image is shown, and the caption follows the direction
				// of travel. In feedback-only mode isOn still holds the state being left.
				if (device.isMoving)
				{
					_image = SOLNOTECConstants.titleMove;
					// Example: closing without feedback-only stores isOn true before motion, so
					// !isOn is false and uiClosing is shown; closing with feedback-only leaves
					// isOn false, so the plain isOn test also gives uiClosing.
					_caption = (device.useOnlyFeedback ? device.isOn : !device.isOn) ? device.uiOpening : device.uiClosing;
				}
				else
				{
					_image = !device.isOn ? device.iconOpen : device.iconClose;
					_caption = !device.isOn ? device.uiOpenFeedback : device.uiCloseFeedback;
				}

				// While the owner is disabled, the offline title replaces the caption, but the
				// image still reflects moving or isOn.
				string _detail = !owner.isEnabled ? SOLNOTECConstants.titleOffline : _caption;
				string _note = !owner.isEnabled ? SOLNOTECConstants.titleOfflineNote : string.Empty;

				((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpIconFeedback]).Value = _image;
				((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpInfo]).Value = _note;
				((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpUIFeedback]).Value = _detail;
				((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpFeedbackPrimary]).Value = _detail;

				onConsole?.Invoke(string.Format("{0:s} {1:s}  _isItemMoving {2:b} autoRunning {3:b}", "CPLLCSDKDeviceTriState", device.Name, device.isMoving, device.autoRunning));

				onConsole?.Invoke(string.Format("{0:s} {1:s}  hasOpen {2:b} hasStop {3:b} hasClose {4:b}", "CPLLCSDKDeviceTriState", device.Name, device.hasOpen, device.hasStop, device.hasClose));
                onConsole?.Invoke(string.Format("{0:s} {1:s}  hasOpenTilt {2:b} hasStopTilt {3:b} hasCloseTilt {4:b}", "CPLLCSDKDeviceTriState", device.Name, device.hasOpenTilt, device.hasStopTilt, device.hasCloseTilt));

				onConsole?.Invoke(string.Format("{0:s} {1:s}  hasDevicePosition {2:b} hasDeviceTiltPosition {3:b}", "CPLLCSDKDeviceTriState", device.Name, device.hasSetPosition, device.hasSetTiltPosition));

				onConsole?.Invoke(string.Format("{0:s} {1:s}  hasAuto {2:b}", "CPLLCSDKDeviceTriState", device.Name, device.hasAuto));

				using (var tracker = owner.Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					// Inside the batch the sections are set first, then the feedback values and
					// the show flags.
					owner.Base.setSections();

					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpIconFeedback]).Value = _image;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpInfo]).Value = _note;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpUIFeedback]).Value = _detail;
					((SOLNOTECProperty<string>)owner.Properties[SOLNOTECConstants.prpFeedbackPrimary]).Value = _detail;

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowOpenAction]).Value = (device.isOn && !device.isMoving);
					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowCloseAction]).Value = ((!device.isOn) && (!device.isMoving));

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowStopAction]).Value = device.isMoving || device.autoRunning;

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowAuto]).Value = device.hasAuto && owner.Base.showControls;

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowClosePosAction]).Value = device.hasSetPosition && owner.Base.showControls;

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowOpenTiltAction]).Value = device.hasOpenTilt && owner.Base.showControls;
					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowCloseTiltAction]).Value = device.hasCloseTilt && owner.Base.showControls;
                    ((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowStopTiltAction]).Value = device.hasStopTilt && owner.Base.showControls;

                    ((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowClosePosTiltAction]).Value = device.hasSetTiltPosition && owner.Base.showControls;

                    ((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowCloseSet]).Value = (device.hasClose && owner.Base.showControls);

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowOpenSet]).Value = (device.hasOpen && owner.Base.showControls);

					((SOLNOTECProperty<bool>)owner.Properties[SOLNOTECConstants.prpShowStop]).Value = (device.hasStop && owner.Base.showControls);
				}
			}
			catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceTriState updateUI  Item: " + device.Name + " *** ", e); }

		}
		#endregion
	}
}
