/*
 * Drives up to eight USB sensor units through WinUSB behind a numeric handle API. Each handle from
 * 1 to 8 is a slot index plus one into parallel arrays of WinUSB wrappers and cached unit
 * parameters. A caller opens a device, either by product ID or by the unit ID stored in its
 * EEPROM, then opens its pipe, which returns the same number. Every later parameter, EEPROM,
 * calibration, status or sensor-data call checks the handle range and passes the slot's WinUSB
 * handle to a private helper. The helpers issue control transfers through USB_ControlInRequest and
 * USB_ControlOutRequest or read the bulk-in pipe, all under one lock shared by every slot.
 * Multi-byte values read from the device arrive high byte first and are reordered by hand, and
 * parameter writes skip any field equal to the slot's cache, which OpenUSBDevice seeds and
 * SetParameter keeps current.
 */
namespace CPRMU2_DLL
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Diagnostics;
    using System.Threading;
    //----------------------------------------------------------------------------

	public class CPRMU2 
    {
        /// <summary>
        /// One WinUSB wrapper per slot; slot i backs device handle i + 1, and every public method
        /// reaches the native handle through m_WinUSBDevice.myDevInfo.winUsbHandle of the slot it
        /// computes.
        /// </summary>
        WinUSB[] m_aryWinUSB;
		/// <summary>
		/// Per-slot record of the parameters last read from or sent to the unit. SetParameter
		/// compares new values against it to send only changed fields and updates it in place after
		/// each successful send, so each element must stay the same live object for its slot.
		/// </summary>
		UNIT_PARAMETER[] m_aryUnitParam;
        /// <summary>
        /// Single lock shared by all eight slots, taken around every control transfer and every
        /// bulk read; Monitor is re-entrant, so a helper already holding it can still call the
        /// control-transfer helpers.
        /// </summary>
        private Object m_syncObject;

        /// <summary>
        /// Fills all eight slots up front so no array element is ever null; OpenUSBDevice later
        /// treats a slot as free while its deviceHandle is null.
        /// </summary>
        public CPRMU2()
        {
            int i;
            m_syncObject = new Object();
            m_aryUnitParam = new UNIT_PARAMETER[8];
            m_aryWinUSB = new WinUSB[8];

            for (i = 0; i < 8; i++)
            {
                m_aryUnitParam[i] = new UNIT_PARAMETER();
                // Each wrapper gets its slot index, the same index OpenUSBDevice later passes to
                // WinUSB_Open for that slot.
                m_aryWinUSB[i] = new WinUSB(i);
            }

        }

        ~CPRMU2()
        {
        }

        #region <<<<< メソッド >>>>>
        /// <summary>デバイスをオープンする</summary>
        /// <param name="nProductID">プロダクトID</param>
        /// <returns>デバイスハンドル</returns>
        public int USB_OpenDevice(int nProductID)
		{
            // Returns a handle from 1 to 8 for the first free slot whose open succeeds, or -1 when
            // none does; the open also loads that slot's parameter cache from the device.
            return OpenUSBDevice(nProductID);
		}

        /// <summary>ターゲットデバイスをオープンする</summary>
        /// <param name="strUnitID">ターゲットデバイスのユニットID</param>
        /// <returns>デバイスハンドル</returns>
        public int USB_OpenTargetDevice(String strUnitID)
        {
            ushort lProductId = 0;
            ushort lRet;
            int hDeviceHandle = -1;
            int nClosedHandle = -1;
            int i;
            int j;
            int nIndex;
            UNIT_INFORMATION stUnitInfo;
            string strUnitID_tmp = "";
            System.Collections.ArrayList arrDevHandle = new System.Collections.ArrayList();

            //ﾃﾞﾊﾞｲｽオープン
            try
            {
                // IDs shorter than 8 characters are rejected before any device is touched; only
                // the first character picks the product ID, and the whole string is compared
                // later.
                if (strUnitID.Length < 8)
                {
                    return (-1);
                }

                // The leading character selects the product family, e.g. an ID starting with 'G'
                // opens devices of PRODUCT_ID_CPRMU2; a character not listed maps to
                // PRODUCT_ID_NONE and the open is still attempted with it.
                switch (strUnitID[0])
                {
                    case 'A':
                    case 'B':
                    case 'C':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPAU;
                        break;
                    case 'b':
                    case 'c':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPRMU1E;
                        break;
                    case 'D':
                    case 'E':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPRMU3;
                        break;
                    case 'F':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPRDU2R;
                        break;
                    case 'G':
                    case 'H':
                    case 'J':
                    case 'L':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPRMU2;
                        break;
                    case 'I':
                    case 'M':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CPRMU5;
                        break;
                    case 'K':
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_CRDM11;
                        break;
                    default:
                        lProductId = (ushort)ConstNUM.PRODUCT_ID_NONE;
                        break;
                }

                // One UNIT_INFORMATION instance is reused for every candidate, so each EEPROM read
                // overwrites the arrays of the previous one.
                stUnitInfo = new UNIT_INFORMATION();

                arrDevHandle.Clear();

                // At most eight opens, one per slot. Devices that do not match are kept open in
                // arrDevHandle, so their slots stay occupied and each USB_OpenDevice call takes
                // the next free slot instead of reusing one.
                for (i = 0; i < 8; i++)
                {

                    hDeviceHandle = USB_OpenDevice(lProductId);

                    // -1 means no further device with this product ID could be opened; the loop
                    // ends and any candidates already held are closed below.
                    if (hDeviceHandle == (-1))
                    {
                        break;
                    }

                    // Device handles are 1-based, so the slot index is the handle minus one, e.g.
                    // handle 3 uses m_aryWinUSB[2].
                    nIndex = hDeviceHandle - 1;

                    //ユニット情報取得
                    lRet = ReadUnitInformation(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref stUnitInfo);

                    // A candidate whose EEPROM cannot be read is closed at once and the search
                    // stops; hDeviceHandle is set to -1 and the held candidates are released after
                    // the loop.
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        USB_CloseDevice(hDeviceHandle);

                        hDeviceHandle = -1;
                        break;
                    }

                    // The unit ID bytes from EEPROM are decoded as ASCII and compared with
                    // String.Compare, which is case-sensitive; only a result of 0 counts, so any
                    // extra or missing character on either side prevents a match.
                    strUnitID_tmp = System.Text.Encoding.ASCII.GetString(stUnitInfo.arybyUnitID);
                    if (String.Compare(strUnitID, strUnitID_tmp) == 0)
                    {
                        //不要なﾃﾞﾊﾞｲｽのクローズ
                        for (j = 0; j < arrDevHandle.Count; j++)
                        {
                            nClosedHandle = (int)arrDevHandle[j];
                            USB_CloseDevice(nClosedHandle);
                        }

                        return hDeviceHandle;
                    }
                    else
                    {
                        // Held open rather than closed, so the next iteration cannot land in the
                        // same slot again.
                        arrDevHandle.Add(hDeviceHandle);
                    }
                }

                //ターゲットデバイス見つからない場合、ｵｰﾌﾟﾝしたﾃﾞﾊﾞｲｽのクローズ
                for (j = 0; j < arrDevHandle.Count; j++)
                {
                    nClosedHandle = (int)arrDevHandle[j];
                    USB_CloseDevice(nClosedHandle);
                }

            }
            catch (System.Exception)
            {
                // Any exception during the search turns the result into -1.
                hDeviceHandle = -1;
            }

            return hDeviceHandle;
        }

        /// <summary>デバイスをクローズする</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        public void USB_CloseDevice(int nDeviceHandle)
		{
            int nIndex = 0;

            // Out-of-range handles are ignored silently. The slot's cached parameters are not
            // cleared here; the next successful open of the slot reloads them through
            // USB_GetParameter.
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return;
            }

            nIndex = nDeviceHandle - 1;

            m_aryWinUSB[nIndex].m_WinUSBDevice.CloseDeviceHandle();
		}

        /// <summary>固定パイプをオープンする</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <returns>パイプハンドル</returns>
        public int USB_OpenPipe(int nDeviceHandle)
		{
            // On success the pipe handle is the device handle itself, which is why the sensor-data
            // methods demand equal numbers; on failure OpenPipe has already closed the whole
            // device.
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (-1);
            }

            // Queries the interface with alternate setting 0 and sets up every endpoint it
            // reports, not one chosen pipe.
            return OpenPipe(nDeviceHandle,0,0);
        }

        /// <summary>固定パイプをクローズする</summary>
        /// <param name="nPipeeHandle">パイプハンドル</param>
        public void USB_ClosePipe(int nPipeeHandle)
		{
            int nIndex = 0;
            int i = 0;

            // Takes the same 1-to-8 number as the device handle; the device itself stays open.
            if ((nPipeeHandle < 1) || (nPipeeHandle > 8))
            {
                return;
            }

            //パイプクローズ
            nIndex = nPipeeHandle - 1;
            // Puts all four pipe IDs of the slot back to 0xFF; bulk reads on this slot use that
            // value until USB_OpenPipe assigns real IDs again.
            for (i = 0; i < (int)ConstNUM.NUMBER_OF_INTERFACE; i++)
            {
                m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe = 0xFF;
                m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkOutPipe = 0xFF;
                m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptInPipe = 0xFF;
                m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptOutPipe = 0xFF;
            }
		}

        /// <summary>デバイスのステータスを確認する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <returns>ユニットのステータス値</returns>
        public ushort USB_CheckDevice(int nDeviceHandle)
		{
            int nIndex = 0;
            UNIT_INFORMATION stUnitInfo = null;
            ushort lRet = (ushort)ConstNUM.ERROR_NONE;

            // Returns unit-state codes, not error codes: UNIT_OFF for an out-of-range handle,
            // UNIT_OFF_FORCE when the slot has no WinUSB handle or its EEPROM cannot be read,
            // UNIT_ON otherwise.
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.UNIT_OFF;
            }

            nIndex = nDeviceHandle - 1;

            // IntPtr.Zero is treated as not connected. The private helpers reject only a handle of
            // -1, so a zero handle has to be caught here before any transfer is attempted.
            if(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle == IntPtr.Zero)
            {
                //winUSBハンドルがnullの場合
                return (ushort)ConstNUM.UNIT_OFF_FORCE;
            }

            stUnitInfo = new UNIT_INFORMATION();
            // Presence is probed by reading the unit information, five EEPROM reads each followed
            // by a 20 ms pause, so one check takes at least 100 ms.
            lRet = USB_ReadUnitInformation(nDeviceHandle, ref stUnitInfo);
            if (lRet != (ushort)ConstNUM.ERROR_NONE)
            {
                //ユニット情報に読み込めなかった場合
                return (ushort)ConstNUM.UNIT_OFF_FORCE;
            }

            return (ushort)ConstNUM.UNIT_ON;
		}

        /// <summary>パラメータを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitParam">パラメータ値が返される構造体</param>
        /// <returns>ユニットのステータス値</returns>
        public ushort USB_GetParameter(int nDeviceHandle, ref UNIT_PARAMETER stUnitParam)
		{
            int nIndex = 0; 

			// GetParameter writes into the caller's object field by field. The slot cache is not
			// updated here, and a failure part-way leaves the fields read before it already
			// overwritten.
			if((nDeviceHandle < 1) || (nDeviceHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

            nIndex = nDeviceHandle - 1;

            return GetParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref stUnitParam);
		}

        /// <summary>パラメータをセットする</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitParam">パラメータ値が指定される構造体</param>
        /// <returns>ユニットのステータス値</returns>
        public ushort USB_SetParameter(int nDeviceHandle, UNIT_PARAMETER stUnitParam)
		{
            int nIndex = 0;
			UNIT_PARAMETER stOldParam = null;

			// Validation and change detection happen in SetParameter against the slot cache, so a
			// value the cache already holds sends nothing to the device.
			if((nDeviceHandle < 1) || (nDeviceHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

            nIndex = nDeviceHandle - 1;
			// stOldParam refers to the cached object itself, not a copy, so the updates
			// SetParameter makes to it persist in m_aryUnitParam.
			stOldParam = m_aryUnitParam[nIndex];

            return SetParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle,
                                stUnitParam, stOldParam);
		}

        /// <summary>LabVIEW用にパラメーターを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="unIntegrationTime">積分時間</param>
        /// <param name="byGain">ゲイン</param>
        /// <param name="byTriggerEdge">トリガーエッジ</param>
        /// <param name="byTriggerMode">トリガーモード</param>
        /// <param name="byLDPower">発光パワー</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetParameterForLabVIEW(int nDeviceHandle, 
            ref uint unIntegrationTime, ref byte byGain, ref byte byTriggerEdge,
            ref byte byTriggerMode, ref byte byLDPower)
        {
            int nIndex = 0;
            UNIT_PARAMETER stUnitParam = null;
            ushort lRet = (ushort)ConstNUM.ERROR_NONE;

            // The five parameters are written to the ref arguments only when every read succeeds;
            // on any error the caller's variables keep the values they came in with.
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            nIndex = nDeviceHandle - 1;

            stUnitParam = new UNIT_PARAMETER();
            // パラメータ取得
            lRet = GetParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref stUnitParam);
            if (lRet == (ushort)ConstNUM.ERROR_NONE)
            {
                unIntegrationTime = stUnitParam.unIntegrationTime;
                byGain = stUnitParam.byGain;
                byTriggerEdge = stUnitParam.byTriggerEdge;
                byTriggerMode = stUnitParam.byTriggerMode;
                byLDPower = stUnitParam.byLDPower;
            }

            return lRet;
        }

        /// <summary>LabVIEW用にパラメーターを設定する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="unIntegrationTime">積分時間</param>
        /// <param name="byGain">ゲイン</param>
        /// <param name="byTriggerEdge">トリガーエッジ</param>
        /// <param name="byTriggerMode">トリガーモード</param>
        /// <param name="byLDPower">発光パワー</param>
        /// <returns>エラー種別</returns>
        public ushort USB_SetParameterForLabVIEW(int nDeviceHandle, 
            uint unIntegrationTime, byte byGain, byte byTriggerEdge,
            byte byTriggerMode, byte byLDPower)
        {
            int nIndex = 0;
            UNIT_PARAMETER stOldParam = null;
            UNIT_PARAMETER stUnitParam = null;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            nIndex = nDeviceHandle - 1;

            // A fresh UNIT_PARAMETER is built from the scalar arguments and checked against the
            // slot cache, the same path USB_SetParameter takes.
            stOldParam = m_aryUnitParam[nIndex];
            stUnitParam = new UNIT_PARAMETER();
            stUnitParam.unIntegrationTime = unIntegrationTime;
            stUnitParam.byGain = byGain;
            stUnitParam.byTriggerEdge = byTriggerEdge;
            stUnitParam.byTriggerMode = byTriggerMode;
            stUnitParam.byLDPower = byLDPower;

            return SetParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle,
                                stUnitParam, stOldParam);
        }

        /// <summary>ユニット情報を取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitInfo">ユニット情報が返される構造体</param>
        public ushort USB_ReadUnitInformation(int nDeviceHandle, ref UNIT_INFORMATION stUnitInfo)
		{
            int nIndex = 0; 

			// Only the handle range is checked here; the EEPROM bytes are read into the arrays
			// stUnitInfo already holds.
			if((nDeviceHandle < 1) || (nDeviceHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

            nIndex = nDeviceHandle - 1;

            return ReadUnitInformation(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref stUnitInfo);
		}

        /// <summary>ユニット情報を設定する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitInfo">ユニット情報</param>
        /// <param name="byMark">安全措置用のマジックナンバー</param>
        public ushort USB_WriteUnitInformation(int nDeviceHandle, UNIT_INFORMATION stUnitInfo, byte byMark)
		{
            int nIndex = 0;

			// The 0xAA mark check and the EEPROM writes happen in WriteUnitInformation.
			if((nDeviceHandle < 1) || (nDeviceHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

            nIndex = nDeviceHandle - 1;

            return WriteUnitInformation(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, stUnitInfo, byMark);
		}

        /// <summary>LabVIEW用にユニット情報を取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="arybyUnitID">ユニットID</param>
        /// <param name="arybySensorName">センサー名</param>
        /// <param name="arybySerialNumber">シリアル番号</param>
        /// <param name="usWaveLengthUpper">測定可能波長(上限)</param>
        /// <param name="usWaveLengthLower">測定可能波長(下限)</param>
        public ushort USB_ReadUnitInformationForLabVIEW(int nDeviceHandle, 
            ref byte[] arybyUnitID, ref byte[] arybySensorName, ref byte[] arybySerialNumber,
            ref ushort usWaveLengthUpper, ref ushort usWaveLengthLower)
        {
            int nIndex = 0;
            UNIT_INFORMATION stUnitInfo = null;
            ushort lRet = (ushort)ConstNUM.ERROR_NONE;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // The caller's arrays must hold at least 8, 16 and 8 bytes; exactly those counts are
            // copied, so longer arrays keep their extra bytes. Arrays that are too short return
            // ERROR_EEPROM_ACCESS before any transfer.
            if ((arybyUnitID.Length < 8) ||
                (arybySensorName.Length < 16) ||
                (arybySerialNumber.Length < 8))
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }

            nIndex = nDeviceHandle - 1;

            stUnitInfo = new UNIT_INFORMATION();
            lRet = ReadUnitInformation(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref stUnitInfo);
            // Outputs are written only after every read of the unit information succeeded.
            if (lRet == (ushort)ConstNUM.ERROR_NONE)
            {
                Array.Copy(stUnitInfo.arybyUnitID, arybyUnitID, 8);
                Array.Copy(stUnitInfo.arybySensorName, arybySensorName, 16);
                Array.Copy(stUnitInfo.arybySerialNumber, arybySerialNumber, 8);
                usWaveLengthUpper = stUnitInfo.usWaveLengthUpper;
                usWaveLengthLower = stUnitInfo.usWaveLengthLower;
            }

            return lRet;
        }

        /// <summary>LabVIEW用にユニット情報を設定する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="arybyUnitID">ユニットID</param>
        /// <param name="arybySensorName">センサー名</param>
        /// <param name="arybySerialNumber">シリアル番号</param>
        /// <param name="usWaveLengthUpper">測定可能波長(上限)</param>
        /// <param name="usWaveLengthLower">測定可能波長(下限)</param>
        /// <param name="byMark">安全措置用のマジックナンバー</param>
        public ushort USB_WriteUnitInformationForLabVIEW(int nDeviceHandle, byte[] arybyUnitID, byte[] arybySensorName, 
            byte[] arybySerialNumber, ushort usWaveLengthUpper, ushort usWaveLengthLower, byte byMark)
        {
            int nIndex = 0;
            UNIT_INFORMATION stUnitInfo = null;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same size rule as the read variant; only the first 8, 16 and 8 bytes of each
            // argument are stored.
            if ((arybyUnitID.Length < 8) ||
                (arybySensorName.Length < 16) ||
                (arybySerialNumber.Length < 8))
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }

            nIndex = nDeviceHandle - 1;

            // The reserved bytes do not come from the arguments, so WriteUnitInformation writes
            // this new object's arybyReserved content to ADDRESS_RESERVED.
            stUnitInfo = new UNIT_INFORMATION();

            Array.Copy(arybyUnitID, stUnitInfo.arybyUnitID, 8);
            Array.Copy(arybySensorName, stUnitInfo.arybySensorName, 16);
            Array.Copy(arybySerialNumber, stUnitInfo.arybySerialNumber, 8);
            stUnitInfo.usWaveLengthUpper = usWaveLengthUpper;
            stUnitInfo.usWaveLengthLower = usWaveLengthLower;

            return WriteUnitInformation(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, stUnitInfo, byMark);
        }

        /// <summary>校正値を取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="arydblCalibValue">校正値</param>
        public ushort USB_ReadCalibrationValue(int nDeviceHandle, ref double[] arydblCalibValue)
        {
            int nIndex = 0;

            // Needs an array of at least six elements; ReadCalibrationValue fills elements 0 to 5
            // from six 16-byte text fields in EEPROM.
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            nIndex = nDeviceHandle - 1;

            return ReadCalibrationValue(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref arydblCalibValue);
        }

        /// <summary>校正値を設定する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="arydblCalibValue">校正値</param>
        public ushort USB_WriteCalibrationValue(int nDeviceHandle, double[] arydblCalibValue, byte byMark)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Writes are refused unless byMark is 0xAA, the same guard WriteUnitInformation
            // applies to unit information.
            if (byMark != 0xAA)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            return WriteCalibrationValue(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, arydblCalibValue);
        }

        /// <summary>温度を取得する(デバッグ用)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="dblTemperature">温度センサ出力値</param>
        public ushort USB_GetTemperature(int nDeviceHandle, ref double dblTemperature , String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // The debug entry points compare strCheck case-sensitively with a fixed string and
            // return ERROR_INVALID_PARAMETER on any mismatch; a null strCheck compares as unequal
            // and is rejected the same way.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // dblTemperature is written only when the transfer succeeds.
            return (GetTemperature(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref dblTemperature));
        }

        /// <summary>外部電源の状態を取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <returns>エラー種別</returns>
        public ushort USB_CheckExternalPower(int nDeviceHandle, String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // On a successful query CheckExternalPower returns one of its WARNING_ codes rather
            // than the transfer status, so callers compare against those codes.
            return CheckExternalPower(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle);
        }

        /// <summary>CPLD更新(デバッグ用)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <returns>エラー種別</returns>
        public ushort USB_UpdatePLD(int nDeviceHandle, String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // UpdatPLD blocks, polling every 200 ms until the unit reports not busy, and then
            // starts the update; its reply decides the returned code.
            return UpdatPLD(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle);
        }

        /// <summary>ユーザー領域読み出し(基板起動のみ対応)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出しアドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数,valueに表示可能サイズ分のバイト数理以上を指定する</param>
        /// <param name="arybyBuffer">EEPROM読み出しバッファ</param>
        /// <returns>エラー種別</returns>
        public ushort USB_UserReadEEPROM(int nDeviceHandle, ushort usAddress, ushort usDataLength, ref byte[] arybyBuffer)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Addresses here are user-relative: UserReadEEPROM shifts them by 128 and checks the
            // range, unlike USB_ReadByteEEPROM, which passes raw addresses.
            nIndex = nDeviceHandle - 1;

            return UserReadEEPROM(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, usAddress, usDataLength, ref arybyBuffer);
        }

        /// <summary>ユーザー領域書き込み(基板起動のみ対応)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出しアドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数,valueに表示可能サイズ分のバイト数理以上を指定する</param>
        /// <param name="arybyBuffer">EEPROM読み出しバッファ</param>
        /// <returns>エラー種別</returns>
        public ushort USB_UserWriteEEPROM(int nDeviceHandle, ushort usAddress, ushort usDataLength, byte[] arybyBuffer)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // UserWriteEEPROM reads a whole page, overlays the new bytes and writes the page back,
            // so bytes around the written range are rewritten with what was read.
            nIndex = nDeviceHandle - 1;

            return UserWriteEEPROM(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, usAddress, usDataLength, arybyBuffer);
        }

        /// <summary>表示できるEEPROMの初期化(基板起動のみ対応)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="bySet">PC画面に表示できるEEPROM変数の初期化するかどうか(1:初期化、0:初期化しない)</param>
        /// <returns>エラー種別</returns>
        public ushort USB_SetEepromDefaultParameter(int nDeviceHandle, byte bySet)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // bySet goes straight into the request's value field with no range check.
            nIndex = nDeviceHandle - 1;

            return SetEepromDefaultParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, bySet);
        }

        /// <summary>EEPROM読み出し</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出し開始アドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数</param>
        /// <param name="arybyBuffer">EEPROM読み出しバイト数,valueに表示可能サイズ分のバイト数理以上を指定する</param>
        /// <returns>エラー種別</returns>
        public ushort USB_ReadByteEEPROM(int nDeviceHandle, ushort usAddress, ushort usDataLength, ref byte[] arybyBuffer, String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            // No address or length checks here: the raw address and length go to the device, and
            // ReadEEPROM only tests that exactly usDataLength bytes came back into arybyBuffer.
            nIndex = nDeviceHandle - 1;

            return ReadEEPROM(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, usAddress, usDataLength, ref arybyBuffer);
        }

        /// <summary>EEPROM書き込み</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM書き込み開始アドレス</param>
        /// <param name="usDataLength">EEPROM書き込みバイト数(64)</param>
        /// <param name="arybyBuffer">EEPROM読み出しバッファ</param>
        /// <returns>エラー種別</returns>
        public ushort USB_WriteByteEEPROM(int nDeviceHandle, ushort usAddress, ushort usDataLength, byte[] arybyBuffer, String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // The write length WriteEEPROM requests is always PAGE_SIZE bytes starting at
            // usAddress.
            return WriteEEPROM(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, usAddress, usDataLength, arybyBuffer);
        }

        /// <summary>センサデータを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="nPipeHandle">パイプハンドル</param>
        /// <param name="usPixelSize">センサの画素数</param>
        /// <param name="aryusBuffer">センサ読み出しデータを格納する</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetSensorData(int nDeviceHandle, int nPipeHandle, ushort usPixelSize, ref ushort[] aryusBuffer)
		{
            int nIndex = 0;
            // USB_ReadDataEx writes 32 header words into this buffer, so a HEADER_SIZE below 32
            // would make every read end in ERROR_UNKNOWN through its catch.
            ushort[] arryTemp = new ushort[(int)ConstNUM.HEADER_SIZE];
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;
			UNIT_PARAMETER stUnitParam = null;
            UNIT_PARAMETER stOldParam = null;

			if((nDeviceHandle < 1) || (nDeviceHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

			if((nPipeHandle < 1) || (nPipeHandle > 8))
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

			// The pipe handle is accepted only when it equals the device handle, because
			// USB_OpenPipe hands back the device handle as the pipe handle.
			if(nDeviceHandle != nPipeHandle)
			{
				return (ushort)ConstNUM.ERROR_COMMUNICATION;
			}

            nIndex = nDeviceHandle - 1;
			// Reference to the slot cache, used only if the fallback parameters below have to be
			// sent.
			stOldParam = m_aryUnitParam[nIndex];

            // Product 0x2900 goes through USB_ReadData, which reads usPixelSize words with no
            // header; every other product goes through USB_ReadDataEx, which expects a 32-word
            // header first.
            if (m_aryWinUSB[nIndex].m_usProductID == 0x2900)
            {
                lRet = USB_ReadData(nDeviceHandle, usPixelSize, ref aryusBuffer);
            }
            else
            {
                lRet = USB_ReadDataEx(nDeviceHandle, usPixelSize, ref aryusBuffer, ref arryTemp);
            }

            // Only a timeout or a size or count mismatch triggers recovery; ERROR_BUFFER_BUSY and
            // ERROR_INTEGRATION are returned without clearing the buffer.
            if ((lRet == (ushort)ConstNUM.ERROR_READ_TIMEOUT) || (lRet == (ushort)ConstNUM.ERROR_SENSOR_DATA))
			{
				stUnitParam = new UNIT_PARAMETER();
				//パラメータを100msecにして、センサーからのデータ読み込み
				stUnitParam.unIntegrationTime = 100000;
				stUnitParam.byGain = (byte)ConstNUM.GAIN_LOW;
				stUnitParam.byTriggerMode = (byte)ConstNUM.TRIGGER_NONE;
				stUnitParam.byTriggerEdge = (byte)ConstNUM.EDGE_NONE;

				// Goes through the cache, so only fields that differ from it are sent; this call's
				// status is dropped and lRet still carries the read error the caller sees.
				SetParameter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, stUnitParam, stOldParam);

                //エラーが発生した場合、0を返すためにクリアする。
				Array.Clear(aryusBuffer, 0, aryusBuffer.Length);

			}
            return lRet;
		}

        /// <summary>センサデータとトリガーフラグを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="nPipeHandle">パイプハンドル</param>
        /// <param name="usPixelSize">センサの画素数</param>
        /// <param name="aryusBuffer">センサ読み出しデータを格納する</param>
        /// <param name="byTriggerFlag">トリガーフラグが返される変数</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetSensorDataT(int nDeviceHandle, int nPipeHandle, ushort usPixelSize, ref ushort[] aryusBuffer, ref byte byTriggerFlag)
        {
            ushort[] arryTemp = new ushort[(int)ConstNUM.HEADER_SIZE];
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            if ((nPipeHandle < 1) || (nPipeHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            if (nDeviceHandle != nPipeHandle)
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Retries immediately, with no pause, while the read reports ERROR_BUFFER_BUSY, for at
            // most five reads; a fifth busy read returns ERROR_BUFFER_BUSY, and any other result
            // ends the loop at once.
            int iCount = 0;
            do
            {
                // Unlike USB_GetSensorData there is no branch for product 0x2900; the header
                // format is always used.
                lRet = USB_ReadDataEx(nDeviceHandle, usPixelSize, ref aryusBuffer, ref arryTemp);
                if (lRet == (ushort)ConstNUM.ERROR_NONE)
                {
                    // Header word 7 carries the trigger flag and only its low byte is kept; the
                    // flag is written only on success.
                    byTriggerFlag = (byte)arryTemp[7];
                }
                if (lRet != (ushort)ConstNUM.ERROR_BUFFER_BUSY)
                {
                    break;
                }
                iCount += 1;
            } while (iCount != 5);

            return lRet;
        }

        /// <summary>センサデータとトリガーフラグを取得する(ハイスピードサンプリング用)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="nPipeHandle">パイプハンドル</param>
        /// <param name="usPixelSize">センサの画素数</param>
        /// <param name="aryusBuffer">センサ読み出しデータを格納する</param>
        /// <param name="byTriggerFlag">積分信号待ちかどうかが返される変数</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetSensorDataB(int nDeviceHandle, int nPipeHandle, ushort usPixelSize, 
            ref ushort[] aryusBuffer, ref ushort usScanCount, ref byte byTriggerFlag, String strCheck)
        {
            ushort[] arryTemp = new ushort[(int)ConstNUM.HEADER_SIZE];
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            if ((nPipeHandle < 1) || (nPipeHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            if (nDeviceHandle != nPipeHandle)
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            //センサーからのデータ読み取り
            lRet = USB_ReadDataEx(nDeviceHandle, usPixelSize, ref aryusBuffer, ref arryTemp);
            if (lRet == (ushort)ConstNUM.ERROR_NONE)
            {
                // Header word 6 is the scan count and word 7 the flag; both are written only on
                // success, after a single read with no retry.
                usScanCount = arryTemp[6];
                byTriggerFlag = (byte)arryTemp[7];
            }

            return lRet;
        }
 
        /// <summary>ステータスを取得する(ハイスピードサンプリング用)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="byFlag">積分信号待ちかどうかが返される変数</param>
        /// <param name="usCount">ハイスピードサンプリングのカウンタ値が返される変数</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetStatusRequestA(int nDeviceHandle, ref byte byFlag, ref ushort usCount)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            nIndex = nDeviceHandle - 1;

            // GetStatusRequest decodes a flag byte and a 16-bit counter from one 16-byte status
            // reply.
            return GetStatusRequest(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref byFlag, ref usCount);
        }

        /// <summary>Peltierをシャットダウンする</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="byEnable">Peltierをシャットダウンの可否を示す値</param>
        /// <returns>エラー種別</returns>
        public ushort USB_ShutDownPeltiter(int nDeviceHandle, byte byEnable, String strCheck)
        {
            int nIndex = 0;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // ShutDownPeltiter sends any non-zero byEnable as 1.
            return ShutDownPeltiter(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, byEnable);
        }
 
        /// <summary>ファームウエア情報取得(デバッグ用)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="arybyVersion">ファームウェアバージョン</param>
        /// <param name="arybyBuildTime">コンパイル時刻</param>
        /// <returns>エラー種別</returns>
        public ushort USB_GetFirmwareInfo(int nDeviceHandle, ref byte[] arybyVersion, ref byte[] arybyBuildTime, String strCheck)
        {
            int nIndex = 0;
            bool b2900 = false;

            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            // Same strCheck gate as USB_GetTemperature.
            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            nIndex = nDeviceHandle - 1;

            // b2900 makes GetFirmwareInfo skip the build date and build time requests.
            if (m_aryWinUSB[nIndex].m_usProductID == 0x2900)
            {
                b2900 = true;
            }
            return GetFirmwareInfo(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, ref arybyVersion, ref arybyBuildTime, b2900);
        }

        /// <summary>ファームウエアをダウンロードする(ハードリセット)</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="strFilePath">ファイル情報</param>
        /// <returns>エラー種別</returns>
        public ushort USB_DownloadFirmware(int nDeviceHandle, String strFilePath, String strCheck)
        {
            if ((nDeviceHandle < 1) || (nDeviceHandle > 8))
            {
                return (ushort)ConstNUM.ERROR_COMMUNICATION;
            }

            if (String.Compare(strCheck, "hanako", false) != 0)
            {
                return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>DLLのファイルバージョンを取得する</summary>
        /// <param name="strVersion">DLLバージョン</param>
        public void USB_GetDllVersion(ref String strVersion)
		{
            // The bool from GetDLLVersion is dropped; on failure strVersion keeps the value the
            // caller passed in.
            GetDLLVersion(ref strVersion);

		}
        #endregion

        #region <<<<< プライベートメソッド. >>>>>
        /// <summary>パラメータを取得する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitParam">パラメータ値が返される構造体</param>
        /// <returns>ユニットのステータス値</returns>
        private ushort GetParameter(IntPtr hDeviceHandle, ref UNIT_PARAMETER stUnitParam)
        {
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;
            uint ulwk = 0;
            uint ulwkEndian = 0;

            try
            {
                // Each value gets its own buffer sized to the byte count its request asks for, and
                // USB_ControlInRequest fails unless exactly that many bytes arrive.
                byte[] bybuf8 = new byte[1];
                byte[] bybuf32 = new byte[4];
                byte[] bybuf32_2 = new byte[1];
                byte[] bybuf32_3 = new byte[1];
                byte[] bybuf32_4 = new byte[1];

                //ゲインの取得
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_PARAM, (ushort)ConstNUM.PARAM_GAIN, (ushort)0, 1, ref bybuf8);
                // Each read returns its status on failure, so the fields after it keep whatever
                // stUnitParam held before.
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }
                stUnitParam.byGain = bybuf8[0];

                //積分時間の取得
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_PARAM, (ushort)ConstNUM.PARAM_INTEGRATION, (ushort)0, 4, ref bybuf32);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                // BitConverter reads the four bytes in host order, little-endian on Windows, and
                // the shifts below reverse all four, so the net effect reads them high byte first.
                // Example: received 00 01 86 A0 gives 0xA0860100, which becomes 0x000186A0 =
                // 100000.
                ulwkEndian = BitConverter.ToUInt32(bybuf32, 0);
                //取得したデータがバスはリトル、プロセッサはビッグなので手動で入れ替えを行う。
                ulwk = ((ulwkEndian >> 24) & 0x000000FF) + ((ulwkEndian >> 8) & 0x0000FF00) + ((ulwkEndian << 8) & 0x00FF0000) + ((ulwkEndian << 24) & 0xFF000000);

                stUnitParam.unIntegrationTime = ulwk;

                //トリガーエッジの取得
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_PARAM, (ushort)ConstNUM.PARAM_EDGE, (ushort)0, 1, ref bybuf32_2);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                stUnitParam.byTriggerEdge = bybuf32_2[0];

                //トリガーモードの取得
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_PARAM, (ushort)ConstNUM.PARAM_TRIGGER, (ushort)0, 1, ref bybuf32_3);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                stUnitParam.byTriggerMode = bybuf32_3[0];

                //LDPowerの取得
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_PARAM, (ushort)ConstNUM.PARAM_LDPOWER, (ushort)0, 1, ref bybuf32_4);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                stUnitParam.byLDPower = bybuf32_4[0];
            }
            catch (System.Exception)
            {
                // Any exception, including a null stUnitParam, maps to ERROR_UNKNOWN; fields set
                // before it stay set.
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
			{
			}

            return lRet;
        }

        /// <summary>パラメータをセットする</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitParam">パラメータ値が指定される構造体</param>
        /// <returns>ユニットのステータス値</returns>
		private ushort SetParameter(IntPtr hDeviceHandle, UNIT_PARAMETER stUnitParam, UNIT_PARAMETER stOldParam)
		{
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;
            uint ulTemp = 0;
            byte[] aryData = null;

			try
			{
                // Only bybuf32 travels as a data stage; the one-byte buffers just hold the value
                // placed in the setup packet's index field.
                byte[] bybuf8 = new byte[1];
                byte[] bybuf32 = new byte[4];
                byte[] bybuf32_2 = new byte[1];
                byte[] bybuf32_3 = new byte[1];
                byte[] bybuf32_4 = new byte[1];

				//----------------------------
                //パラメータの範囲のチェック
                //----------------------------
				if(stUnitParam.unIntegrationTime < (double)ConstNUM.INTEGRATION_MIN)
				{
					// Every range check runs before any transfer, so an invalid field means
					// nothing is sent and the cache is untouched; the integration bounds are
					// compared as double because of the casts.
					return (ushort)ConstNUM.ERROR_INVALID_INTEGRATION;
				}

				// Above INTEGRATION_MAX the literal 101 is returned rather than
				// ERROR_INVALID_INTEGRATION.
				if(stUnitParam.unIntegrationTime > (double)ConstNUM.INTEGRATION_MAX)
				{
					//値が10secより大きいとLabVIEWから変な値渡される
					return 101;
				}
                // Gain, edge, trigger mode and LD power must each equal one of the listed
                // constants; any other byte returns ERROR_INVALID_PARAMETER.
                if ((stUnitParam.byGain != (byte)ConstNUM.GAIN_LOW) && 
                    (stUnitParam.byGain != (byte)ConstNUM.GAIN_HIGH) && 
                    (stUnitParam.byGain != (byte)ConstNUM.GAIN_AUTO))
				{
					return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
				}

                if ((stUnitParam.byTriggerEdge != (byte)ConstNUM.EDGE_NEGATIVE) &&
                    (stUnitParam.byTriggerEdge != (byte)ConstNUM.EDGE_POSITIVE) && 
                    (stUnitParam.byTriggerEdge != (byte)ConstNUM.EDGE_NONE))
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                if ((stUnitParam.byTriggerMode != (byte)ConstNUM.TRIGGER_NONE) &&
                    (stUnitParam.byTriggerMode != (byte)ConstNUM.TRIGGER_EX) && 
                    (stUnitParam.byTriggerMode != (byte)ConstNUM.TRIGGER_HS))
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                if ((stUnitParam.byLDPower != (byte)ConstNUM.PWM_LOW) &&
                    (stUnitParam.byLDPower != (byte)ConstNUM.PWM_MID) &&
                    (stUnitParam.byLDPower != (byte)ConstNUM.PWM_HIGH) &&
                    (stUnitParam.byLDPower != (byte)ConstNUM.PWM_SUPER))
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                //----------------------------
                //値が変更されているかどうかのチェック
                //----------------------------
                if (stUnitParam.byGain != stOldParam.byGain)
                {
                    // Sending order is gain, edge, trigger mode, LD power, then integration time.
                    // Each field is copied into stOldParam right after its transfer succeeds, so a
                    // failure part-way leaves the cache matching what the device accepted.
                    bybuf8[0] = stUnitParam.byGain;
                    //ゲインの設定
                    aryData = null;//Deviceからデータ送られない
                    // Scalar settings travel in the setup packet itself: the value field picks the
                    // parameter and the byte to set goes in the index field, with zero length and
                    // no buffer. Example: a gain change sends value PARAM_GAIN, index byGain,
                    // length 0.
                    lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_PARAM, (ushort)ConstNUM.PARAM_GAIN, bybuf8[0], (ushort)0, ref aryData);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        // A failed send returns before the cache update, so the next call sends
                        // this field again.
                        return (ushort)ConstNUM.ERROR_PARAM_SETTING;
                    }
                    stOldParam.byGain = stUnitParam.byGain;
                }

                if (stUnitParam.byTriggerEdge != stOldParam.byTriggerEdge)
                {
                    bybuf32_2[0] = stUnitParam.byTriggerEdge;
                    //トリガーエッジの設定
                    aryData = null;//Deviceからデータ送られない
                    lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_PARAM, (ushort)ConstNUM.PARAM_EDGE, bybuf32_2[0], (ushort)0, ref aryData);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return (ushort)ConstNUM.ERROR_EDGE_SETTING;
                    }
                    stOldParam.byTriggerEdge = stUnitParam.byTriggerEdge;
                }

                if (stUnitParam.byTriggerMode != stOldParam.byTriggerMode)
                {
                    bybuf32_3[0] = stUnitParam.byTriggerMode;
                    //トリガーモードの設定
                    aryData = null;//Deviceからデータ送られない
                    lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_PARAM, (ushort)ConstNUM.PARAM_TRIGGER, bybuf32_3[0], (ushort)0, ref aryData);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return (ushort)ConstNUM.ERROR_EDGE_SETTING;
                    }
                    stOldParam.byTriggerMode = stUnitParam.byTriggerMode;
                }

                if (stUnitParam.byLDPower != stOldParam.byLDPower)
                {
                    bybuf32_4[0] = stUnitParam.byLDPower;
                    //LDPowerの設定
                    aryData = null;//Deviceからデータ送られない
                    lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_PARAM, (ushort)ConstNUM.PARAM_LDPOWER, bybuf32_4[0], (ushort)0, ref aryData);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return (ushort)ConstNUM.ERROR_LDPOWER_SETTING;
                    }
                    stOldParam.byLDPower = stUnitParam.byLDPower;
                }

                if (stUnitParam.unIntegrationTime != stOldParam.unIntegrationTime)
                {
                    //上位ワードと下位ワードを入れ替えて送信する
                    ulTemp = ((stUnitParam.unIntegrationTime << 16) + (stUnitParam.unIntegrationTime >> 16));
                    // Integration time is the only setting sent as a 4-byte data stage, with its
                    // 16-bit halves exchanged first. Example: 100000 = 0x000186A0 becomes
                    // 0x86A00001, which BitConverter on a little-endian host lays out as 01 00 A0
                    // 86.
                    bybuf32 = BitConverter.GetBytes(ulTemp);
                    //積分時間の設定
                    lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_PARAM, (ushort)ConstNUM.PARAM_INTEGRATION, 0, 4, ref bybuf32);

                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return (ushort)ConstNUM.ERROR_INTEGRATION_SETTING;
                    }
                    stOldParam.unIntegrationTime = stUnitParam.unIntegrationTime;
                }
            }
            catch (System.Exception)
            {
                // An exception, e.g. from a null stUnitParam or stOldParam, gives ERROR_UNKNOWN;
                // fields already sent stay applied and cached.
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
			{
			}

			// Also returned when no field differed from the cache and nothing was sent.
			return (ushort)ConstNUM.ERROR_NONE;
		}

        /// <summary>ユニット情報を設定する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitInfo">ユニット情報が指定される構造体</param>
        /// <param name="byMark">安全措置用のマジックナンバー</param>
        /// <returns>ユニットのステータス値</returns>
        private ushort WriteUnitInformation(IntPtr hDeviceHandle, UNIT_INFORMATION stUnitInfo, byte byMark)
        {
            ushort lRet;
            byte[] wk8 = new byte[4];
            byte[] wk16 = new byte[2];

            try
            {
                // The handle guard and the 0xAA mark check both come before any EEPROM write.
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                if (byMark != 0xAA)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                //--------------------------------
                // 各情報を格納する
                //--------------------------------
                //予約領域へ書込み
                lRet = USB_WriteByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_RESERVED, (ushort)ConstNUM.PORDUCT_ID_SIZE,
                                     stUnitInfo.arybyReserved);
                // Regions are written in the order reserved, unit ID, sensor name, serial number,
                // wavelength; each write is followed by a 100 ms wait, and a failure stops the
                // sequence with earlier regions already changed.
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                // ユニットID
                lRet = USB_WriteByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_UNIT_ID, (ushort)ConstNUM.UNIT_ID_SIZE,
                                     stUnitInfo.arybyUnitID);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //センサー情報
                lRet = USB_WriteByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_SENSOR_NAME, (ushort)ConstNUM.SENSOR_NAME_SIZE,
                                     stUnitInfo.arybySensorName);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //シリアル番号を格納する
                lRet = USB_WriteByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_SERIAL_NUMBER, (ushort)ConstNUM.SERIAL_NUMBER_SIZE,
                                     stUnitInfo.arybySerialNumber);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //測定可能波長帯(上限)を格納する
                wk16 = BitConverter.GetBytes(stUnitInfo.usWaveLengthUpper);

                //書き込みのバイト順序は
                //結果buf[0]にaryTmp[1]
                //結果buf[1]にaryTmp[0]
                //結果buf[2]にaryTmp[3]
                //結果buf[3]にaryTmp[2]
                //のため順番を入れ替える
                wk8[0] = wk16[1];
                wk8[1] = wk16[0];

                //測定可能波長帯(下限)を格納する
                wk16 = BitConverter.GetBytes(stUnitInfo.usWaveLengthLower);

                wk8[2] = wk16[1];
                wk8[3] = wk16[0];

                // wk8 holds the upper limit in bytes 0-1 and the lower in bytes 2-3, each high
                // byte first. Example: upper 1100 = 0x044C, GetBytes gives 4C 04 on a
                // little-endian host, stored as 04 4C.
                lRet = USB_WriteByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_WAVELENGTH, (ushort)ConstNUM.WAVELENGTH_SIZE,
                                     wk8);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }

            finally
            {

            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>ユニット情報を取得する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="stUnitInfo">ユニット情報が返される構造体</param>
        /// <returns>ユニットのステータス値</returns>
        private ushort ReadUnitInformation(IntPtr hDeviceHandle, ref UNIT_INFORMATION stUnitInfo)
        {
            ushort lRet;
            byte[] wk = new byte[4];
            byte[] wk16 = new byte[2];

            try
            {
                // Reads unit ID, sensor name, serial number, reserved region, then wavelengths,
                // each straight into stUnitInfo's arrays; a failure returns with earlier arrays
                // filled and the failed one cleared by USB_ReadByteEEPROM.
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                //ユニットIDを取得する
                lRet = USB_ReadByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_UNIT_ID, (ushort)ConstNUM.UNIT_ID_SIZE,
                                            ref stUnitInfo.arybyUnitID);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //センサー情報
                lRet = USB_ReadByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_SENSOR_NAME, (ushort)ConstNUM.SENSOR_NAME_SIZE,
                                            ref stUnitInfo.arybySensorName);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //シリアル番号を取得する
                lRet = USB_ReadByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_SERIAL_NUMBER, (ushort)ConstNUM.SERIAL_NUMBER_SIZE,
                                            ref stUnitInfo.arybySerialNumber);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //予約領域を取得する
                lRet = USB_ReadByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_RESERVED, (ushort)ConstNUM.PORDUCT_ID_SIZE,
                                            ref stUnitInfo.arybyReserved);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //測定可能波長(上限)と測定可能波長(下限)を取得する
                lRet = USB_ReadByteEEPROM(hDeviceHandle, (ushort)ConstNUM.ADDRESS_WAVELENGTH, (ushort)ConstNUM.WAVELENGTH_SIZE, ref wk);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //読み込みのバイト順序は文字コード順にLow-Highの順で格納されているので
                //数値型に変換する場合は入れ替えないといけない
                wk16[0] = wk[1];
                wk16[1] = wk[0];
                // With the swap above, ToUInt16 on a little-endian host reads the stored pair high
                // byte first, the inverse of WriteUnitInformation. Example: wk[0] = 0x04, wk[1] =
                // 0x4C gives 0x044C = 1100.
                stUnitInfo.usWaveLengthUpper = BitConverter.ToUInt16(wk16, 0);

                // Bytes 2 and 3 give the lower limit the same way.
                wk16[0] = wk[3];
                wk16[1] = wk[2];
                stUnitInfo.usWaveLengthLower = BitConverter.ToUInt16(wk16, 0);
            }
            catch (System.Exception)
            {
                // Any exception here, e.g. from a null stUnitInfo, is reported as
                // ERROR_EEPROM_ACCESS, the same code as a failed read.
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }
            finally
            {
            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>校正値を取得する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="arydblCalibValue">校正値</param>
        /// <returns>ユニットのステータス値</returns>
        private ushort ReadCalibrationValue(IntPtr hDeviceHandle, ref double[] arydblCalibValue)
        {
            int i;

            try
            {
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                // Fewer than six elements is a parameter error; elements past index 5 are left
                // untouched.
                if (arydblCalibValue.Length < 6)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                // Value i lives at EEPROM address 16 * i, i.e. 0, 16, 32, 48, 64 and 80. The loop
                // stops at the first failure: after a failed read that element is unchanged, after
                // a failed parse it is 0.0.
                for (i = 0; i < 6; i++)
                {
                    if (GetCalibration(hDeviceHandle, (ushort)(16 * i), ref arydblCalibValue[i]) == false)
                    {
                        return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                    }
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }
            finally
            {
            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>校正値を取得する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">アドレス</param>
        /// <param name="dblCalibValue">校正値</param>
        /// <returns>ユニットのステータス値</returns>
        private Boolean GetCalibration(IntPtr hDeviceHandle, ushort usAddress, ref double dblCalibValue)
        {
            // 17 bytes, so a zero byte can follow the 16 text bytes read from EEPROM.
            byte[] arybyData = new byte[17];
            ushort lRet;
            String strData = "";

            // On a failed read the EEPROM helper clears the 16 bytes and this method returns false
            // without touching dblCalibValue.
            lRet = USB_ReadByteEEPROM(hDeviceHandle, usAddress, 16, ref arybyData);

            if (lRet != (ushort)ConstNUM.ERROR_NONE)
            {
                return false;
            }

            // Byte 12 is forced to 0x45, the ASCII letter E that SetCalibration's format puts at
            // index 12 in text such as +1.500000000E+00, so the exponent marker is present
            // whatever byte was read there.
            arybyData[12] = 0x45;
            arybyData[16] = 0x00;
            strData = System.Text.Encoding.ASCII.GetString(arybyData);

            try
            {
                // InvariantCulture keeps the dot as decimal separator on any machine locale,
                // matching the format SetCalibration writes.
                dblCalibValue = Double.Parse(strData, CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                // Text that does not parse gives 0.0 and false.
                dblCalibValue = 0.0;
                return false;
            }

            return true;
        }

        /// <summary>校正値を設定する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="arydblCalibValue">校正値</param>
        /// <returns>ユニットのステータス値</returns>
        private ushort WriteCalibrationValue(IntPtr hDeviceHandle, double[] arydblCalibValue)
        {
            int i;

            try
            {
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                if (arydblCalibValue.Length < 6)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                // Stops at the first failed write with the earlier fields already rewritten; each
                // write is followed by a 100 ms wait, so six values take at least 600 ms.
                for (i = 0; i < 6; i++)
                {
                    if (SetCalibration(hDeviceHandle, (ushort)(16 * i), arydblCalibValue[i]) == false)
                    {
                        return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                    }
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }
            finally
            {
            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>校正値を設定する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">アドレス</param>
        /// <param name="dblCalibValue">校正値</param>
        /// <returns>ユニットのステータス値</returns>
        private Boolean SetCalibration(IntPtr hDeviceHandle, ushort usAddress, double dblCalibValue)
        {
            byte[] arybyData = new byte[16];
            ushort lRet;
            String strTemp = "";

            // The format gives a sign, one digit, nine decimals and a signed exponent of at least
            // two digits, 16 characters for exponents from -99 to 99. Example: 1.5 gives
            // +1.500000000E+00 and -0.00123 gives -1.230000000E-03.
            strTemp = dblCalibValue.ToString("+0.000000000E+00;-0.000000000E+00", CultureInfo.InvariantCulture);

            // Code page 932 encodes these ASCII characters as one byte each, so the array length
            // equals the string length.
            arybyData = System.Text.Encoding.GetEncoding(932).GetBytes(strTemp);
            // Mirrors GetCalibration, which forces the same byte when reading the field back.
            arybyData[12] = 0x45;

            // Sends 16 bytes to the field at usAddress; the EEPROM write helper then waits 100 ms.
            lRet = USB_WriteByteEEPROM(hDeviceHandle, usAddress, 16, arybyData);

            if (lRet != (ushort)ConstNUM.ERROR_NONE)
            {
                return false;
            }

            return true;
        }

        /// <summary>EEPROM読み出し</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出し開始アドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数</param>
        /// <param name="arybyBuffer">EEPROM読み出しバイト数,valueに表示可能サイズ分のバイト数理以上を指定する</param>
        /// <returns>エラー種別</returns>
        private ushort USB_ReadByteEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, ref byte[] arybyBuffer)
        {
            ushort lRet;
            int i = 0;

            try
            {
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                // The raw EEPROM address goes in the value field, and the read counts as failed
                // unless exactly usDataLength bytes arrive.
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_READ_BYTE_EEPROM, 
                                            usAddress, (ushort)0, usDataLength, ref arybyBuffer);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    //取得エラー発生場合、usDataLength + 1バイトの領域が指定されるので
                    //usDataLengthから最後の領域は０で初期化して戻る
                    for (i = 0; i < usDataLength; i++)
                    {
                        // Only the requested bytes are cleared, so a failed read never leaves a
                        // partial transfer in the buffer.
                        arybyBuffer[i] = 0;
                    }

                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {
                // Exceptions report ERROR_UNKNOWN, which callers such as ReadUnitInformation treat
                // like any other failure.
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {

            }

            return lRet;
        }

        /// <summary>EEPROM書き込み</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM書き込み開始アドレス</param>
        /// <param name="usDataLength">EEPROM書き込みバイト数</param>
        /// <param name="arybyBuffer">EEPROM書き込みバッファ</param>
        /// <returns>エラー種別</returns>
        private ushort USB_WriteByteEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, byte[] arybyBuffer)
        {
            ushort lRet;

            try
            {
                if (hDeviceHandle == (IntPtr)(-1))
                {
                    return (ushort)ConstNUM.ERROR_COMMUNICATION;
                }

                // Same addressing as the read helper, with arybyBuffer as the OUT data stage.
                lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_WRITE_BYTE_EEPROM,
                                            usAddress, (ushort)0, usDataLength, ref arybyBuffer);
                // Waits 100 ms after every write, success or not, and outside the transfer lock,
                // so each EEPROM region written costs at least this long.
                Thread.Sleep(100);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>センサデータを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usPixelSize">センサの画素数</param>
        /// <param name="aryusBuffer">センサ読み出しデータを格納する</param>
        /// <returns>エラー種別</returns>
        private ushort USB_ReadData(int nDeviceHandle,ushort usPixelSize, ref ushort[] aryusBuffer)
        {
            int nIndex = 0;
            int i = 0;
            byte[] bufferReceive;
            uint Transferred = 0;
            ushort datasize = 0;
            byte[] aryTemp = new byte[2];

            try
            {
                // Held for the whole read, including the pipe read that has no timeout, so control
                // transfers to every slot wait until this read returns.
                Monitor.Enter(this.m_syncObject);

                nIndex = nDeviceHandle - 1;

                // Two bytes per pixel, e.g. 1024 pixels request 2048 bytes in one bulk read.
                datasize = (ushort)(usPixelSize * 2);
                bufferReceive = new byte[datasize];

                //無限待ちになるため、タイムアウト設定しない
                if (m_aryWinUSB[nIndex].WinUSB_ReadPipe(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe, bufferReceive, datasize,
                                                      ref Transferred, IntPtr.Zero) == false)
                {
                    //リセットパイプ
                    m_aryWinUSB[nIndex].WinUSB_ResetPipe(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe);
                    // A failed read resets the bulk-in pipe before reporting ERROR_READ_TIMEOUT.
                    return ((int)ConstNUM.ERROR_READ_TIMEOUT);
                }

                // A short transfer gives ERROR_SENSOR_DATA and leaves aryusBuffer untouched.
                if (datasize != Transferred)
                {
                    return ((int)ConstNUM.ERROR_SENSOR_DATA);
                }

                for (i = 0; i < usPixelSize; i++)
                {
                    // Each pixel comes high byte first; swapping it into aryTemp lets the
                    // little-endian ToUInt16 rebuild it. Example: bytes 0x12, 0x34 give 0x1234.
                    aryTemp[0] = bufferReceive[i * 2 + 1];
                    aryTemp[1] = bufferReceive[i * 2];

                    aryusBuffer[i] = BitConverter.ToUInt16(aryTemp, 0);
                }

                // First two words 0x0000, 0xF0F0 or 0xF0F0, 0x0000 mark a busy buffer; the decoded
                // data stays in aryusBuffer but the call reports ERROR_BUFFER_BUSY.
                if (aryusBuffer[0] == 0x0000 && aryusBuffer[1] == 0xF0F0)
                {
                    return ((int)ConstNUM.ERROR_BUFFER_BUSY);
                }

                if (aryusBuffer[0] == 0xF0F0 && aryusBuffer[1] == 0x0000)
                {
                    return ((int)ConstNUM.ERROR_BUFFER_BUSY);
                }

            }
            catch (System.Exception)
            {
                return ((int)ConstNUM.ERROR_UNKNOWN);
            }
            finally
            {
                Monitor.Exit(this.m_syncObject);
            }

            return ((int)ConstNUM.ERROR_NONE);
        }

        /// <summary>センサデータとトリガーフラグを取得する</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="usPixelSize">センサの画素数</param>
        /// <param name="aryusBuffer">センサ読み出しデータを格納する</param>
        /// <param name="aryusHeader">ヘッダ情報を格納する</param>
        /// <returns>エラー種別</returns>
        //---------------------------
        // ﾍｯﾀﾞーデータ読み取り処理
        //---------------------------
        private ushort USB_ReadDataEx(int nDeviceHandle, ushort usPixelSize, ref ushort[] aryusBuffer, ref ushort[] aryusHeader)
        {
            int nIndex = 0;
            int i = 0;
            uint  Transferred = 0;
            byte[] bufferReceive;
            byte[] aryTemp = new byte[2];
            ushort datasize = 0;
            ushort usTempBuf = 0;

            try
            {
                // Same lock as USB_ReadData, covering all slots for the whole read.
                Monitor.Enter(this.m_syncObject);

                nIndex = nDeviceHandle - 1;

                //----------------
                // ﾍｯﾀﾞ読み取り  
                //----------------
                //ｾﾝｻﾃﾞｰﾀ + ﾍｯﾀﾞﾃﾞｰﾀを読み取る
                datasize = 4160;
                // The read size is fixed at 4160 bytes, 2080 words: 32 header words then pixel
                // words, so at most 2048 pixels fit. The transfer must return exactly 4160 bytes
                // whatever usPixelSize is.
                bufferReceive = new byte[datasize];

                //無限待ちになるため、タイムアウト設定しない
                if (m_aryWinUSB[nIndex].WinUSB_ReadPipe(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe, bufferReceive, datasize,
                                                      ref Transferred, IntPtr.Zero) == false)
                {
                    //リセットパイプ
                    m_aryWinUSB[nIndex].WinUSB_ResetPipe(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe);
                    return ((int)ConstNUM.ERROR_READ_TIMEOUT);
                }
                if (datasize != Transferred)
                {
                    return ((int)ConstNUM.ERROR_SENSOR_DATA);
                }

                //読み取りﾃﾞｰﾀの内、ﾍｯﾀの32word分取得
                for (i = 0; i < 32; i++)
                {
                    // Header words use the same high-byte-first layout as the pixels and fill
                    // aryusHeader[0] to aryusHeader[31].
                    aryTemp[0] = bufferReceive[i * 2 + 1];
                    aryTemp[1] = bufferReceive[i * 2];

                    aryusHeader[i] = BitConverter.ToUInt16(aryTemp, 0);
                }
 
                //ﾍｯﾀﾞ読み取りが正常の場合
                //正常値：0x0002
                //ﾄﾘｶﾞによる積分時間待ち：0x0003
                usTempBuf = aryusHeader[0];
                // Word 0 decides before any pixel is copied: 0x0002 continues, 0x0003 gives
                // ERROR_INTEGRATION, anything else ERROR_BUFFER_BUSY; in both early cases
                // aryusHeader is already filled and aryusBuffer is left as passed in.
                if (usTempBuf != 0x0002)
                {
                    //積分時間待ち（エラーではない）
                    if (usTempBuf == 0x0003)
                    {
                        return ((int)ConstNUM.ERROR_INTEGRATION);
                    }
                    //ﾍｯﾀﾞ読み取りﾃﾞｰﾀが不正値の場合
                    else
                    {
                        return (int)ConstNUM.ERROR_BUFFER_BUSY;
                    }

                }

                //ﾍｯﾀﾞ読み取りﾃﾞｰﾀの内、ｾﾝｻ検出数取得
                //読み取りデータ数の確認
                usTempBuf = aryusHeader[2];
                // Header word 2 must equal usPixelSize, e.g. a header saying 1024 for a 2048-pixel
                // request gives ERROR_SENSOR_DATA.
                if (usTempBuf != usPixelSize)
                {
                    return ((int)ConstNUM.ERROR_SENSOR_DATA);
                }

                //----------------
                // ﾃﾞｰﾀ読み取り  
                //----------------
                //１センサ分のﾃﾞｰﾀ取得
                for (i = 0; i < usPixelSize; i++)
                {
                    // Pixel i starts at byte (32 + i) * 2, right after the 64 header bytes; e.g.
                    // pixel 0 is bytes 64 and 65.
                    aryTemp[0] = bufferReceive[(32 + i) * 2 + 1];
                    aryTemp[1] = bufferReceive[(32 + i) * 2];

                    aryusBuffer[i] = BitConverter.ToUInt16(aryTemp, 0);
                }

                //読み取り結果check
                if (aryusBuffer[0] == 0x0000 && aryusBuffer[1] == 0xF0F0)
                {
                    return ((int)ConstNUM.ERROR_BUFFER_BUSY);
                }
                if (aryusBuffer[0] == 0xF0F0 && aryusBuffer[1] == 0x0000)
                {
                    return ((int)ConstNUM.ERROR_BUFFER_BUSY);
                }

            }
            catch (System.Exception)
            {
                return ((int)ConstNUM.ERROR_UNKNOWN);
            }
            finally
            {
                Monitor.Exit(this.m_syncObject);
            }

            return ((int)ConstNUM.ERROR_NONE);
        }

        /// <summary>USB制御入力要求を送信する処理</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="byRequest">リクエスト</param>
        /// <param name="usValue">パラメータ</param>
        /// <param name="usIndex">パラメータ</param>
        /// <param name="usLength">サイズ</param>
        /// <param name="arybyBuffer">データ</param>
        /// <returns>エラー種別</returns>
        private ushort USB_ControlInRequest(IntPtr hDeviceHandle, byte byRequest, ushort usValue,ushort usIndex, ushort usLength,
		                                   ref byte[] arybyBuffer)
		{
			bool lRet = false;
			uint Transferred = 0;
			WinUSBDevice.WINUSB_SETUP_PACKET packet;

            try
            {
                // Every control transfer, to any slot, is serialized on m_syncObject, and the lock
                // stays held through the 20 ms pause after it.
                Monitor.Enter(this.m_syncObject);

			    if(hDeviceHandle == (IntPtr)(-1))
			    {
				    return (ushort)ConstNUM.ERROR_COMMUNICATION;
			    }

			    // The setup packet carries WINUSB_CONTROL_IN_REQUEST as request type, byRequest as
			    // the request code, and the caller's value, index and length unchanged.
			    packet = new WinUSBDevice.WINUSB_SETUP_PACKET();
			    packet.Index = usIndex;
			    packet.Length = usLength;
			    packet.Request = byRequest;
			    packet.RequestType = (byte)ConstNUM.WINUSB_CONTROL_IN_REQUEST;
			    packet.Value = usValue;

			    //CONTROL転送設定
			    lRet = WinUSBDevice.WinUsb_ControlTransfer(hDeviceHandle, packet, arybyBuffer, (uint)usLength, ref Transferred, default(IntPtr));

			    // Pauses 20 ms after each transfer, whether it succeeded or not, before the result
			    // is examined.
			    Thread.Sleep(20);

			    if(lRet == false)
			    {
				    return (ushort)ConstNUM.ERROR_UNKNOWN;
			    }

			    // A short IN transfer counts as failure, so ERROR_NONE means the whole requested
			    // length was filled.
			    if(usLength != Transferred)
			    {
				    return (ushort)ConstNUM.ERROR_UNKNOWN;
			    }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
                Monitor.Exit(this.m_syncObject);
            }

			return (ushort)ConstNUM.ERROR_NONE;
		}

        /// <summary>USB制御出力要求を送信する処理</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="byRequest">リクエスト</param>
        /// <param name="usValue">パラメータ</param>
        /// <param name="usIndex">パラメータ</param>
        /// <param name="usLength">サイズ</param>
        /// <param name="arybyBuffer">データ</param>
        /// <returns>エラー種別</returns>
        private ushort USB_ControlOutRequest(IntPtr hDeviceHandle, byte byRequest, ushort usValue, ushort usIndex,ushort usLength,
		                            ref byte[] arybyBuffer)
		{
			bool lRet = false;
			uint Transferred = 0;
			WinUSBDevice.WINUSB_SETUP_PACKET packet;

            try
            {
                Monitor.Enter(this.m_syncObject);

			    if(hDeviceHandle == (IntPtr)(-1))
			    {
				    return (ushort)ConstNUM.ERROR_COMMUNICATION;
			    }

			    // Same packet layout with WINUSB_CONTROL_OUT_REQUEST; a null buffer with length 0
			    // is how the parameter and command requests send no data stage.
			    packet = new WinUSBDevice.WINUSB_SETUP_PACKET();
			    packet.Index = usIndex;
			    packet.Length = usLength;
			    packet.Request = byRequest;
			    packet.RequestType = (byte)ConstNUM.WINUSB_CONTROL_OUT_REQUEST;
			    packet.Value = usValue;

			    //CONTROL転送設定
			    lRet = WinUSBDevice.WinUsb_ControlTransfer(hDeviceHandle, packet, arybyBuffer, (uint)usLength, ref Transferred, default(IntPtr));

			    Thread.Sleep(20);

			    // Unlike the IN helper, the transferred count is not compared with usLength; only
			    // the call's own result is checked.
			    if(lRet == false)
			    {
				    return (ushort)ConstNUM.ERROR_UNKNOWN;
			    }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
                Monitor.Exit(this.m_syncObject);
            }

			return (ushort)ConstNUM.ERROR_NONE;
		}

        /// <summary>デバイスをオープンする</summary>
        /// <param name="nProductID">プロダクトID</param>
        /// <returns>デバイスハンドル</returns>
        private int OpenUSBDevice(int nProductID)
		{
            int i = 0;
            int nRet;

            // Slots are scanned in order and each free one is tried; a failed WinUSB_Open moves on
            // to the next free slot with that slot's index.
            for (i = 0; i < 8; i++)
            {
                if (m_aryWinUSB[i].m_WinUSBDevice.myDevInfo.deviceHandle == null)
                {
                    // クライアントドライバを開く
                    nRet = m_aryWinUSB[i].WinUSB_Open(i, (ushort)nProductID);
                    // Only a return of 1000 from WinUSB_Open is treated as success.
                    if (nRet == 1000)
                    {
                        int DeviceHandle = i + 1;
                        // Loads the slot's parameter cache from the device so SetParameter's
                        // change detection starts from the unit's actual settings; the status is
                        // not checked, so a failed read still yields a handle.
                        USB_GetParameter(DeviceHandle, ref m_aryUnitParam[i]);
                        return DeviceHandle;
                    }
                }
            }

            // -1 when every slot is taken or no open succeeded.
            return (-1);
        }

        /// <summary>パイプをオープンする</summary>
        /// <param name="nDeviceHandle">デバイスハンドル</param>
        /// <param name="byInterface">固定0</param>
        /// <param name="byPipe">固定0</param>
        /// <returns>パイプハンドル</returns>
        private int OpenPipe(int nDeviceHandle, byte byInterface, byte byPipe)
        {
            bool ret = false;
            int nIndex = 0;
            int i = 0;
            WinUSBDevice.USB_INTERFACE_DESCRIPTOR Descriptor = new WinUSBDevice.USB_INTERFACE_DESCRIPTOR();
            WinUSBDevice.WINUSB_PIPE_INFORMATION Pipe = new WinUSBDevice.WINUSB_PIPE_INFORMATION();

            // No range check here; USB_OpenPipe has already done it.
            nIndex = nDeviceHandle - 1;

            //WinUSBに関連付けられている最初のインターフェイスの記述子を取得
            ret = WinUSBDevice.WinUsb_QueryInterfaceSettings(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle,
                                                            (byte)0, ref Descriptor);

            // If the interface descriptor cannot be read, the whole device is closed, not just the
            // pipe.
            if (ret == false)
            {
                USB_CloseDevice(nDeviceHandle);
                return (-1);
            }

            // Walks every endpoint of the interface; with zero endpoints the loop does not run and
            // the handle is returned with no pipe IDs assigned.
            for (i = 0; i < Descriptor.bNumEndpoints; i++)
            {
                //次の値を渡して、エンドポイントに関係する情報を取得
                //最初のパラメータ: 1つ以上のUSBインターフェイスのあるUSBインターフェイスを指定する Winusb.dllインターフェイス ハンドルへのハンドル
                //2番目のパラメータ: デバイスのUSB構成を使用した代替設定番号を指定する
                //4番目のパラメータ[in] : デバイスのエンドポイントのパイプに関する情報へのポインターを渡されるWINUSB_PIPE_INFORMATION構造体へのポインターを指定する
                ret = WinUSBDevice.WinUsb_QueryPipe(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.winUsbHandle, byInterface, System.Convert.ToByte(i), ref Pipe);
                if (ret == false)
                {
                    break;
                }

                // Bulk and interrupt endpoints are sorted by direction into the slot's four pipe
                // IDs, a later endpoint of the same kind overwriting an earlier one, and each has
                // IGNORE_SHORT_PACKETS set to false.
                if ((Pipe.PipeType == WinUSBDevice.USBD_PIPE_TYPE.UsbdPipeTypeBulk) &&
                     (m_aryWinUSB[nIndex].m_WinUSBDevice.UsbEndpointDirectionIn(Pipe.PipeId)))
                {
                    m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe = Pipe.PipeId;

                    //IGNORE_SHORT_PACKETS パイプ ポリシーを設定
                    m_aryWinUSB[nIndex].m_WinUSBDevice.SetPipePolicy(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkInPipe,
                        Convert.ToUInt32(WinUSBDevice.POLICY_TYPE.IGNORE_SHORT_PACKETS), Convert.ToByte(false));
                }
                else if ((Pipe.PipeType == WinUSBDevice.USBD_PIPE_TYPE.UsbdPipeTypeBulk) &&
                          (m_aryWinUSB[nIndex].m_WinUSBDevice.UsbEndpointDirectionOut(Pipe.PipeId)))
                {
                    m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkOutPipe = Pipe.PipeId;

                    //IGNORE_SHORT_PACKETS パイプ ポリシーを設定
                    m_aryWinUSB[nIndex].m_WinUSBDevice.SetPipePolicy(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.bulkOutPipe,
                        Convert.ToUInt32(WinUSBDevice.POLICY_TYPE.IGNORE_SHORT_PACKETS), Convert.ToByte(false));
                }
                else if ((Pipe.PipeType == WinUSBDevice.USBD_PIPE_TYPE.UsbdPipeTypeInterrupt) &&
                    (m_aryWinUSB[nIndex].m_WinUSBDevice.UsbEndpointDirectionIn(Pipe.PipeId)))
                {
                    m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptInPipe = Pipe.PipeId;

                    //IGNORE_SHORT_PACKETS パイプ ポリシーを設定
                    m_aryWinUSB[nIndex].m_WinUSBDevice.SetPipePolicy(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptInPipe,
                        Convert.ToUInt32(WinUSBDevice.POLICY_TYPE.IGNORE_SHORT_PACKETS), Convert.ToByte(false));
                }
                else if ((Pipe.PipeType == WinUSBDevice.USBD_PIPE_TYPE.UsbdPipeTypeInterrupt) &&
                    (m_aryWinUSB[nIndex].m_WinUSBDevice.UsbEndpointDirectionOut(Pipe.PipeId)))
                {
                    m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptOutPipe = Pipe.PipeId;

                    //IGNORE_SHORT_PACKETS パイプ ポリシーを設定
                    m_aryWinUSB[nIndex].m_WinUSBDevice.SetPipePolicy(m_aryWinUSB[nIndex].m_WinUSBDevice.myDevInfo.interruptOutPipe,
                        Convert.ToUInt32(WinUSBDevice.POLICY_TYPE.IGNORE_SHORT_PACKETS), Convert.ToByte(false));
                }
                else
                {
                    // Any other endpoint type, e.g. isochronous, fails the whole open.
                    ret = false;
                    break;
                }

            }

            // A failed QueryPipe or an unsupported endpoint closes the device, so it has to be
            // opened again before retrying.
            if (ret == false)
            {
                //オープンしたユニットすべてクローズして終了
                USB_CloseDevice(nDeviceHandle);
                return (-1);
            }

            // The device handle doubles as the pipe handle.
            return nDeviceHandle;
        }

        /// <summary>ステータスを取得する(ハイスピードサンプリング用)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="byFlag">積分信号待ちかどうかが返される変数</param>
        /// <param name="usCount">ハイスピードサンプリングのカウンタ値が返される変数</param>
        /// <returns>エラー種別</returns>
        private ushort GetStatusRequest(IntPtr hDeviceHandle, ref byte byFlag, ref ushort usCount)
        {
            byte[] aryData = new byte[16];
            // One IN transfer of 16 status bytes.
            ushort lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_A , (ushort)0, (ushort)0,(ushort)16, ref aryData);
			if(lRet != (ushort)ConstNUM.ERROR_NONE)
			{
				return lRet;
			}

			byFlag = aryData[0];
			// The counter is bytes 6 and 7, high byte first, e.g. 0x01, 0x2C gives 300; both
			// outputs are left untouched on failure.
			usCount = (ushort)((aryData[6]<<8) + aryData[7]);

			return lRet;
        }

        /// <summary>温度を取得する(デバッグ用)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="dblTemperature">温度センサ出力値</param>
        /// <returns>エラー種別</returns>
        private ushort GetTemperature(IntPtr hDeviceHandle, ref double dblTemperature)
        {
            ushort lRet;
            byte[] aryData = new byte[2];
            byte byCurrent = 0;
            short sCurrent = 0;

            try
            {
                // Two bytes arrive high byte first.
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_GET_TEMP, (ushort)0, (ushort)0, (ushort)2, ref aryData);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                // Swapping them lets the little-endian ToInt16 read a signed value, e.g. 0x19,
                // 0x00 becomes 0x1900.
                byCurrent = aryData[0];
                aryData[0] = aryData[1];
                aryData[1] = byCurrent;

                //Mask out unused bits
                aryData[0] = (byte)(aryData[0] & 0xFF);
                aryData[1] = (byte)(aryData[1] & 0xFF);

                sCurrent = BitConverter.ToInt16(aryData, 0);
                // The shift on a short is arithmetic, so the sign survives and the low four bits
                // drop; each remaining step is 0.0625. Example: 0x1900 >> 4 = 400, giving 25.0;
                // 0xFF00 = -256 >> 4 = -16, giving -1.0.
                sCurrent = (short)(sCurrent >> 4);
                dblTemperature = (double)sCurrent * 0.0625;
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {

            }

			return lRet;
        }

        /// <summary>表示できるEEPROMの初期化(基板起動のみ対応)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="bySet">PC画面に表示できるEEPROM変数の初期化するかどうか(1:初期化、0:初期化しない)</param>
        /// <returns>エラー種別</returns>
        private ushort SetEepromDefaultParameter(IntPtr hDeviceHandle, byte bySet)
        {
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;
            byte[] aryData = null;

            try
            {
                // bySet travels in the value field with index 0 and no data stage.
                lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SET_EEPpARAM_DEFAULT, bySet, (byte)0, (byte)0, ref aryData);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {

            }

            return (ushort)ConstNUM.ERROR_NONE;
        }

        /// <summary>ユーザー領域読み出し(基板起動のみ対応)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出しアドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数,valueに表示可能サイズ分のバイト数理以上を指定する</param>
        /// <param name="arybyBuffer">EEPROM読み出しバッファ</param>
        /// <returns>エラー種別</returns>
        private ushort UserReadEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, ref byte[] arybyBuffer)
        {
            ushort lRet;
            int i = 0;

            try
            {
                //予約領域文オフセット
                if (usAddress >= 256)
                {
                    // User addresses 0 to 255 map to raw EEPROM addresses 128 to 383, e.g. user
                    // address 10 reads raw address 138.
                    return (ushort)ConstNUM.ERROR_EEPROM_ADDRESS_OVER;
                }
                usAddress += 128;

                if (usAddress >= 384)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ADDRESS_OVER;
                }

                // At most 64 bytes per call.
                if (usDataLength > 64)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_DATA_OVER;
                }

                // The range must end at or before raw address 384; e.g. user address 250 with 10
                // bytes gives 378 + 10 = 388, which returns ERROR_EEPROM_LOW_SPACE.
                if ((usAddress + usDataLength) > 384)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_LOW_SPACE;
                }

                if (arybyBuffer == null)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                // The buffer must be exactly usDataLength long, not merely large enough.
                if (arybyBuffer.Length != usDataLength)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                //EEPROMから読み込む
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_READ_BYTE_EEPROM, usAddress,
                                        (ushort)0, usDataLength, ref arybyBuffer);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    //取得エラー発生場合、usDataLength + 1バイトの領域が指定されるので
                    //usDataLengthから最後の領域は０で初期化して戻る
                    for (i = 0; i < usDataLength; i++)
                    {
                        arybyBuffer[i] = 0;
                    }

                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {
                // Exceptions here report ERROR_EEPROM_ACCESS, while the raw-address helpers report
                // ERROR_UNKNOWN.
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }
            finally
            {
            }
            return lRet;
        }

        /// <summary>ユーザー領域書き込み(基板起動のみ対応)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM書き込みアドレス</param>
        /// <param name="usDataLength">EEPROM書き込みバイト数</param>
        /// <param name="arybyBuffer">EEPROM書き込みバッファ</param>
        /// <returns>エラー種別</returns>
        private ushort UserWriteEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, byte[] arybyBuffer)
        {
            ushort lRet;
            int i = 0;
            ushort usBase;
            ushort usOffset;
            byte[] arybyTemp = null;

            try
            {
                //予約領域文オフセット
                if (usAddress >= 256)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ADDRESS_OVER;
                }
                // Same 0 to 255 user window and 128 offset as UserReadEEPROM.
                usAddress = (ushort)(usAddress + 128);
                if (usAddress >= 384)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ADDRESS_OVER;
                }

                if (usDataLength > 64)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_DATA_OVER;
                }

                if ((usAddress + usDataLength) > 384)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_LOW_SPACE;
                }

                if (arybyBuffer == null)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                if (arybyBuffer.Length != usDataLength)
                {
                    return (ushort)ConstNUM.ERROR_INVALID_PARAMETER;
                }

                // Room for usOffset + usDataLength bytes, which reaches 65 when an odd address
                // starts a 64-byte write.
                arybyTemp = new byte[65]; //+1

                //--------------------------
                //2Byteの境界にアライメントする
                //--------------------------
                usOffset = (ushort)(usAddress % 2);
                // The page starts at the even address at or below the target; e.g. user address 5
                // is raw 133, giving offset 1 and base 132.
                usBase = (ushort)(usAddress - usOffset);

                //ユーザー領域から64バイト読み込み
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_READ_BYTE_EEPROM, usBase,
                                            (ushort)0, (ushort)ConstNUM.PAGE_SIZE, ref arybyTemp);

                // The page is read from the base first, so bytes outside the new data are written
                // back with what was read.
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

                //EEPROMバッファに変更データを設定
                for (i = 0; i < usDataLength; i++)
                {
                    // New data is overlaid at usOffset, e.g. with offset 1, arybyBuffer[0] goes to
                    // arybyTemp[1].
                    arybyTemp[usOffset + i] = arybyBuffer[i];
                }

                //EEPROMに64byte書き込み
                lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_WRITE_BYTE_EEPROM, usBase,
                                            (ushort)0, (ushort)Math.Max((int)ConstNUM.PAGE_SIZE, usOffset + usDataLength), ref arybyTemp);
                // The write above sends max(PAGE_SIZE, usOffset + usDataLength) bytes from the
                // base, e.g. offset 1 with 64 bytes sends 65; this adds 20 ms to the helper's own
                // pause.
                Thread.Sleep(20);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }

            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>EEPROM読み出し</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM読み出しアドレス</param>
        /// <param name="usDataLength">EEPROM読み出しバイト数</param>
        /// <param name="arybyBuffer">EEPROM読み出しバッファ</param>
        /// <returns>エラー種別</returns>
        private ushort ReadEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, ref byte[] arybyBuffer)
        {
            ushort lRet;
            int i = 0;

            try
            {

                //EEPROM読み出し
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_READ_BYTE_EEPROM, 
                                            usAddress,(ushort)0, usDataLength, ref arybyBuffer);

                // No range checks: any raw address and length go to the device, and on failure the
                // requested bytes are cleared.
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    //取得エラー発生場合、usDataLength + 1バイトの領域が指定されるので
                    //usDataLengthから最後の領域は０で初期化して戻る
                    for (i = 0; i < usDataLength; i++)
                    {
                        arybyBuffer[i] = 0;
                    }

                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {

                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>EEPROM書き込み</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="usAddress">EEPROM書き込み開始アドレス</param>
        /// <param name="usDataLength">EEPROM書き込みバイト数(64)</param>
        /// <param name="arybyBuffer">EEPROM書き込みバッファ</param>
        /// <returns>エラー種別</returns>
        private ushort WriteEEPROM(IntPtr hDeviceHandle, ushort usAddress, ushort usDataLength, byte[] arybyBuffer)
        {
            ushort lRet;

            try
            {
                // Always requests PAGE_SIZE bytes from usAddress and waits 100 ms afterwards,
                // success or not.
                lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_WRITE_BYTE_EEPROM,
                                            usAddress, (ushort)0, (ushort)ConstNUM.PAGE_SIZE, ref arybyBuffer);

                Thread.Sleep(100);

                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_EEPROM_ACCESS;
                }
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>外部電源の状態を取得する</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <returns>エラー種別</returns>
        private ushort CheckExternalPower(IntPtr hDeviceHandle)
        {
            ushort lRet;
            byte[] aryData = new byte[1];

            try
            {
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_CHECK_EXT,
                                (ushort)0, (ushort)0, (ushort)1, ref aryData);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                // The status byte maps to WARNING_NO_EX_POWER, WARNING_EX_POWER or, for any other
                // value, WARNING_UNKNOWN, and that warning code is what the method returns on
                // success.
                switch (aryData[0])
                {
                    case (byte)ConstNUM.EXTERNAL_POWER_OFF:
                        lRet = (ushort)ConstNUM.WARNING_NO_EX_POWER;
                        break;
                    case (byte)ConstNUM.EXTERNAL_POWER_ON:
                        lRet = (ushort)ConstNUM.WARNING_EX_POWER;
                        break;
                    default:
                        lRet = (ushort)ConstNUM.WARNING_UNKNOWN;
                        break;
                }

            }
            catch (System.Exception)
            {

                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

			return lRet;
        }

        /// <summary>CPLD更新(デバッグ用)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <returns>エラー種別</returns>
        private ushort UpdatPLD(IntPtr hDeviceHandle)
        {
            ushort lRet;
            byte[] aryData = new byte[2];
            ushort usRecieveData = 0;

            try
            {
                //エラーをクリアする
                lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_PLD_UPDATE,
                                (ushort)0, (ushort)0, (ushort)0, ref aryData);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }

                // Polls the same request code as an IN request every 200 ms until the two status
                // bytes, read high byte first, are zero; there is no attempt limit, so only a zero
                // status or a failed request ends the loop.
                while (true)
                {
                    //Confirm whether busy
                    lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_PLD_UPDATE,
                                (ushort)0, (ushort)0, (ushort)2, ref aryData);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return (ushort)ConstNUM.ERROR_UNKNOWN;
                    }
                    // e.g. 0x00, 0x01 gives 1 and polling continues.
                    usRecieveData = (ushort)(aryData[0] * 256 + aryData[1]);

                    if (usRecieveData == 0)
                    {
                        //BUSY解除
                        break;
                    }

                    Thread.Sleep(200);
                }

                //CPLD更新API実行
                Array.Clear(aryData, 0, aryData.Length);
                // The buffer was cleared first, so the result code comes only from this reply.
                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_BOOTUPD,
                                (ushort)0, (ushort)0, (ushort)2, ref aryData);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return (ushort)ConstNUM.ERROR_UNKNOWN;
                }
                // The reply is read high byte first; 0 to 5 map to named codes, 6 and anything
                // else to literal codes.
                usRecieveData = (ushort)(aryData[0] * 256 + aryData[1]);

                switch (usRecieveData)
                {
                    case 0x0000:
                        lRet = (ushort)ConstNUM.ERROR_NONE;//正常終了
                        break;
                    case 0x0001:
                        lRet = (ushort)ConstNUM.WARNING_PLD_READFUSE;//READ FUSE　エラーが終了した
                        break;
                    case 0x0002:
                        lRet = (ushort)ConstNUM.WARNING_PLD_VERIFY;//VERIFY　エラーが終了した
                        break;
                    case 0x0003:
                        lRet = (ushort)ConstNUM.WARNING_PLD_BLANK;//BLANK　エラーが終了した
                        break;
                    case 0x0004:
                        lRet = (ushort)ConstNUM.WARNING_PLD_ERASE;//ERASE　エラーが終了した
                        break;
                    case 0x0005:
                        lRet = (ushort)ConstNUM.WARNING_PLD_PROGRAM;//PROGRAM　エラーが終了した
                        break;
                    case 0x0006:
                        lRet = 305;
                        break;
                    default:
                        lRet = 306;//原因不明で終了したがコミュニケーションはできている
                        break;
                }

            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>DLLのファイルバージョンを取得する</summary>
        /// <param name="strVersion">DLLバージョン</param>
        /// <returns>bool</returns>
        private Boolean GetDLLVersion(ref String strVersion)
        {
            try
            {
                // Reads the version resource of the file this assembly was loaded from;
                // FileVersion is null when the file carries no version information.
                FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                strVersion = myFileVersionInfo.FileVersion;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>ファームウエア情報取得(デバッグ用)</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="arybyVersion">ファームウェアバージョン</param>
        /// <param name="arybyBuildTime">コンパイル時刻</param>
        /// <returns>エラー種別</returns>
        private ushort GetFirmwareInfo(IntPtr hDeviceHandle, ref byte[] arybyVersion, ref byte[] arybyBuildTime, bool b2900)
        {
            ushort lRet = (ushort)ConstNUM.ERROR_UNKNOWN;
            byte[] aryTemp1 = null;
            byte[] aryTemp2 = null;
            byte[] aryTemp3 = null;
            byte[] aryTemp4 = null;

            try
            {
                // Version is 12 bytes, build date 12, build time 10, and the combined date and
                // time 12 + 10 = 22.
                aryTemp1 = new byte[12];
                aryTemp2 = new byte[12];
                aryTemp3 = new byte[10];
                aryTemp4 = new byte[22];

                lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.DEV_COMMAND_VERSUB,
                                (ushort)ConstNUM.DEV_VIRSION, (ushort)0, (ushort)12, ref aryTemp1);
                if (lRet != (ushort)ConstNUM.ERROR_NONE)
                {
                    return lRet;
                }
                // For product 0x2900 only the version is requested; the date and time buffers stay
                // zero apart from the space written below.
                if (b2900 == false)
                {
                    lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.DEV_COMMAND_BUILD,
                                    (ushort)ConstNUM.DEV_BUILDDATE, (ushort)0, (ushort)12, ref aryTemp2);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return lRet;
                    }

                    lRet = USB_ControlInRequest(hDeviceHandle, (byte)ConstNUM.DEV_COMMAND_BUILD, (ushort)ConstNUM.DEV_BUILDTIME,
                                    (ushort)0, (ushort)10, ref aryTemp3);
                    if (lRet != (ushort)ConstNUM.ERROR_NONE)
                    {
                        return lRet;
                    }
                }

                //日付と時刻付与をつけるためにbuild日付のNULL終端を空白に変換しておく
                aryTemp2[11] = 0x20;

                // The date fills bytes 0 to 11 of the result and the time bytes 12 to 21, with
                // byte 11 now a space between them.
                System.Buffer.BlockCopy(aryTemp2, 0, aryTemp4, 0, 12);
                System.Buffer.BlockCopy(aryTemp3, 0, aryTemp4, 12, 10);

                // The ref outputs are replaced by the new arrays, not filled, so arrays the caller
                // passed in are left unchanged.
                arybyVersion = aryTemp1;
                arybyBuildTime = aryTemp4;
            }
            catch (System.Exception)
            {
                return (ushort)ConstNUM.ERROR_UNKNOWN;
            }
            finally
            {
            }

            return lRet;
        }

        /// <summary>Peltierをシャットダウンする</summary>
        /// <param name="hDeviceHandle">デバイスハンドル</param>
        /// <param name="byEnable">Peltierをシャットダウンの可否を示す値</param>
        /// <returns>エラー種別</returns>
        private ushort ShutDownPeltiter(IntPtr hDeviceHandle, byte byEnable)
        {
            byte[] aryData = new byte[0];

            ushort lRet;
            ushort usData1;
            // byEnable is reduced to 0 or 1, e.g. 0x05 sends 1, and goes out in the value field
            // with an empty buffer and zero length.
            if (byEnable != 0)
            {
                usData1 = 1;
            }
            else
            {
                usData1 = 0;
            }

            lRet = USB_ControlOutRequest(hDeviceHandle, (byte)ConstNUM.USB_REQUEST_SHUTDOWN,
                                            usData1, (ushort)0, (ushort)0, ref aryData);
            if (lRet != (ushort)ConstNUM.ERROR_NONE)
            {
                return lRet;
            }

            return lRet;
        }
        #endregion
    }

}
