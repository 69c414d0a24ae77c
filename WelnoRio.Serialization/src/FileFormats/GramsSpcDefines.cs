/*
 * Named integer codes and bit flags for a binary file format, plus structs that mirror its
 * fixed-size header records. The constants fall into groups: sub-record flags, X and Y unit codes,
 * single-bit type flags and experiment codes. The enum in SPCHeader ties the fxtype byte to the X
 * codes. The structs have no StructLayout attribute, so they use sequential layout, and field
 * order gives byte order when read with Marshal.PtrToStructure or written with
 * Marshal.StructureToPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace WelnoRio.Serialization.FileFormats
{
    public static class GramsSpcDefines
    {
        /* subflgs defines */
        public const int SUBCHGD = 1;
        /// <summary>
        /// The subflgs values are also single bits; SUBCHGD | SUBMODF = 1 | 128 = 129.
        /// </summary>
        public const int SUBNOPT = 8;
        public const int SUBMODF = 128;

        /* OX-axis codes */

        public const int XARB = 0;
        public const int XWAVEN = 1;
        public const int XUMETR = 2;
        public const int XNMETR = 3;
        public const int XSECS = 4;
        public const int XMINUTS = 5;
        public const int XHERTZ = 6;
        public const int XKHERTZ = 7;
        public const int XMHERTZ = 8;
        public const int XMUNITS = 9;
        public const int XPPM = 10;
        public const int XDAYS = 11;
        public const int XYEARS = 12;
        public const int XRAMANS = 13;
        public const int XEV = 14;
        public const int ZTEXTL = 15;
        public const int XDIODE = 16;
        public const int XCHANL = 17;
        public const int XDEGRS = 18;
        public const int XDEGRF = 19;
        public const int XDEGRC = 20;
        public const int XDEGRK = 21;
        public const int XPOINT = 22;
        public const int XMSEC = 23;
        public const int XUSEC = 24;
        public const int XNSEC = 25;
        public const int XGHERTZ = 26;
        public const int XCM = 27;
        public const int XMETERS = 28;
        public const int XMMETR = 29;
        public const int XHOURS = 30;
        public const int XDBLIGM = 255;

        /* OY axis codes */

        public const int YARB = 0;
        public const int YIGRAM = 1;
        public const int YABSRB = 2;
        public const int YKMONK = 3;
        public const int YCOUNT = 4;
        public const int YVOLTS = 5;
        public const int YDEGRS = 6;
        public const int YAMPS = 7;
        public const int YMETERS = 8;
        public const int YMVOLTS = 9;
        public const int YLOGDR = 10;
        public const int YPERCNT = 11;
        public const int YINTENS = 12;
        public const int YRELINT = 13;
        public const int YENERGY = 14;
        public const int YDECBL = 16;
        public const int YDEGRF = 19;
        public const int YDEGRC = 20;
        public const int YDEGRK = 21;
        public const int YINDRF = 22;
        public const int YEXTCF = 23;
        public const int YREAL = 24;
        public const int YIMAG = 25;
        public const int YCMPLX = 26;
        /// <summary>
        /// Codes 128 to 131 need the full unsigned range of a byte such as fytype.
        /// </summary>
        public const int YTRANS = 128;
        public const int YREFLEC = 129;
        public const int YVALLEY = 130;
        public const int YEMISN = 131;

        /// <summary>
        /// These type flags are the eight single bits of one byte and combine with OR, e.g. TMULTI
        /// | TXVALS = 4 | 128 = 132.
        /// </summary>
        public const int TSPREC = 1;
        public const int TCGRAM = 2;
        public const int TMULTI = 4;
        public const int TRANDM = 8;
        public const int TORDRD = 16;
        public const int TALABS = 32;
        public const int TXYXYS = 64;
        public const int TXVALS = 128;

        /// <summary>
        /// Experiment codes are sequential, with 6 not used.
        /// </summary>
        public const int SPCGEN = 0;
        public const int SPCGC = 1;
        public const int SPCCGM = 2;
        public const int SPCHPLC = 3;
        public const int SPCFTIR = 4;
        public const int SPCNIR = 5;
        public const int SPCUV = 7;
        public const int SPCXRY = 8;
        public const int SPCMS = 9;
        public const int SPCNMR = 10;
        public const int SPCRMN = 11;
        public const int SPCFLR = 12;
        public const int SPCATM = 13;
        public const int SPCDAD = 14;

        /// <summary>
        /// Marshaling still fills the private logspar, although code outside the struct cannot read
        /// it.
        /// </summary>
        public struct LOGSTC
        {
            public uint logsizd, logsizm, logtxto, logbins, logdsks;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 44)]
            char[] logspar;
        }

        /// <summary>
        /// Stores point count and first and last X as floats and splits the date into separate
        /// fields, whereas SPCHeader uses uint NumPoints, double FirstX and LastX, and one uint
        /// DateTimeStamp.
        /// </summary>
        public struct OSPCHDR
        {
            public byte oftflgs, oversn;
            public short oexp;
            public float onpts, ofirst, olast;
            public byte oxtype, oytype;
            public ushort oyear;
            public byte omonth, oday, ohour, ominute;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] ores;
            public ushort opeakpt, onscans;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public float[] ospare;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 130)]
            public char[] ocmnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] ocatxt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] osubh1;
        }

        /// <summary>
        /// Field order, types and array sizes define the byte layout. Reordering or resizing any
        /// field shifts every later field when the header is marshaled.
        /// </summary>
        public struct SPCHeader
        {
            /// <summary>
            /// The fxtype codes of the X axis units.
            /// </summary>
            public enum XUnitByteCode : byte
            {
                /// <summary>
                /// The enum's underlying type is byte, so the constant XWAVEN (1) converts at
                /// compile time. Casting fxtype to XUnitByteCode lets it be compared with
                /// Wavenumbers.
                /// </summary>
                Wavenumbers = XWAVEN
            }

            public byte ftflgs, Version, fexper;
            public char ScalingExponent;
            public uint NumPoints;
            public double FirstX, LastX;
            public uint NumSubFiles; // DWORD Type (4 bytes)
            public byte fxtype, fytype, fztype, fpost;
            public uint DateTimeStamp;
            /// <summary>
            /// Before Marshal.StructureToPtr, each ByValArray must hold exactly its SizeConst
            /// elements, or marshaling throws. When reading, the runtime allocates arrays of that
            /// length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public char[] fres;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public char[] fsource; // 9 chars 
            public ushort fpeakpt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] fspare; // 8 floats
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 130)]
            public char[] Comment; // 130 chars
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] fcatxt; //[30]; X,Y,Z20 text.
            public uint flogoff, fmods; // DWORD (4 bytes)
            public byte fprocs, flevel;
            public ushort fsampin;
            public float ffactor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public char[] fmethod; // 48 chars
            public float fzinc;
            public uint fwplanes; //dword
            public float fwinc;
            public byte fwtype;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 187)]
            public char[] freserv; // 187 chars
        }

        /// <summary>
        /// The subflgs byte carries the SUB* bits defined above. The private subresv is still
        /// filled by marshaling.
        /// </summary>
        public struct SPCSubHeader
        {
            public byte subflgs;
            public char subexp;
            public ushort subindx;
            public float subtime, subnext, subnois;
            public uint subnpts, subscan; // DWORDs
            public float subwlevel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            char[] subresv;
        }

        /// <summary>
        /// All three fields are private, so their values are reachable only through marshaling or
        /// reflection.
        /// </summary>
        public struct SSFSTC
        {
            uint ssfposn, ssfsize;
            float ssftime;
        }

    }
}
