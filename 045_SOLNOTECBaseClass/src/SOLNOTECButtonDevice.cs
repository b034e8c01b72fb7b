using System;

namespace SOLNOTEC.BaseClass
{      
    /// <summary>
    /// Button device
    /// </summary>
    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Release is off and press is on by default, so a new button offers only the press command
        /// until hasRelease is set.
        /// </summary>
        bool _hasRelease = false;
        string _pressIcon;
        string _pressText;
        string _pressUI;
        string _pressFeedback;
        /// <summary>
        /// Interned so every button that keeps the default shares one string instance for the
        /// default cover style.
        /// </summary>
        string _coverType = String.Intern("keen_fix");
        bool _hasPress = true;

        /// <summary>
        /// Button device
        /// </summary>
        public SOLNOTECButtonDevice() : base()
        {

        }

        /// <summary>
        /// type of cover to use as button
        /// </summary>
        public string coverType
        {
            get
            {
                return _coverType;
            }
            set
            {
                // Any value is stored as given, including null; no check against known cover
                // styles is made here.
                _coverType = value;
            }
        }

        /// <summary>
        /// Enables the press command on this button
        /// </summary>
        public bool hasPress
        {
            get
            {
                return _hasPress;
            }
            set
            {
                _hasPress = value;
            }
        }

        /// <summary>
        /// Enables the release command on this button
        /// </summary>
        public bool hasRelease
        {
            get
            {
                return _hasRelease;
            }
            set
            {
                _hasRelease = value;
            }
        }

        /// <summary>
        /// icon image SVG to show in UI on a button with the pressText
        /// </summary>
        public string pressIcon
        {
            get
            {
                return _pressIcon;
            }
            set
            {
                _pressIcon = value;
            }
        }

        /// <summary>
        /// Text to show in UI
        /// </summary>
        public string pressText
        {
            get
            {
                return _pressText;
            }
            set
            {
                _pressText  = value;
            }
        }

        /// <summary>
        /// button UI is pressed , true when pressed
        /// </summary>
        public string pressUI
        {
            // Held as a string, not a bool, so callers compare text for the pressed state; it
            // stays null until first set.
            get
            {
                return _pressUI;
            }
            set
            {
                _pressUI = value;
            }
        }

        /// <summary>
        /// button real state , true when pressed
        /// </summary>
        public string pressFeedback
        {
            // Kept apart from pressUI so the shown state in the UI and the real device state can
            // differ until feedback arrives.
            get
            {
                return _pressFeedback;
            }
            set
            {
                _pressFeedback = value;
            }
        }

        /// <summary>
        /// Gets called when the press button gets pressed
        /// </summary>
        public virtual void setPress()
        {   

        }

        /// <summary>
        /// Gets called when the release button gets pressed
        /// </summary>
        public virtual void setRelease()
        {

        }
    }
}
