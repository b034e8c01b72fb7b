/*
 * Shows a PIN entry pop-up and locks or unlocks it, built from one keypad and four buttons (Enter,
 * Cancel, Test, Change) whose IDs follow on from the ID passed in. retrieveAttributes loads the
 * stored and configured codes, and initializeUI then calls showPinCode (locked) or hidePinCode
 * (unlocked) depending on whether a code is configured. Keypad input is kept in pinPrompt. Enter
 * checks it against pinCode and switches to the Test/Change button group, and Change saves the
 * typed value as the new code. hidePinCode starts a timer whose callback, timerStop, calls
 * showPinCode again, so an unlocked panel locks itself after pinSeconds. Link, establishActions
 * and establishProperties pass each call on to the keypad and all four buttons.
 */
using System;

using Crestron.SimplSharp;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
	/// <summary>
	/// Define PIN code attributes and related properties, actions, events, and UIX
	/// </summary>
	public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase {
		#region Action Call Back Delegates
		public Action onPinUnLocked;
		public Action onPinLocked;
		#endregion
		/// <summary>
		/// Replaced on every timerStart or timerExtend after the previous one is disposed, so at
		/// most one lock timer is held here at a time.
		/// </summary>
		protected SOLNOTECTimer _pinTimer { get; set; }
		#region Private Definitions
		private string _attrPinCode_{ get; set; }
		private string _attrPinPrompt_{ get; set; }
		private string _attrPinSeconds_{ get; set; }
		private CPLLCSDKExtensionUIKeypad _pinKeypad_{ get; set; }
		private CPLLCSDKExtensionUIButton _pinButtonEnter_{ get; set; }
		private CPLLCSDKExtensionUIButton _pinButtonCancel_{ get; set; }
		private CPLLCSDKExtensionUIButton _pinButtonTest_{ get; set; }
		private CPLLCSDKExtensionUIButton _pinButtonChange_{ get; set; }
		private string _pinCode_ { get; set; }
		private string _pinConfigured_ { get; set; }
		private string _pinPrompt_ { get; set; }
		private long _pinSeconds { get; set; }
		private string _pPCVisible { get; set; }
		private string _pPCCVisible { get; set; }
		private string _pPCUVisible { get; set; }
		/// <summary>
		/// Matches the five IDs the constructor uses: the keypad plus four buttons.
		/// </summary>
		private int _pinTotalIDs_ { get; set; } = 5;
		private bool _pinVerified_ { get; set; }
		#endregion
		#region Public Definitions
		public string prPCVisible {
			get { return _pPCVisible; }
			set	{ _pPCVisible = value; }
		}
		public string prPCCVisible {
			get { return _pPCCVisible; }
			set	{ _pPCCVisible = value; }
		}
		public string prPCUVisible {
			get { return _pPCUVisible; }
			set	{ _pPCUVisible = value; }
		}
		public bool hasPinCode { get; set; }
		#endregion
		#region Fundamental Functions
		/// <summary>
		/// The three visibility keys and three attribute keys are built from the original id before
		/// it is moved on, so they stay tied to it. With id 20 the keypad gets 20 and Enter,
		/// Cancel, Test and Change get 21 to 24, so any later getID() call returns 24.
		/// </summary>
		public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id)	{
			establishOwner(owner);
			establishDevice(device);
			establishType(getDevice().coverType);
			establishID(id);
			//
			prPCVisible = getID() + pinEntryMode;
			prPCCVisible = getID() + pinCurrentMode;
			prPCUVisible = getID() + pinChangeMode;

			_attrPinPrompt_ = getID() + "-" + attrPinPrompt;
			_attrPinSeconds_ = getID() + "-" + attrPinSeconds;
			_attrPinCode_ = getID() + "-" + attrPinCode;

			_pinKeypad_ = new CPLLCSDKExtensionUIKeypad(getOwner(), getDevice(), getID()) { Name = pinKeypadNum };

			// Each establishID(getID() + 1) must come right before its button, because the button
			// takes its ID from the current getID().
			establishID(getID() + 1);
			_pinButtonEnter_ = new CPLLCSDKExtensionUIButton(getOwner(), getDevice(), new CPLLCSDKUIXButton(), getID()) { Name = pinButtonEnter };
			establishID(getID() + 1);
			_pinButtonCancel_ = new CPLLCSDKExtensionUIButton(getOwner(), getDevice(), new CPLLCSDKUIXButton(), getID()) { Name = pinButtonCancel };
			establishID(getID() + 1);
			_pinButtonTest_ = new CPLLCSDKExtensionUIButton(getOwner(), getDevice(), new CPLLCSDKUIXButton(), getID()) { Name = pinButtonTest };
			establishID(getID() + 1);
			_pinButtonChange_ = new CPLLCSDKExtensionUIButton(getOwner(), getDevice(), new CPLLCSDKUIXButton(), getID()) { Name = pinButtonChange };
			//
			useUI = false;
		}
		public override void Dispose()
		{
			onConsole?.Invoke("End: " + getType() + disposed);
			_pinTimer?.Dispose();
		}
		/// <summary>
		/// Exception handlers are always attached, but console output only when testing. Each call
		/// adds another subscription, so repeated calls raise every handler more than once.
		/// </summary>
		public override void Link(bool isTesting = false)
		{
			onConsole?.Invoke("Begin: " + getType() + calledFrom("Link") + isTesting);
			#region PIN Code
			if (isTesting) _pinKeypad_.onConsole += onConsole;
			_pinKeypad_.onException += onException;
			_pinKeypad_.onValueChanged += _pinKeypad_Changed;
			//
			if (isTesting) _pinButtonEnter_.onConsole += onConsole;
			_pinButtonEnter_.onException += onException;
			_pinButtonEnter_.onButtonPressed += _pinButtonEnter_Pressed;
			//
			if (isTesting) _pinButtonCancel_.onConsole += onConsole;
			_pinButtonCancel_.onException += onException;
			_pinButtonCancel_.onButtonPressed += _pinButtonCancel_Pressed;
			//
			if (isTesting) _pinButtonTest_.onConsole += onConsole;
			_pinButtonTest_.onException += onException;
			_pinButtonTest_.onButtonPressed += _pinButtonTest_Pressed;
			//
			if (isTesting) _pinButtonChange_.onConsole += onConsole;
			_pinButtonChange_.onException += onException;
			_pinButtonChange_.onButtonPressed += _pinButtonChange_Pressed;
			#endregion
		}
		public override void establishActions()
		{
			onConsole?.Invoke("Begin: " + getType() + establishActionsCalled);
			#region PIN Code
			_pinKeypad_.establishActions();
			_pinButtonEnter_.establishActions();
			_pinButtonCancel_.establishActions();
			_pinButtonTest_.establishActions();
			_pinButtonChange_.establishActions();
			#endregion
		}
		public override void establishProperties()
		{
			onConsole?.Invoke("Begin: " + getType() + establishPropertiesCalled);
			#region Visibility Switches
			// These three properties must exist before showPinCode, hidePinCode or the button
			// handlers run, since those cast them to SOLNOTECProperty<bool>.
			getOwner().Properties[prPCVisible]	= new SOLNOTECProperty<bool>(getOwner(), prPCVisible);
			getOwner().Properties[prPCCVisible]	= new SOLNOTECProperty<bool>(getOwner(), prPCCVisible);
			getOwner().Properties[prPCUVisible]	= new SOLNOTECProperty<bool>(getOwner(), prPCUVisible);
			#endregion
			#region PIN Code
			_pinKeypad_.establishProperties();
			_pinButtonEnter_.establishProperties();
			_pinButtonCancel_.establishProperties();
			_pinButtonTest_.establishProperties();
			_pinButtonChange_.establishProperties();
			#endregion
		}
		/// <summary>
		/// Only writes the four display flags on the owner's Base; none of the pop-up properties
		/// change.
		/// </summary>
		public virtual void displaySection(bool pin, bool check, bool save, bool controls)
		{
			onConsole?.Invoke("Begin: " + getType() + displaySectionCalled(pin, check, save, controls));
			#region Prompt Settings
			getOwner().Base.showPin		=	pin;
			getOwner().Base.showCheck		=	check;
			getOwner().Base.showSave		=	save;
			getOwner().Base.showControls	=	controls;
			#endregion
		}
		public void establishEvents(string name = "Pin")
		{
			onConsole?.Invoke("Begin: " + getType() + establishEventsCalled);
			// The lock event's key is the only thing checked, so a second call returns before
			// either event is re-created and leaves useEvents as it was.
			if (getOwner().Events.ContainsKey(eventPinLocked)) return;
			#region Pin Locked & Unlocked
			getOwner().Events[eventPinLocked] = new SOLNOTECEvent(getOwner(), eventPinLocked, name + eventPinLockedDescription, true);
			getOwner().Events[eventPinUnLocked] = new SOLNOTECEvent(getOwner(), eventPinUnLocked, name + eventPinUnLockedDescription, true);
			#endregion
			useEvents = true;
		}
		#endregion
		#region Pin Methods
		public int totalIDs {
			get { return _pinTotalIDs_;  }
			set	{  _pinTotalIDs_ = value; }
		}
		/// <summary>
		/// Locks the panel. It clears verification and the typed value, then shows the pop-up with
		/// the Enter/Cancel group and hides Test/Change. The batched update covers the property
		/// writes and the onPinLocked callback, and the lock event fires only after the batch is
		/// closed and only if establishEvents has run.
		/// </summary>
		public void showPinCode()
		{
			onConsole?.Invoke("Begin: " + showPinCodeCalled + _pinTimer);
			_pinVerified_ = false;
			pinPrompt = string.Empty;
			_pinKeypad_.Value = pinPrompt;
			using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate()) {
				((SOLNOTECProperty<string>)getOwner().Properties[prPCCode]).Value		= pinPrompt;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCVisible]).Value		= true;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCCVisible]).Value	= true;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCUVisible]).Value	= false;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCRequestEntry]).Value	= false;
				onPinLocked?.Invoke();
			};
			if (useEvents) getOwner().Events[eventPinLocked].Trigger();
		}
		/// <summary>
		/// Unlocks the panel. It has the same reset as showPinCode but hides the pop-up, sets the
		/// request-entry property to true, and then starts the relock timer. That timer is only
		/// created when hasPinCode is true.
		/// </summary>
		public void hidePinCode()
		{
			onConsole?.Invoke("Begin: " + hidePinCodeCalled + _pinTimer);
			_pinVerified_ = false;
			pinPrompt = string.Empty;
			_pinKeypad_.Value = pinPrompt;
			using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate()) {
				((SOLNOTECProperty<string>)getOwner().Properties[prPCCode]).Value		= pinPrompt;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCVisible]).Value		= false;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCCVisible]).Value		= false;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCUVisible]).Value		= false;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCRequestEntry]).Value	= true;
				onPinUnLocked?.Invoke();
			};
			if (useEvents) getOwner().Events[eventPinUnLocked].Trigger();
			timerStart();
		}
		/// <summary>
		/// The stored-code entry is added before the hasUi and promptPin checks. The prompt entry
		/// and the seconds entry (default 10) are added only when both checks pass.
		/// </summary>
		public override void establishAttributes()
		{
			onConsole?.Invoke("Begin: " + getType() + establishAttributesCalled + getDevice().hasUi + getDevice().promptPin);
			getOwner().nd.addData<string>(_attrPinCode_, string.Empty);
			if (!getDevice().hasUi) return;
			if (!getDevice().promptPin) return;
			getOwner().nd.addString(_attrPinPrompt_, pinEnterCurrentCodeName, pinEnterCurrentCodeDescription, string.Empty, getDevice().forcePin);
			getOwner().nd.addNumber(_attrPinSeconds_, pinSecondsName, pinSecondsDescription, 10, true);
		}
		/// <summary>
		/// hasPinCode depends only on the configured prompt value. A saved code takes precedence,
		/// and the configured value is used only when nothing was saved: with saved empty and
		/// configured "1234", pinCode becomes "1234"; with saved "9999" and configured "1234", it
		/// stays "9999".
		/// </summary>
		public override void retrieveAttributes()
		{
			onConsole?.Invoke("Begin: " + getType() + retrieveAttributesCalled + getDevice().hasUi + getDevice().promptPin);
			pinCode = getOwner().nd.getString(_attrPinCode_);
			pinConfigured = getOwner().nd.getString(_attrPinPrompt_);
			pinSeconds = getOwner().nd.getLong(_attrPinSeconds_);
			hasPinCode = !string.IsNullOrEmpty(pinConfigured);
			if (string.IsNullOrEmpty(pinCode)) pinCode = pinConfigured;
			onConsole?.Invoke("End: " + getType() + " hasPinCode: " + hasPinCode);
		}
		private string pinCode {
			get { return _pinCode_;  }
			set	{  _pinCode_ = value; }
		}
		private string pinConfigured {
			get { return _pinConfigured_;  }
			set	{  _pinConfigured_ = value; }
		}
		private string pinPrompt {
			get { return _pinPrompt_;  }
			set	{  _pinPrompt_ = value; }
		}
		private long pinSeconds	{
			get { return _pinSeconds;  }
			set	{  _pinSeconds = value; }
		}

		/// <summary>
		/// Does nothing without a configured code. Otherwise it replaces any running timer with one
		/// that calls timerStop after pinSeconds, narrowed to int. It also sets _forceNew_ so that
		/// timerExtend may restart the timer.
		/// </summary>
		public void timerStart() {
			onConsole?.Invoke("Begin: " + getType() + timerStartCalled + hasPinCode);
			if (!hasPinCode) return;
			_pinTimer?.Dispose();
			_pinTimer = new SOLNOTECTimer(timerStop, (int)pinSeconds, false, false);
			_forceNew_ = true;
		}
		/// <summary>
		/// True from timerStart until timerStop, and it gates timerExtend: once the panel has
		/// relocked, timerExtend cannot restart the countdown until hidePinCode runs again.
		/// </summary>
		private bool _forceNew_ { get; set; }
		/// <summary>
		/// Restarts the full pinSeconds countdown without changing _forceNew_, so activity while
		/// unlocked delays the relock.
		/// </summary>
		public void timerExtend() {
			onConsole?.Invoke("Begin: " + getType() + timerExtendCalled(hasPinCode, _forceNew_));
			if (!hasPinCode || !_forceNew_) return;
			_pinTimer?.Dispose();
			_pinTimer = new SOLNOTECTimer(timerStop, (int)pinSeconds, false, false);
		}
		/// <summary>
		/// The timer callback. It clears _forceNew_, releases the timer and relocks the panel
		/// through showPinCode.
		/// </summary>
		public void timerStop() {
			onConsole?.Invoke("Begin: " + getType() + calledFrom("timerStop"));
			_forceNew_ = false;
			_pinTimer?.Dispose();
			showPinCode();
		}
		#endregion
		#region UIX Methods
		/// <summary>
		/// Nests the markup as follows: an outer group bound to prPCVisible holds the keypad, then
		/// a group bound to prPCCVisible with Enter and Cancel, then a group bound to prPCUVisible
		/// with Test and Change. Each Begin is closed by its matching End, innermost first.
		/// </summary>
		public string createUI() {
			onConsole?.Invoke("Begin: " + getType() + calledFrom("createUI"));

			return
				// This is the pop-up wrapper to create the pin entry pop-up
				CPLLCSDKUIX.uiControlGroupBegin(prPCVisible, 12) +
				// Create the virtual keypad
				_pinKeypad_.createUI(keypadPrompt, pinInitialEmpty, 15) +
				CPLLCSDKUIX.uiButtonGroupBegin(prPCCVisible, 15) +
					_pinButtonEnter_.createUI(18, false, false) +
					_pinButtonCancel_.createUI(18, false, false) +
				CPLLCSDKUIX.uiButtonGroupEnd(15) +
				CPLLCSDKUIX.uiButtonGroupBegin(prPCUVisible, 15) +
					_pinButtonTest_.createUI(18, false, false) +
					_pinButtonChange_.createUI(18, false, false) +

				CPLLCSDKUIX.uiButtonGroupEnd(15) +
				// Close the pin entry pop-up
				CPLLCSDKUIX.uiControlGroupEnd(12);
		}
		/// <summary>
		/// Needs retrieveAttributes to have set hasPinCode, because that choice alone picks the
		/// starting state, locked or unlocked.
		/// </summary>
		public override void initializeUI()
		{
			onConsole?.Invoke("Begin: " + getType() + calledFrom("initializeUI") + hasPinCode);
			if (hasPinCode) showPinCode(); else hidePinCode();
			_pinKeypad_.initializeUI();
			_pinButtonEnter_.initializeUI(buttonEnterName, buttonEnterDescription);
			_pinButtonCancel_.initializeUI(buttonCancelName, buttonCancelDescription);
			_pinButtonTest_.initializeUI(buttonTestName, buttonTestDescription);
			_pinButtonChange_.initializeUI(buttonChangeName, buttonChangeDescription);
			useUI = true;
		}
		/// <summary>
		/// visible and enabled are only logged; the keypad and buttons are always updated with
		/// their own defaults.
		/// </summary>
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke("Begin: " + getType() + updateUICalled(_pinTimer, visible, enabled, useUI));
			if (!useUI) initializeUI();
			_pinKeypad_?.updateUI();
			_pinButtonEnter_?.updateUI();
			_pinButtonCancel_?.updateUI();
			_pinButtonTest_?.updateUI();
			_pinButtonChange_?.updateUI();
		}
		#endregion
		#region Private Delegates
		/// <summary>
		/// Every keypad change is copied into pinPrompt and into the code property, so the Enter,
		/// Cancel and Change handlers act on the latest typed value.
		/// </summary>
		private void _pinKeypad_Changed(string value)	{
			pinPrompt = value;
			onConsole?.Invoke("Begin: " + getType() + pinCurrentValue);
			((SOLNOTECProperty<string>)getOwner().Properties[prPCCode]).Value = pinPrompt;
		}
		private void _pinButtonEnter_Pressed()	{
			onConsole?.Invoke("Begin: " + getType() + pinButtonEnterPressed);
			// The comparison uses current-culture rules and ignores case. When the value does not
			// match, nothing happens and the Enter/Cancel group stays visible.
			if (string.Equals(pinPrompt, pinCode, StringComparison.CurrentCultureIgnoreCase)) {
					_pinVerified_ = true;
					using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate()) {
						((SOLNOTECProperty<bool>)getOwner().Properties[prPCCVisible]).Value	= false;
						((SOLNOTECProperty<bool>)getOwner().Properties[prPCUVisible]).Value	= true;
					}
			}
		}
		private void _pinButtonCancel_Pressed()	{ 
			onConsole?.Invoke("Begin: " + getType() + pinButtonCancelPressed);
			// Cancel unlocks only when the typed value matches the code; otherwise the press has
			// no effect.
			if (string.Equals(pinPrompt, pinCode, StringComparison.CurrentCultureIgnoreCase)) hidePinCode();
		}
		/// <summary>
		/// Returns from the Test/Change group to Enter/Cancel and drops verification, so Change
		/// stops working until Enter succeeds again.
		/// </summary>
		private void _pinButtonTest_Pressed()	{
			onConsole?.Invoke("Begin: " + getType() + pinButtonTestPressed);
			_pinVerified_ = false;
			using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate()) {
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCCVisible]).Value	= true;
				((SOLNOTECProperty<bool>)getOwner().Properties[prPCUVisible]).Value	= false;
			}
		}
		/// <summary>
		/// Works only after a successful Enter. Whatever is in the keypad at that moment becomes
		/// the new code: it is saved to the configuration under the stored-code key and the panel
		/// is unlocked.
		/// </summary>
		private void _pinButtonChange_Pressed()	{ 
			onConsole?.Invoke("Begin: " + getType() + pinButtonChangePressed);
			if (!_pinVerified_) return;
			pinCode = pinPrompt;
			CPLLCIO.SaveValue(getOwner().Base.ConfigurationController, _attrPinCode_, pinCode);
			hidePinCode();
		}
		#endregion
	}
}
