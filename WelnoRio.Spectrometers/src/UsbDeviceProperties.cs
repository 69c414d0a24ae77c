/*
 * Turns a Windows-style device identifier into hexadecimal vendor and product ID strings and maps
 * them to a spectrometer class. The constructor splits the identifier on backslashes, then on '&'
 * or '+' depending on the bus prefix, and leaves VID and PID null when the format isn't
 * recognized. IsValid and DeviceType each reparse the stored strings. Equality and hashing use
 * only VID and PID, so instances built from different identifiers with the same IDs are equal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WelnoRio.Spectrometers
{
    public class UsbDeviceProperties : IEquatable<UsbDeviceProperties>
    {
        public string VID { get; set; }
        public string PID { get; set; }

        public bool IsValid
        {
            get
            {
                // A null string fails TryParse, so this is false when the constructor couldn't
                // extract both parts.
                return 
                    Int32.TryParse(VID,NumberStyles.HexNumber,CultureInfo.InvariantCulture, out _)
                    && Int32.TryParse(PID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
            }
        }

        public Type DeviceType
        {
            get
            {
                if (VID == null || PID == null)
                {
                    return null;
                }

                Type deviceType;
                if (!Int32.TryParse(VID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int res_vid)
                    || !Int32.TryParse(PID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int res_pid))
                {
                    return null;
                }

                // Under FTDI the product ID picks Misa or Sierra, PARALLAX and SIERRA_V2 depend on
                // the vendor alone, and any other parsed vendor falls back to Spectrometer.
                switch (res_vid)
                {
                    case (int)OviVid.FTDI:
                        deviceType = res_pid == (int)OviPid.MISA ? typeof(Misa) : typeof(Sierra);
                        break;
                    case (int)OviVid.PARALLAX:
                        deviceType = typeof(FirstGenMisa);                        
                        break;
                    case (int)OviVid.SIERRA_V2:
                        deviceType = typeof(SierraV2);
                        break;
                    default:
                        deviceType = typeof(Spectrometer);
                        break;
                }

                return deviceType;

            }
        }

        public UsbDeviceProperties(string DeviceId)
        {
            // For example, "USB\VID_1234&PID_ABCD\serial" gives info[1] = "VID_1234&PID_ABCD",
            // which splits on '&' into "VID_1234" and "PID_ABCD".
            string[] info = DeviceId.Split('\\');
            if (info.Length < 2)
            {
                return;
            }

            string[] vidpid = null;
            if (info[0] == "USB")
            {
                vidpid = info[1].Split('&');
            }
            else if (info[0] == "FTDIBUS")
            {
                vidpid = info[1].Split('+');
            }
            else
            {
                return;
            }

            if (vidpid == null)
            {
                return;
            }

            if (vidpid.Length > 1)
            {
                // Dropping the first four characters strips the "VID_"/"PID_" prefix, leaving
                // "1234" and "ABCD"; a segment shorter than four characters makes Remove throw.
                VID = (vidpid[0].Remove(0, 4));
                PID = (vidpid[1].Remove(0, 4));
            }
        }

        public override bool Equals(object other)
        {
            if (other == null || this.GetType() != other.GetType())
            {
                return false; // This also rejects any attempts to compare subclass-instances with superclass-
                // instances, even the one that the subclass is based on.
                // This is payload specific, but it make comparison much less error prone.        
            }
            UsbDeviceProperties udp = other as UsbDeviceProperties;
            return (udp.PID == this.PID) && (udp.VID == this.VID);
        }

        public static bool operator !=(UsbDeviceProperties obj1, UsbDeviceProperties obj2)
        {
            return !(obj1 == obj2);
        }

        public static bool operator ==(UsbDeviceProperties obj1, UsbDeviceProperties obj2)
        {
            // A null left operand is handled here, while a null right operand reaches Equals and
            // yields false.
            if (obj1 is null)
            {
                return obj2 is null;
            }

            return obj1.Equals(obj2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null parts hash as 0, matching Equals, which treats two null VIDs or PIDs as
                // equal.
                return ((VID?.GetHashCode() ?? 0) * 397) ^ (PID?.GetHashCode() ?? 0);
            }
        }

        public bool Equals(UsbDeviceProperties other)
        {
            if (other == null || this.GetType() != other.GetType())
            {
                return false; // This also rejects any attempts to compare subclass-instances with superclass-
                // instances, even the one that the subclass is based on.
                // This is payload specific, but it make comparison much less error prone.        
            }
            // String comparison is ordinal and case-sensitive, so "abcd" and "ABCD" are unequal
            // even though they parse to the same number.
            return (other.PID == this.PID) && (other.VID == this.VID);
        }

        public override string ToString()
        {
            // Either part missing means the constructor didn't recognize the identifier's format.
            if (VID == null || PID == null)
            {
                return "Invalid VID / PID";
            }

            return "VID " + VID + " / PID " + PID;
        }
    }
}
