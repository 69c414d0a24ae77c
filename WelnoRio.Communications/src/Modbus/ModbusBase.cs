/*
 * Holds the shared state and the write/read helpers for a Modbus slave whose data store other code
 * fills and reads, while ModbusRtu and ModbusTcp supply the transport. A subclass's
 * StartModbusSlaveNetwork creates _slave and the CancellationTokenSource it listens on, and sets
 * IsConnected. Until then, every helper here logs and returns without touching registers.
 * Disconnect cancels that source, which ends the listen loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;
using NModbus;

namespace WelnoRio.Communications.Modbus
{
	/// <summary>
	/// XmlInclude lets XmlSerializer write and read ModbusTcp and ModbusRtu instances through a
	/// ModbusBase reference.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(ModbusTcp))]
	[XmlInclude(typeof(ModbusRtu))]
	public class ModbusBase
	{
		[NonSerialized]
		[XmlIgnore]
		protected IModbusSlave _slave;

		[XmlIgnore]
		protected CancellationTokenSource m_cts;

		[XmlIgnore]
		public virtual bool IsConnected
		{ get
			{
				// The base class has no transport, so writes and reads made through it are always
				// rejected.
				return false;
			}
		}

		[XmlIgnore]
		public string Name { get; set; }

		/// <summary>
		/// Standard constructor
		/// </summary>
		public ModbusBase()
		{
		}

		// Connect
		public virtual bool Connect()
		{ 
			return false;
		}

		// Disconnect
		public virtual void Disconnect()
		{
			if ( m_cts != null)
				m_cts.Cancel();
		}

		// Connection string
		public virtual string ConnectionString()
		{
			return ToString();
		}

		// Start Slave
		public virtual async Task<bool> StartModbusSlaveNetwork(CancellationTokenSource cts)
		{ 
			return await Task.Run(() =>
			{
				return false;
			});
		}

		// Write Double
		public virtual void WriteRegisters(byte address, double value)
		{
			// Scales by ten before rounding so that one decimal place survives in an integer
			// register: 23.46 becomes 234.6 and is stored as 235. Math.Round uses banker's
			// rounding, so 2.25 gives 22.5 and is stored as 22.
			WriteRegisters(address, new ushort[] { (ushort)Math.Round(value * 10.0, 0) });
		}		

		// Write Unsigned Short
		public virtual void WriteRegisters(byte address, ushort value)
		{
			WriteRegisters(address, new ushort[] { value });
		}

		public virtual void WriteRegisters(byte address, int value)
		{
			// Max out at UINT16
			if (value > UInt16.MaxValue) 
				value = UInt16.MaxValue;
			
			WriteRegisters(address, new ushort[] { (ushort)value });
		}

		// Write Array of Unsigned Shorts
		public virtual void WriteRegisters(byte address, ushort[] values)
		{
			// Check
			if (!IsConnected)	
			{ 
				// Each guard logs at Info and drops the write, so the caller gets no signal that
				// nothing was stored.
				log.Info("modbus not connected");
				return; 
			}
			if (_slave == null)
			{
				log.Info("modbus slave null");
				return;
			}
			if (_slave.DataStore == null)	
			{ 
				log.Info("modbus datastore null");
				return; 
			}
			if (_slave.DataStore.HoldingRegisters == null)	
			{
				log.Info("modbus datastore holding registers null");
				return;
			}

			// write points
			try
			{
				// WritePoints needs startaddress, number of registers, fctn to fill registers
				_slave.DataStore.HoldingRegisters.WritePoints((ushort)address, values);
			}
			catch (Exception e)
			{
				// Any exception from the store is logged and swallowed, not rethrown to the
				// caller.
				log.Info("modbus failed to write register(s); " + e.Message); 
			}
		}

		// Write discrete coils
		public virtual void WriteDiscreteCoils(byte coil, bool value)
		{
			WriteDiscreteCoils(coil, new bool[] { value } );
		}
		public virtual void WriteDiscreteCoils(byte coil, bool[] values)
		{
			// Check
			if (!IsConnected)
			{
				log.Info("modbus not connected");
				return;
			}
			if (_slave == null)
			{
				log.Info("modbus slave null");
				return;
			}
			if (_slave.DataStore == null)
			{ 
				log.Info("modbus datastore null");
				return; 
			}
			if (_slave.DataStore.CoilDiscretes == null)
			{ 
				log.Info("modbus datastore coil discretes null");
				return;
			}

			// Write points
			try
			{
				_slave.DataStore.CoilDiscretes.WritePoints((ushort)coil, values);
			}
			catch ( Exception e)
			{
				log.Info("modbus failed to write register(s); " + e.Message);
			}
		}

		// Read single
		public virtual bool ReadDiscreteCoil(byte coil)
		{
			// Check 
			if ( !IsConnected )
			{
				log.Info("modbus not connected");
				return false;
			}

			// A read returns false both when disconnected and when the store is missing, so false
			// alone does not tell a cleared coil from a failed read.
			if ( _slave.DataStore?.CoilInputs == null )
			{
				log.Warn("no coil inputs for modbus");
				return false;
			}

			// Read the first bool
			return _slave.DataStore.CoilDiscretes.ReadPoints((ushort)coil, 1)[0];
		}

		// read and reset the coil
		public bool ReadAndResetDiscreteCoil(byte coil)
		{
			// Check 
			if (!IsConnected)
			{
				log.Info("modbus not connected");
				return false;
			}

			bool value = ReadDiscreteCoil(coil);
			// Writing a one-element default array sets the coil back to false after its value was
			// captured, so each set coil is reported once.
			_slave.DataStore.CoilDiscretes.WritePoints((ushort)coil, new bool[1]);

			return value;
		}

		// Logger
		private static readonly ILog log 
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
