/*
 * Gives UI extensions shared state and a no-op lifecycle. Link records the testing flag, Dispose
 * and the establish, retrieve, initialize and update steps do nothing, and both createUI overloads
 * return an empty string. Subclasses override or overload only the steps they need. The owner
 * reference and the testing, events, actions and initialized flags live here, and each subclass
 * sets them in its own steps.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIBase : System.IDisposable
    {
        internal ICPLLCOwner _owner { get; set; }
        internal bool _isTesting { get; set; }
        internal bool _hasEvents { get; set; }
        internal bool _triggerEvent { get; set; }
        internal bool _hasActions { get; set; }
        internal bool _isInitialized { get; set; }

        #region Events
        public System.Action<string> onConsole;
        public System.Action<string, System.Exception> onException;
        #endregion
        #region Overrides - Events
        /// <summary>
        /// An override that replaces Link without calling it must set _isTesting itself.
        /// </summary>
        public virtual void Link(bool isTesting = false)
        {
            _isTesting = isTesting;
        }
        public virtual void Dispose()
        { }
        #endregion
        #region Overrides - Attributes
        public virtual void establishAttributes()
        { }
        public virtual void retrieveAttributes()
        { }
        #endregion
        #region Overrides - Properties
        public virtual void establishProperties()
        { }
        #endregion
        #region Overrides - Actions
        public virtual void establishActions()
        { }
        #endregion
        #region Overrides - Events
        public virtual void establishEvents()
        { }
        public virtual void establishEvents(bool useEvents)
        { }
        #endregion
        #region Overrides - UI
        public virtual string createUI(int index, int indent)
        { return ""; }
        public virtual string createUI(int indent) { return ""; }
        public virtual void initializeUI(string verb, string icon) { }
        public virtual void initializeUI() { }
        public virtual void updateUI(bool visible = true, bool enable = true) { }
        #endregion
    }
}
