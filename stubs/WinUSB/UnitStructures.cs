// Stand-in for the unit structures of the vendor's WinUSB layer under CPRMU2 (no hardware here):
// the fields CPRMU2 and Hamamatsu_C13560 fill and read.
namespace CPRMU2_DLL
{
    /// <summary>Unit settings: integration time in microseconds, gain, trigger edge and mode, LD power.</summary>
    public class UNIT_PARAMETER
    {
        public uint unIntegrationTime;
        public byte byGain;
        public byte byTriggerEdge;
        public byte byTriggerMode;
        public byte byLDPower;
    }

    /// <summary>Unit information held in the unit's EEPROM; the arrays are sized for the EEPROM reads.</summary>
    public class UNIT_INFORMATION
    {
        public byte[] arybyUnitID = new byte[(int)ConstNUM.UNIT_ID_SIZE];
        public byte[] arybySensorName = new byte[(int)ConstNUM.SENSOR_NAME_SIZE];
        public byte[] arybySerialNumber = new byte[(int)ConstNUM.SERIAL_NUMBER_SIZE];
        public byte[] arybyReserved = new byte[(int)ConstNUM.PORDUCT_ID_SIZE];
        public ushort usWaveLengthUpper;
        public ushort usWaveLengthLower;
    }
}
