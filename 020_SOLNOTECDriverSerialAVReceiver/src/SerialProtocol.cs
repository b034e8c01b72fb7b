/*
 * Implements the receiver's serial protocol, whose lines, judging by the examples, carry a lead
 * character, two digits, a four-letter parameter and a value, ending in a carriage return.
 * Outgoing commands are framed with "#10" and "\r" and refused while isLicensed is false.
 * AbsoluteValidator maps replies for MPWR, MMUT, MVOL and MSRC to command groups for the base
 * class, and volume replies reach DeConstructVolume. Volume travels as a 0–100 level mapped
 * linearly onto -80 to +12 dB and sent as 1000 plus tenths of a dB. The Analog object ramps that
 * level between a volume press and its release.
 */
extern alias SSPI;
extern alias SOLNOTECSupport;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using System;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;
using SSPI::Crestron.SimplSharp;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.ObjectPooling;
using System.Linq;
using SOLNOTECSupport::SOLNOTEC.Support;

namespace SOLNOTEC.Driver.Serial.AVReceiver
{
	public class SerialProtocol : AAVReceiverProtocol
	{
		/// <summary>
		/// Starts true so commands flow until the driver reports license expiry.
		/// </summary>
		public bool isLicensed { get; set; }=true;
		public Action<string, string> onStrings;
		public Action<string, bool> onBools;
		public Action<string, ushort> onUShorts;
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		/// <summary>
		/// dB range that the 0–100 volume level is spread over.
		/// </summary>
		private const double low  = -80.0;  //Pulled these values from lexicon C:\Program Files (x86)\Lexicon\Lexicon XML Customizer\devices
		private const double high = 12.0;
		/// <summary>
		/// Wire values for low and high: 1000 + (-80 × 10) = 200 and 1000 + (12 × 10) = 1120.
		/// </summary>
		private const int dLow =  200;
		private const int dHigh = 1120;

		public SerialProtocol(ISerialTransport transport, byte id) : base(transport, id)
		{
			// Create the custom response validator
			ResponseValidation = new AbsoluteValidator(ValidatedData, this);
			(ResponseValidation as AbsoluteValidator).onConsole+= (l) => { onConsole?.Invoke(l); };
			ValidatedData.PowerOnPollingSequence = new StandardCommandsEnum[]  //Make sure controller reports status of these events at power on to driver 
			{
				StandardCommandsEnum.ZoneStatus + Zones.All,
				StandardCommandsEnum.VolumeStatus
			};
			// Bounded by the base class's MaxVolume and MinVolume; each value it reports is sent
			// on through SetVolume.
			_volume = new Analog() { Max = (ushort)MaxVolume,Min = (ushort)MinVolume };
			_volume.onAnalog += handleVolumeAnalog;
		}

		public IBasicAvr Owner { get; set; }
		private Analog _volume { get; set; }
		/// <summary>
		/// Remembers the direction of the last press so ReleaseVolume stops the same ramp.
		/// </summary>
		private bool _volumeUp { get; set; }

		#region Comprehensive inheritance of Set/Get attribute methods
		public override void SetUserAttribute(string attributeId, bool attributeValue)
		{
			// Forwards the attribute to the driver; a throw from its handler is caught and
			// reported rather than reaching the caller.
			try
			{
				onBools?.Invoke(attributeId, attributeValue);
			}
			catch (Exception ex)
			{
				onException?.Invoke("onBools", ex);
			}
		}
		public override void SetUserAttribute(string attributeId, ushort attributeValue)
		{
			try
			{
				onUShorts?.Invoke(attributeId, attributeValue);
			}
			catch (Exception ex)
			{
				onException?.Invoke("onUShorts", ex);
			}
		}
		public override void SetUserAttribute(string attributeId, string attributeValue)
		{
			try
			{
				onStrings?.Invoke(attributeId, attributeValue);
			}
			catch (Exception ex)
			{
				onException?.Invoke("onStrings", ex);
			}
		}
		#endregion

		protected override bool PrepareStringThenSend(CommandSet commandSet)
		{
			onConsole?.Invoke(string.Format("PSTS: {0} {1}", commandSet.Command, isLicensed));
			// Returning false means the command is not sent.
			if (!isLicensed) return false;
			commandSet.Command = constants.BOL + commandSet.Command + constants.CEOL;
			return base.PrepareStringThenSend(commandSet);
		}

		public override void PressVolumeUp()
		{
			onConsole($"PRESS UP **************");
			_volumeUp = true;
			_volume.Raise(true);
		}
		public override void PressVolumeDown()
		{
			onConsole($"PRESS DOWN **************");
			_volumeUp = false;
			_volume.Lower(true);
		}
		public override void ReleaseVolume()
		{
			if (_volumeUp) _volume.Raise(false);
			else _volume.Lower(false);
		}
		private void handleVolumeAnalog(ushort volume)
		{
			SetVolume(volume);
		}

		public override void SetVolume(uint volume)
		{
			// While unlicensed, nothing is sent and no volume event fires.
			if (!isLicensed) return;
			if (MuteIsOn)
				MuteOff();

			// Keeps the ramp object in step when the volume is set directly, so a later press
			// starts from here.
			if (volume != _volume.uShortValue)
				_volume.uShortValue = (ushort)volume;
			// Example: volume 50 gives v = 92 × 0.5 − 80 = −34.0 and d = 1000 − 340 = 660, sent as
			// "#10MVOL0660\r".
			double v = (((high - low) * (volume / 100.0)) + low);
			int d = (int)(1000.0 + (v * 10.0)); //Lexicon protocol for send is 1000 plus dB value to nearest 1/10th of db
			onConsole?.Invoke(string.Format("SetVolume {0}:{1}:{2:0000}",volume,v,d));
			string cmd = string.Format("{0}MVOL{1:0000}{2}", constants.BOL, d, constants.EOL);
			// Sent straight on the transport, bypassing PrepareStringThenSend, so the framing is
			// added here.
			Transport.Send(cmd, null);
			
			// The commanded level is reported at once, without waiting for the receiver's reply.
			UnscaledVolumeIs = volume;
			Volume myVolume = new Volume()
			{
				MuteIsOn = this.MuteIsOn,
				VolumeIs = volume
			};
			FireEvent(AvrStateObjects.Volume, myVolume);
		}
		protected override void DeConstructVolume(string response)
		{
			onConsole?.Invoke("DeV "+response);
			//@10MVOL1200:^
			//1200..118
			//1000

			//@10MVOL0766:^
			//766..56
			//1000
			try
			{
				// The response starts at the parameter ("MVOL…"), as passed on by the validator,
				// so characters 4–7 are the digits.
				string resp = response.Substring(4, 4); //Get four characters following "MVOL"
				int value = Convert.ToInt32(resp);
				// Inverse of SetVolume: 660 gives (460 / 920) × 100 = 50; values above 1120 map
				// above 100.
				uint volume = (uint)Math.Round(((value - dLow) / ((double)dHigh - dLow)) * 100);
				// Keeps the ramp object in step so the next press starts from the reported level.
				_volume.uShortValue = (ushort)volume;

				UnscaledVolumeIs = volume;
				Volume myVolume = new Volume()
				{
					MuteIsOn = this.MuteIsOn,
					VolumeIs = volume
				};
				FireEvent(AvrStateObjects.Volume, myVolume);
			}
			catch (Exception ex)
			{
				onException?.Invoke("DeconstructVolume", ex);
			}
		}
	}

	public class AbsoluteValidator : ResponseValidation
	{
		public Action<string> onConsole;
		public AbsoluteValidator(DataValidation dataValidation, SerialProtocol protocol) : base(dataValidation)
		{
			_dataValidation = dataValidation;
		}
		private DataValidation _dataValidation { get; set; }
		private SerialProtocol _protocol { get; set; }

		public override ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup)
		{
			ValidatedRxData validatedData = new ValidatedRxData(false, null);

			// Partial lines without the carriage return come back not ready.
			if (!response.EndsWith(constants.EOL)) return validatedData;  // end of line marker "\r"
			onConsole?.Invoke("VR "+response);
			//@10MPWR0001:^
			//@10MVOL1200:^
			//@10MMUT0000:^
			//@10MSRC0000:^
			string resp=response.TrimEnd(constants.CEOL); //Remove the "\r"
			// Any noise before the lead character is dropped.
			int p = resp.IndexOfAny(new[] { '@', '#' }); //Drop anything before the "@" or "#"
			// From the lead character onward, characters 3 to 6 are the four-letter parameter and
			// the rest is passed on as Data.
			string strB = resp.Substring(p, resp.Length - p);
			// Example: "@10MVOL0660" gives parm "MVOL" and value "MVOL0660".
			string parm = strB.Substring(3, 4);
			string value = strB.Substring(3, strB.Length - 3);
			onConsole?.Invoke("VRX "+parm+" "+value);
			switch (parm)
			{
				case ("MPWR"):
					validatedData.CommandGroup = CommonCommandGroupType.Power;
					break;
				case ("MMUT"):
					validatedData.CommandGroup = CommonCommandGroupType.Mute;
					break;
				case ("MVOL"):
					validatedData.CommandGroup = CommonCommandGroupType.Volume;
					break;
				case ("MSRC"):
					validatedData.CommandGroup = CommonCommandGroupType.InputSource;
					break;
				default:
					// Any other parameter is returned not ready and is ignored.
					return validatedData;
			}
			validatedData.Ready = true;
			validatedData.Data = value;
			return validatedData;
		}
	}

	public static class constants
	{
		public const string BOL = "#10";
		public const string EOL = "\r";
		/// <summary>
		/// Same character as EOL in char form, for TrimEnd and for appending in
		/// PrepareStringThenSend.
		/// </summary>
		public const char CEOL = (char)13;
	}
}
