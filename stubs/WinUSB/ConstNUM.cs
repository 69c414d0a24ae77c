// Stand-in for the constants of the vendor's WinUSB layer under CPRMU2 (no hardware here). The
// values are this stand-in's own choice; SimulatedUnit speaks the same codes. Fixed by the callers:
// ERROR_NONE 0 and ERROR_BUFFER_BUSY 22 (Hamamatsu_C13560), the settings the driver sends (gain and
// trigger edge 255, trigger mode 0, LD power 0 to 3), and the PLD warnings 300 to 304 (305 and 306
// are bare numbers in CPRMU2).
namespace CPRMU2_DLL
{
    public enum ConstNUM
    {
        // Results.
        ERROR_NONE = 0,
        ERROR_COMMUNICATION = 1,
        ERROR_UNKNOWN = 2,
        ERROR_INVALID_PARAMETER = 3,
        ERROR_INVALID_INTEGRATION = 4,
        ERROR_PARAM_SETTING = 5,
        ERROR_EDGE_SETTING = 6,
        ERROR_LDPOWER_SETTING = 7,
        ERROR_INTEGRATION_SETTING = 8,
        ERROR_EEPROM_ACCESS = 10,
        ERROR_EEPROM_ADDRESS_OVER = 11,
        ERROR_EEPROM_DATA_OVER = 12,
        ERROR_EEPROM_LOW_SPACE = 13,
        ERROR_READ_TIMEOUT = 20,
        ERROR_SENSOR_DATA = 21,
        ERROR_BUFFER_BUSY = 22,
        ERROR_INTEGRATION = 23,
        WARNING_EX_POWER = 200,
        WARNING_NO_EX_POWER = 201,
        WARNING_UNKNOWN = 202,
        WARNING_PLD_READFUSE = 300,
        WARNING_PLD_VERIFY = 301,
        WARNING_PLD_BLANK = 302,
        WARNING_PLD_ERASE = 303,
        WARNING_PLD_PROGRAM = 304,

        // Unit states (USB_CheckDevice).
        UNIT_OFF = 0,
        UNIT_ON = 1,
        UNIT_OFF_FORCE = 2,

        // Product IDs; 0x2948 (10568) is the one Hamamatsu_C13560 opens.
        PRODUCT_ID_NONE = 0,
        PRODUCT_ID_CPAU = 0x2900,
        PRODUCT_ID_CPRMU1E = 0x2910,
        PRODUCT_ID_CPRMU3 = 0x2920,
        PRODUCT_ID_CPRDU2R = 0x2930,
        PRODUCT_ID_CPRMU5 = 0x2940,
        PRODUCT_ID_CRDM11 = 0x2944,
        PRODUCT_ID_CPRMU2 = 0x2948,

        // Setup packet request types and vendor requests.
        WINUSB_CONTROL_OUT_REQUEST = 0x40,
        WINUSB_CONTROL_IN_REQUEST = 0xC0,
        USB_REQUEST_GET_PARAM = 0xB0,
        USB_REQUEST_SET_PARAM = 0xB1,
        USB_REQUEST_READ_BYTE_EEPROM = 0xB2,
        USB_REQUEST_WRITE_BYTE_EEPROM = 0xB3,
        USB_REQUEST_GET_TEMP = 0xB4,
        USB_REQUEST_CHECK_EXT = 0xB5,
        USB_REQUEST_A = 0xB6,
        USB_REQUEST_SHUTDOWN = 0xB7,
        USB_REQUEST_SET_EEPpARAM_DEFAULT = 0xB8,
        USB_REQUEST_PLD_UPDATE = 0xB9,
        USB_REQUEST_BOOTUPD = 0xBA,
        DEV_COMMAND_VERSUB = 0xC0,
        DEV_COMMAND_BUILD = 0xC1,
        DEV_VIRSION = 0,
        DEV_BUILDDATE = 1,
        DEV_BUILDTIME = 2,

        // Parameter numbers (setup packet value of GET_PARAM and SET_PARAM).
        PARAM_GAIN = 1,
        PARAM_INTEGRATION = 2,
        PARAM_EDGE = 3,
        PARAM_TRIGGER = 4,
        PARAM_LDPOWER = 5,

        // Parameter values. The integration time is in microseconds.
        INTEGRATION_MIN = 10000,
        INTEGRATION_MAX = 10000000,
        GAIN_LOW = 0,
        GAIN_HIGH = 1,
        GAIN_AUTO = 255,
        EDGE_NEGATIVE = 0,
        EDGE_POSITIVE = 1,
        EDGE_NONE = 255,
        TRIGGER_NONE = 0,
        TRIGGER_EX = 1,
        TRIGGER_HS = 2,
        PWM_LOW = 0,
        PWM_MID = 1,
        PWM_HIGH = 2,
        PWM_SUPER = 3,
        EXTERNAL_POWER_OFF = 0,
        EXTERNAL_POWER_ON = 1,

        // EEPROM map: calibration slots 0..95 (six of 16 bytes), unit ID, sensor name and serial
        // number 96..127, user region 128..383, wavelengths and the product ID word from 384.
        PAGE_SIZE = 64,
        ADDRESS_UNIT_ID = 96,
        ADDRESS_SENSOR_NAME = 104,
        ADDRESS_SERIAL_NUMBER = 120,
        ADDRESS_WAVELENGTH = 384,
        ADDRESS_RESERVED = 388,
        UNIT_ID_SIZE = 8,
        SENSOR_NAME_SIZE = 16,
        SERIAL_NUMBER_SIZE = 8,
        WAVELENGTH_SIZE = 4,
        PORDUCT_ID_SIZE = 2,

        // Frames: 32 header words before the pixel words.
        HEADER_SIZE = 32,
        NUMBER_OF_INTERFACE = 1,
    }
}
