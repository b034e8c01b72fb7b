/*
 * Holds the shared state and the lifecycle steps that every UI extension in this namespace
 * follows. The steps are: link callbacks; establish attributes, properties, actions and events;
 * build the UI text; and initialize and update the UI. Link records the test flag and Name maps to
 * _type. Every other step is an empty virtual method or returns an empty string, so a derived
 * control overrides only the steps it uses, and callers can invoke any step on any control. The
 * callback properties stay null until assigned, and the derived classes invoke them with null
 * checks.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIBase : IDisposable
    {
        #region On Action
        public Action<string> onConsole { get; set; }
        public Action<string, Exception> onException { get; set; }
        #endregion

        #region Event Qualifiers

        internal ICPLLCOwner _owner { get; set; }
        internal SOLNOTECBaseDevice _device { get; set; }

        /// <summary>
        /// Base number from which derived controls build their property, action and event ids.
        /// </summary>
        internal int _id { get; set; }
        /// <summary>
        /// Label used in log text and in action and event names; the button sets it to its text,
        /// and the auto-close control sets it to the device cover type.
        /// </summary>
        internal string _type { get; set; } //Cover
        internal bool _isList { get; set; }
        internal int _number { get; set; }
        internal bool _isTesting { get; set; }
        internal bool _hasEvents { get; set; }
        /// <summary>
        /// Together with _hasEvents, decides whether a press raises the button's event.
        /// </summary>
        internal bool _triggerEvent { get; set; }

        internal bool _hasActions { get; set; }
        internal bool _isInitialized { get; set; }

        #endregion

        #region Overrides

        public virtual void Link(bool isTesting = false)
        {
            _isTesting = isTesting;
        }

        #region Properties

        public virtual string Name
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        #endregion

        public virtual void Dispose()
        {
        }

        #endregion

        #region Attributes           

        public virtual void establishAttributes()
        {
        }

        public virtual void retrieveAttributes()
        {
        }

        public virtual void retrieveAttributes(string value)
        {
        }

        #endregion

        #region Properties

        public virtual void establishProperties()
        {
        }

        #endregion

        #region Actions

        public virtual void establishActions()
        {
        }

        public virtual void establishActions(bool useSet)
        {
        }

        #endregion

        #region Events

        public virtual void establishEvents()
        {
        }

        public virtual void establishEvents(bool useEvents)
        {
        }

        #endregion

        #region UI

        /// <summary>
        /// By default no UI text is returned, so a control that does not override this adds nothing
        /// to the generated layout.
        /// </summary>
        public virtual string createUI(int index,int indent)
        {
            return "";
        }

        public virtual string createUI(int indent)
        {
            return "";
        }

        public virtual void initializeUI(string verb,string icon)
        {
        }
        public virtual void initializeUI()
        {
        }

        #endregion

        #region API

        public virtual void updateDeviceValues()
        {
        }

        public virtual void updateDeviceValues(string value)
        {
        }

        #endregion

        #region UPDATEINTERFACE

        public virtual void updateUI(bool visible = true, bool enable = true)
        {
        }

        #     endregion
    }
}
