/*
 * Holds what the bridge lists for one device: its ID, name, type and the names of the actions it
 * supports. BondBridgeLight checks Actions by name to set its capabilities, and ToString gives a
 * one-line form for logs.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
	public class BondBridgeEntry
	{
		private string m_id;
		private string m_name;
		private BondBridgeDeviceTypes m_type;
		/// <summary>
		/// Starts as an empty list so Contains works before any actions are assigned.
		/// </summary>
		private List<string> m_actions = new List<string>();

		#region Constructor

		public BondBridgeEntry() { }

		#endregion

		#region Properties

		public string ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public BondBridgeDeviceTypes Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		public List<string> Actions
		{
			get { return m_actions; }
			set { m_actions = value; }
		}

		#endregion

		#region Public Methods

		public override string ToString()
		{
			return string.Format("[BondBridgeDevice: id={0}, name={1}, type={2}]", ID, Name, Type);
		}

		#endregion
	}
}
