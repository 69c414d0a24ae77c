/*
 * Runs a Modbus RTU slave on a serial port. StartModbusSlaveNetwork opens the port, registers one
 * slave with a fresh data store under UnitId, and then awaits the listen loop until the caller's
 * token is cancelled or the loop fails. IsConnected is true only while that loop is running, and
 * the port is disposed on every exit because it lives in a using block.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;
using NModbus;
using NModbus.Data;
using NModbus.IO;
using NModbus.Serial;
using System.Reflection;
using System.IO.Ports;
using System;

namespace WelnoRio.Communications.Modbus
{
	/// <summary>
	/// ModbusRTU communication
	/// </summary>
	[Serializable]
	public class ModbusRtu : ModbusBase
	{
		// Private Variables
		bool m_bConnected = false;

		[XmlIgnore]
		public override bool IsConnected 
		{ 
			get 
			{ 
				return m_bConnected; 
			} 
		}

		#region Public_Properties
		/// <summary>
		/// XmlAttribute values override these defaults when the object is deserialized.
		/// </summary>
		[XmlAttribute]
		public string PortName { get; set; } = "COM1";

		[XmlAttribute]
		public int BaudRate { get; set; } = 38400;

		[XmlAttribute]
		public byte UnitId { get; set; } = 88;
		#endregion

		/// <summary>
		/// Standard constructor for ModbusRTU
		/// </summary>
		public ModbusRtu()
		{
		}

		// Disconnect
		public override void Disconnect()
		{
			// Cancelling the token ends the pending ListenAsync, after which
			// StartModbusSlaveNetwork clears IsConnected and closes the port.
			if (m_cts != null)
				m_cts.Cancel();
		}

		// COnnection string
		public override string ConnectionString()
		{
			return PortName;
		}

		// Start Slave Network
		public override async Task<bool> StartModbusSlaveNetwork(CancellationTokenSource cts)
		{
			if (string.IsNullOrEmpty(PortName))
				return false;

			using (SerialPort slavePort = new SerialPort(PortName))
			{
				slavePort.BaudRate = this.BaudRate;

				try
				{
					slavePort.Open();
				}
				catch
				{
					// A failure to open, such as a busy or missing port, returns false without
					// logging.
					return false;
				}

				if (!slavePort.IsOpen)
					return false;

				SerialPortAdapter adapter = new SerialPortAdapter(slavePort);
				log.Info(String.Format("Serial port opened at {0}:{1}", slavePort.PortName, UnitId ));
				IModbusFactory factory = new ModbusFactory();
				IModbusSlaveNetwork network;
				try
				{
					network = factory.CreateRtuSlaveNetwork(adapter);
				}
				catch (Exception exc)
				{
					log.Error("Unable to create slave network due to " + exc.Message);
					slavePort.Close();
					m_bConnected = false;
					return false;
				}

				try
				{
					ISlaveDataStore dataStore = new SlaveDataStore();
					// _slave is shared with the base-class helpers, which also need m_bConnected,
					// set just below.
					_slave = factory.CreateSlave(UnitId, dataStore);
					network.AddSlave(_slave);
				}
				catch (Exception exc)
				{
					log.Error("Unable to create/add slaves due to " + exc.Message);
					slavePort.Close();
					m_bConnected = false;
					return false;
				}

				m_bConnected = true;
				// The caller keeps this source so it can stop the loop, and Disconnect cancels the
				// same instance.
				m_cts = cts;
				try
				{
					await network.ListenAsync(m_cts.Token);
				}
				catch (OperationCanceledException oc)
				{
					log.Info("shutting down Modbus connection (" + oc.Message + ")");
					network.RemoveSlave(UnitId);
					slavePort.Close();
					m_bConnected = false;
					return false;
				}
				catch (Exception e2)
				{
					log.Warn("failed to start modbus slave network (" + e2.Message + ")");
					network.RemoveSlave(UnitId);
					slavePort.Close();
					m_bConnected = false;
					return false;
				}

				// Reached only when ListenAsync finishes without throwing; this is the one path
				// that returns true.
				m_bConnected = false;
				return true;
			}
		}

		// Logger
		private static readonly ILog log 
			= LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
