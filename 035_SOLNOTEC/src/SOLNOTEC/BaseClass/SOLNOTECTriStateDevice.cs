/*
 * Describes a device that moves between open and closed, with optional positioning and tilt. Open
 * and close times, transition labels and capability flags are stored values with defaults. Every
 * command, including open, close, stop, position, tilt and presets, is an empty virtual method. A
 * subclass overrides the commands it supports and uses the flags to report which ones those are.
 */
using System;
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		/// <summary>
		/// Defaults to true, so a new instance reports an in-between transition unless told
		/// otherwise.
		/// </summary>
		bool _hasTransition = true;
		/// <summary>
		/// Both times start at 10. No unit is defined here, and nothing in this class reads them.
		/// </summary>
		Int64 _openTime = 10;
		Int64 _closeTime = 10;
		/// <summary>
		/// Default labels for the two moving states. They are plain strings, so they can be
		/// replaced, for example for another language.
		/// </summary>
		string _uiOpening = "Opening";
		string _uiClosing = "Closing";
		/// <summary>
		/// Capability flags all start false. The commands below run whatever these say, because no
		/// method checks them.
		/// </summary>
		bool _hasNothing;
		bool _hasSetPosition;
		bool _hasOpenTilt;
		bool _hasCloseTilt;
		bool _hasStopTilt;
		bool _hasSetTiltPosition;
		/// <summary>
		/// A plain flag. No command here sets or clears it, so overrides must keep it current.
		/// </summary>
		bool _isMoving;

		public SOLNOTECTriStateDevice()
		{
		}

		public bool hasTransition
		{
			get { return this._hasTransition; }
			set { this._hasTransition = value; }
		}
		public Int64 openTime
		{
			get { return this._openTime; }
			set { this._openTime = value; }
		}
		public Int64 closeTime
		{
			get { return this._closeTime; }
			set { this._closeTime = value; }
		}
		public string uiOpening
		{	
			get { return this._uiOpening; }
			set { this._uiOpening = value; }
		}
		public string uiClosing
		{
			get { return this._uiClosing; }
			set { this._uiClosing = value; }
		}
		public bool hasNothing
		{
			get { return this._hasNothing; }
			set { this._hasNothing = value; }
		}
		public bool hasSetPosition
		{
			get { return this._hasSetPosition; }
			set { this._hasSetPosition = value; }
		}
		public bool hasOpenTilt
		{
			get { return this._hasOpenTilt; }
			set { this._hasOpenTilt = value; }
		}
		public bool hasCloseTilt
		{
			get { return this._hasCloseTilt; }
			set { this._hasCloseTilt = value; }
		}
		public bool hasStopTilt
		{
			get { return this._hasStopTilt; }
			set { this._hasStopTilt = value; }
		}
		public bool hasSetTiltPosition
		{
			get { return this._hasSetTiltPosition; }
			set { this._hasSetTiltPosition = value; }
		}
		public bool isMoving 
		{
			get { return this._isMoving; }
			set { this._isMoving = value; }
		}

		public virtual void setRetract()
		{
		}
		public virtual void setExtend()
		{
		}
		public virtual void setOpen()
		{
		}
		/// <summary>
		/// setOpening and setClosing sit apart from setOpen and setClose. Together with uiOpening
		/// and uiClosing, they let a subclass treat the moving states on their own.
		/// </summary>
		public virtual void setOpening()
		{
		}
		public virtual void setClosing()
		{
		}
		public virtual void setClose()
		{
		}
		public virtual void setStop()
		{
		}
		public virtual void setPosition(Int32 position)
		{
		}
		public virtual void setTiltOpen()
		{
		}
		public virtual void setTiltClose()
		{
		}
		public virtual void setTiltStop()
		{
		}
		/// <summary>
		/// The base ignores position. Overrides set the valid range, as setPosition does for the
		/// main axis.
		/// </summary>
		public virtual void setTiltPosition(Int32 position)
		{
		}
		public virtual void setPreset(Int32 preset)
		{
		}
		/// <summary>
		/// Presets can be chosen by number or by name. Both overloads, like setRecall and setStore,
		/// are empty here.
		/// </summary>
		public virtual void setPreset(string preset)
		{
		}
		public virtual void setRecall()
		{
		}
		public virtual void setStore()
		{
		}
	}
}
