// Stand-in for the vendor's WinUSB wrapper that CPRMU2 keeps one of per device slot (no winusb.dll,
// no hardware here): opening claims a SimulatedUnit of the asked product ID, and the bulk pipe reads
// are the unit's sensor frames.
namespace CPRMU2_DLL
{
    using System;

    public class WinUSB
    {
        /// <summary>What WinUSB_Open returns when a unit was opened.</summary>
        private const int OPENED = 1000;

        /// <summary>What WinUSB_Open returns when no free unit of the product ID is attached.</summary>
        private const int NO_DEVICE = -1;

        public WinUSBDevice m_WinUSBDevice = new WinUSBDevice();
        public ushort m_usProductID;
        private int m_nSlot;

        public WinUSB(int nSlot)
        {
            m_nSlot = nSlot;
        }

        /// <summary>Opens the first attached, unopened unit with the product ID; 1000 when opened.</summary>
        public int WinUSB_Open(int nSlot, ushort usProductID)
        {
            if (m_WinUSBDevice.myDevInfo.deviceHandle != null)
            {
                return NO_DEVICE;
            }

            SimulatedUnit unit = SimulatedUnit.Claim(usProductID);
            if (unit == null)
            {
                return NO_DEVICE;
            }

            m_nSlot = nSlot;
            m_usProductID = usProductID;
            m_WinUSBDevice.Open(unit);
            return OPENED;
        }

        public bool WinUSB_ReadPipe(byte byPipeId, byte[] arybyBuffer, uint unBufferLength, ref uint unTransferred, IntPtr pOverlapped)
        {
            SimulatedUnit unit = WinUSBDevice.Find(m_WinUSBDevice.myDevInfo.winUsbHandle);
            unTransferred = 0;
            if (unit == null)
            {
                return false;
            }

            return unit.ReadPipe(byPipeId, arybyBuffer, unBufferLength, ref unTransferred);
        }

        public bool WinUSB_ResetPipe(byte byPipeId)
        {
            SimulatedUnit unit = WinUSBDevice.Find(m_WinUSBDevice.myDevInfo.winUsbHandle);
            return (unit != null) && (unit.FindEndpoint(byPipeId) >= 0);
        }
    }
}
