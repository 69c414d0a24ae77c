/*
 * Runs a Modbus TCP slave. StartModbusSlaveNetwork starts a TcpListener on IpAddress and port 502,
 * registers one slave with a fresh data store under UnitId, and hands off to Start, which awaits
 * the listen loop until the token is cancelled or the loop fails. IsConnected is true only while
 * Start is listening, and Disconnect both cancels the token and clears the flag at once.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;
using NModbus;
using NModbus.Data;
using System.Reflection;

namespace WelnoRio.Communications.Modbus
{
	/// <summary>
	/// ModbusTCP communication
	/// </summary>
	[Serializable]
	public class ModbusTcp : ModbusBase
	{
		// Public Variables
		[XmlAttribute] 
		public string Address
		{
			get
			{
				return IpAddress?.ToString();
			}
			set
			{
				// When the text does not parse, TryParse leaves address null, so IpAddress becomes
				// null and Address then reads back as null.
				IPAddress address;
				IPAddress.TryParse(value, out address);
				IpAddress = address;
			}
		}

		/// <summary>
		/// This is a field rather than a property and has no initializer, so it is 0 unless set or
		/// deserialized.
		/// </summary>
		[XmlAttribute]
		public byte UnitId;

		// Private Variables
		private bool m_bConnected = false;

		[XmlIgnore]
		public override bool IsConnected 
		{ 
			get 
			{ 
				return m_bConnected; 
			} 
		}	

		[XmlIgnore]
		public IPAddress IpAddress { get; set; } = new IPAddress(new byte[] { 10, 10, 10, 100 });

		/// <summary>
		/// Standard constructor for ModbusTCP
		/// </summary>
		public ModbusTcp()
		{
		}

		// Connection string
		public override string ConnectionString()
		{
			return Address;
		}

		// Disconnect
		public override void Disconnect()
		{
			// reset the trigger and quit
			if (m_cts != null)
				m_cts.Cancel();

			m_bConnected = false;
		}

		// start network
		public override async Task<bool> StartModbusSlaveNetwork(CancellationTokenSource cts)
		{
			// 502 is the standard Modbus TCP port, and here it is fixed rather than configurable.
			int port = 502;

			m_cts = cts;

			// Create listener
			TcpListener stl = null;
			try
			{
				stl = new TcpListener(IpAddress, port);
				stl.Start();
				log.Info(string.Format("Tcp listener started on {0}:{1}", IpAddress, port ));
			}
			catch (Exception e)
			{
				log.Error(string.Format("Unable to start Tcp listener on {0}:{1} due to {2}", IpAddress, port, e.Message));
				m_bConnected = false;
				return false;
			}

			// Create a modbus factory
			IModbusFactory factory = new ModbusFactory();
			IModbusSlaveNetwork msn = null;
			try
			{
				msn = factory.CreateSlaveNetwork(stl);
			}
			catch (Exception e)
			{
				log.Error("Unable to create slave network due to " + e.Message);
				stl.Stop();
				m_bConnected = false;
				return false;
			}

			// Create and Add the slave
			try
			{
				// Add the slave
				ISlaveDataStore dataStore = new SlaveDataStore();
				_slave = factory.CreateSlave(UnitId, dataStore);
				msn.AddSlave(_slave);
			}
			catch (Exception e)
			{
				log.Error("Unable to create/add slaves due to " + e.Message);
				stl.Stop();
				m_bConnected = false;
				return false;
			}

			// Start
			bool bListened = await Start(msn, stl);
			// Cleared again after Start so that the flag is false on every return path.
			m_bConnected = false;
			
			// Return
			return bListened;
		}

		// Listen with cancellation token
		protected async Task<bool> Start( IModbusSlaveNetwork msn, TcpListener stl)
		{
			// Set before awaiting so that writes and reads through the base class are accepted
			// while the network listens.
			m_bConnected = true;
			try
			{
				await msn.ListenAsync(m_cts.Token);
			}
			catch (OperationCanceledException oc)
			{
				log.Info("shutting down Modbus connection (" + oc.Message + ")");
				msn.RemoveSlave(this.UnitId);
				stl.Stop();
				m_bConnected = false;
				return false;
			}
			catch (Exception e2)
			{
				log.Warn("failed to start modbus slave network (" + e2.Message + ")");
				msn.RemoveSlave(this.UnitId);
				stl.Stop();
				m_bConnected = false;
				// Cancelling here signals the failure to any other code holding the same token
				// source.
				m_cts.Cancel();
				return false;
			}

			return true;

		}

		// Logger
		private static readonly ILog log 
			= LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}

}
