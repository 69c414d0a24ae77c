// Stand-in for the vendor's WinUSB device layer under CPRMU2 (winusb.dll calls; no hardware here).
// A handle opened here is bound to a SimulatedUnit, and the control transfers and pipe queries are
// answered by that unit.
namespace CPRMU2_DLL
{
    using System;
    using System.Collections.Generic;

    public class WinUSBDevice
    {
        public enum USBD_PIPE_TYPE
        {
            UsbdPipeTypeControl,
            UsbdPipeTypeIsochronous,
            UsbdPipeTypeBulk,
            UsbdPipeTypeInterrupt
        }

        public enum POLICY_TYPE
        {
            IGNORE_SHORT_PACKETS = 4
        }

        public struct WINUSB_SETUP_PACKET
        {
            public byte RequestType;
            public byte Request;
            public ushort Value;
            public ushort Index;
            public ushort Length;
        }

        public struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bNumEndpoints;
        }

        public struct WINUSB_PIPE_INFORMATION
        {
            public USBD_PIPE_TYPE PipeType;
            public byte PipeId;
        }

        /// <summary>The open device: the unit it is bound to, its handle and the pipes CPRMU2 found.</summary>
        public struct DEVICE_INFO
        {
            public SimulatedUnit deviceHandle;
            public IntPtr winUsbHandle;
            public byte bulkInPipe;
            public byte bulkOutPipe;
            public byte interruptInPipe;
            public byte interruptOutPipe;
        }

        public DEVICE_INFO myDevInfo;

        private static readonly Dictionary<IntPtr, SimulatedUnit> s_dictOpenUnits = new Dictionary<IntPtr, SimulatedUnit>();
        private static int s_nLastHandle = 0;

        /// <summary>Binds this device to a claimed unit under a new handle.</summary>
        internal void Open(SimulatedUnit unit)
        {
            lock (s_dictOpenUnits)
            {
                myDevInfo.deviceHandle = unit;
                myDevInfo.winUsbHandle = new IntPtr(++s_nLastHandle);
                s_dictOpenUnits.Add(myDevInfo.winUsbHandle, unit);
            }
        }

        public void CloseDeviceHandle()
        {
            lock (s_dictOpenUnits)
            {
                if (myDevInfo.deviceHandle == null)
                {
                    return;
                }

                s_dictOpenUnits.Remove(myDevInfo.winUsbHandle);
                myDevInfo.deviceHandle.Release();
                myDevInfo = new DEVICE_INFO();
            }
        }

        /// <summary>The unit open under a handle, or null for a closed or unknown handle.</summary>
        internal static SimulatedUnit Find(IntPtr hHandle)
        {
            lock (s_dictOpenUnits)
            {
                SimulatedUnit unit;
                return s_dictOpenUnits.TryGetValue(hHandle, out unit) ? unit : null;
            }
        }

        public bool UsbEndpointDirectionIn(byte byPipeId)
        {
            return (byPipeId & 0x80) == 0x80;
        }

        public bool UsbEndpointDirectionOut(byte byPipeId)
        {
            return (byPipeId & 0x80) == 0;
        }

        /// <summary>Accepted for a pipe of the open unit; the policy does not change the unit's replies.</summary>
        public bool SetPipePolicy(byte byPipeId, uint unPolicyType, byte byValue)
        {
            SimulatedUnit unit = Find(myDevInfo.winUsbHandle);
            return (unit != null) && (unit.FindEndpoint(byPipeId) >= 0);
        }

        public static bool WinUsb_ControlTransfer(IntPtr hHandle, WINUSB_SETUP_PACKET packet, byte[] arybyBuffer,
                                                  uint unBufferLength, ref uint unTransferred, IntPtr pOverlapped)
        {
            SimulatedUnit unit = Find(hHandle);
            unTransferred = 0;
            if ((unit == null) || (unBufferLength != packet.Length))
            {
                return false;
            }

            return unit.ControlTransfer(packet, arybyBuffer, ref unTransferred);
        }

        public static bool WinUsb_QueryInterfaceSettings(IntPtr hHandle, byte byAlternateSetting,
                                                         ref USB_INTERFACE_DESCRIPTOR descriptor)
        {
            SimulatedUnit unit = Find(hHandle);
            if ((unit == null) || (byAlternateSetting != 0))
            {
                return false;
            }

            descriptor.bNumEndpoints = (byte)unit.EndpointCount;
            return true;
        }

        public static bool WinUsb_QueryPipe(IntPtr hHandle, byte byAlternateSetting, byte byPipeIndex,
                                            ref WINUSB_PIPE_INFORMATION pipe)
        {
            SimulatedUnit unit = Find(hHandle);
            if ((unit == null) || (byAlternateSetting != 0) || (byPipeIndex >= unit.EndpointCount))
            {
                return false;
            }

            pipe.PipeId = unit.EndpointId(byPipeIndex);
            pipe.PipeType = unit.EndpointType(byPipeIndex);
            return true;
        }
    }
}
