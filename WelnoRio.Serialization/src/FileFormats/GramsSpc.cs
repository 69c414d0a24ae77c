/*
 * Reads and writes SPC binary spectrum files as Sequence objects. Load reads the whole file into
 * memory and walks it with a running offset: main header, optional log block for notes, an X array
 * or evenly spaced X values, then one subheader and one Y block per subfile. GetBlock cuts each
 * bounds-checked slice, and ByteArrayToStructure or the array converters decode it. X and Y are
 * reversed together when X descends. Save writes the same layout back with explicit float X values
 * and int32 Y values scaled by a fixed exponent. CreateDate and ExtractDate pack and unpack the
 * header timestamp.
 */
using WelnoRio.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

//https://www.creativyst.com/Doc/Articles/SPC/SPC2.htm
namespace WelnoRio.Serialization.FileFormats
{
    public class GramsSpc
    {


        /// <summary>
        /// Load an SPC file from an IR spectrometer (SpectraGryph software)
        /// </summary>
        public static Sequence Load(string strFilename)
        {
            byte[] data = System.IO.File.ReadAllBytes(strFilename);
            Sequence seq = new Sequence();

            int nOffset = 0;
            // The returned length is the header size; later reads add it to nOffset to find the
            // next block.
            int nLength = GetBlock(data, nOffset, typeof(GramsSpcDefines.SPCHeader), 1, out byte[] result);

            GramsSpcDefines.SPCHeader spcHeader = ByteArrayToStructure<GramsSpcDefines.SPCHeader>(result);
            seq.m_strCartridgeNum = new string(spcHeader.Comment);

            if (spcHeader.flogoff > 0)
            {
                //Logstc = Logsz
                int nLogOffsetStartPointer = GetBlock(data, (int)spcHeader.flogoff, typeof(GramsSpcDefines.LOGSTC), 1, out byte[] logResult);
                GramsSpcDefines.LOGSTC log = ByteArrayToStructure<GramsSpcDefines.LOGSTC>(logResult);
                // Example: logsizd 200 reads 136 note bytes, while 50 reads 50. A region past the
                // end of the file gives an empty array and so empty notes.
                uint nLogSizeSpace = log.logsizd > 64 ? log.logsizd - 64 : log.logsizd;
                byte[] notesResult;
                GetBlock(data, (int)(spcHeader.flogoff + nLogOffsetStartPointer), typeof(byte), nLogSizeSpace, out notesResult);
                seq.m_strNotes = new string(ByteArrayToCharArray(notesResult));
            }

            // Rejects headers whose counts cannot fit before any array is sized from them.
            // Example: 1000 points need 4000 bytes after the header, and each subfile needs its
            // subheader plus those 4000 bytes.
            long nPointBytes = (long)spcHeader.NumPoints * sizeof(float);
            long nSubFileBytes = Marshal.SizeOf(typeof(GramsSpcDefines.SPCSubHeader)) + nPointBytes;
            if (nPointBytes > data.Length - (long)nLength || (long)spcHeader.NumSubFiles * nSubFileBytes > data.Length)
            {
                throw new System.IO.InvalidDataException("SPC header point or subfile count exceeds file size");
            }

            double[] wavenumbers = new double[spcHeader.NumPoints];
            double dFirstX = spcHeader.FirstX;
            double dLastX = spcHeader.LastX;

            // With TXVALS set, a float X array follows the header and the offset moves past it.
            // Otherwise nOffset stays 0 and nLength is the header size, so the first subheader is
            // read right after the header.
            if ((spcHeader.ftflgs & GramsSpcDefines.TXVALS) == GramsSpcDefines.TXVALS) //use values in file
            {
                nOffset = nLength;
                nLength = GetBlock(data, nOffset, typeof(float), spcHeader.NumPoints, out result);
                wavenumbers = Array.ConvertAll(ByteArrayToFloatArray(result), x => (double)x);
            }
            else
            { //ignore values in file, compute them
                // Example: FirstX 400, LastX 4000 and 1801 points give a step of 2. With one point
                // the step is not finite, but it is never used.
                double spaceBetweenPoints = (dLastX - dFirstX) / (spcHeader.NumPoints - 1);
                wavenumbers[0] = dFirstX;
                for (int j = 1; j < spcHeader.NumPoints; j++)
                {
                    wavenumbers[j] = wavenumbers[j - 1] + spaceBetweenPoints;
                }
            }

            // Descending X, e.g. 4000 down to 400, is stored ascending. Each Y block below is
            // reversed the same way so every value keeps its X.
            bool bReverse = wavenumbers.First() > wavenumbers.Last();

            seq.m_nWavenumbers = bReverse ? new List<double>(wavenumbers.Reverse()) : new List<double>(wavenumbers);

            for (int i = 0; i < spcHeader.NumSubFiles; i++)
            {
                nOffset += nLength;
                nLength = GetBlock(data, nOffset, typeof(GramsSpcDefines.SPCSubHeader), 1, out result);
                GramsSpcDefines.SPCSubHeader subHeader = ByteArrayToStructure<GramsSpcDefines.SPCSubHeader>(result);

                nOffset += nLength;
                // The Y block is read as NumPoints 4-byte values whether they are floats or
                // integers; the header exponent decides how they are decoded below.
                nLength = GetBlock(data, nOffset, typeof(int), spcHeader.NumPoints, out byte[] yvals);
                double[] absolute = new double[spcHeader.NumPoints];

                // An exponent of 128 or more marks IEEE floats, which are used as stored. The main
                // header's exponent governs every subfile.
                if (spcHeader.ScalingExponent >= 128) //float
                {
                    float[] floatVals = ByteArrayToFloatArray(yvals);
                    float scale = 1f;
                    for (int j = 0; j < floatVals.Length; j++)
                    {
                        absolute[j] = scale * floatVals[j];
                    }
                }
                else //integer
                {
                    int[] intVals = ByteArrayToInt32Array(yvals);
                    // Integer values are multiplied by 2^exp / 2^32. Example: exponent 18 gives
                    // 2^-14, so a stored 16384 becomes 1.0.
                    float scale = (float)(System.Math.Pow(2, spcHeader.ScalingExponent) / Math.Pow(2, 32));
                    for (int j = 0; j < intVals.Length; j++)
                    {
                        absolute[j] = scale * intVals[j];
                    }
                }

                Spectrum spectrum = new Spectrum();
                // Every spectrum gets the single header timestamp.
                spectrum.m_dtTimestamp = ExtractDate(spcHeader.DateTimeStamp);
                spectrum.m_sData = bReverse ? new List<double>(absolute.Reverse()) : new List<double>(absolute);

                spectrum.m_sBkg = Enumerable.Repeat(0.0, (int)spcHeader.NumPoints).ToList();
                // The zero background is rebuilt on each pass, leaving one all-zero background of
                // NumPoints values. None is set when there are no subfiles.
                seq.m_spectraBackground = new Spectrum();
                seq.m_spectraBackground.m_sData = Enumerable.Repeat(0.0, (int)spcHeader.NumPoints).ToList();
                seq.m_spectraData.Add(spectrum);
            }

            return seq;
        }

        /// <summary>
        /// Copies nCount items of T's marshalled size starting at nStart and returns the byte
        /// count; enums use their underlying type. The range check uses long so size times count
        /// cannot wrap first. Any failure yields -1 and an empty array, which makes a later
        /// ByteArrayToStructure throw.
        /// </summary>
        static int GetBlock(byte[] data, int nStart, Type T, uint nCount, out byte[] result)
        {
            int nLength = -1;
            try
            {
                int nSize = Marshal.SizeOf(T.IsEnum ? Enum.GetUnderlyingType(T) : T);
                if (nStart < 0 || (long)nSize * nCount > data.Length - (long)nStart)
                {
                    throw new ArgumentOutOfRangeException(nameof(nCount));
                }
                nLength = nSize * (int)nCount;
                result = new byte[nLength];
                System.Buffer.BlockCopy(data, nStart, result, 0, nLength);
            }
            catch
            {
                result = new byte[0];
            }
            return nLength;
        }

        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("Byte array is smaller than the structure", nameof(bytes));
            }
            // Pinning keeps the garbage collector from moving the array while PtrToStructure
            // copies from its address. Bytes beyond the structure's size are ignored.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return stuff;
        }

        public static float[] ByteArrayToFloatArray(byte[] bytes)
        {
            // Converts each 4-byte group in the machine's byte order.
            float[] floats = new float[bytes.Length / 4];
            for (int i = 0; i < bytes.Length; i += 4)
            {
                floats[i / 4] = BitConverter.ToSingle(bytes, i);
            }
            return floats;
        }

        public static int[] ByteArrayToInt32Array(byte[] bytes)
        {
            // Same walk as ByteArrayToFloatArray, but each group is read as a signed 32-bit
            // integer.
            int[] ints = new int[bytes.Length / 4];
            for (int i = 0; i < bytes.Length; i += 4)
            {
                ints[i / 4] = BitConverter.ToInt32(bytes, i);
            }
            return ints;
        }

        public static int[] ByteArrayToInt16Array(byte[] bytes)
        {
            int[] ints = new int[bytes.Length / 2];
            for (int i = 0; i < bytes.Length; i += 2)
            {
                // Each 2-byte value is read as a signed short and widened to int.
                ints[i / 2] = BitConverter.ToInt16(bytes, i);
            }
            return ints;
        }

        public static char[] ByteArrayToCharArray(byte[] bytes)
        {
            char[] chars = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes the char with the same code, 0 to 255, with no text decoding.
                chars[i] = (char)(bytes[i]);
            }
            return chars;
        }
        /// <summary>
        /// Returns the value of bits nEnd-nLength through nEnd-1, with bit nEnd-nLength as the
        /// lowest. CopyTo packs the first BitArray bit into the lowest bit of the int.
        /// </summary>
        static int GetIntegerFromBitArray(BitArray ba, int nEnd, int nLength)
        {
            List<bool> bits = new List<bool>();

            for (int i = nEnd - nLength; i < nEnd; i++)
            {
                bits.Add(ba[i]);
            }
            BitArray mini = new BitArray(bits.ToArray());
            int[] arr = new int[1];
            mini.CopyTo(arr, 0);
            return arr[0];
        }

        public static DateTime ExtractDate(uint data)
        {
            // On a little-endian machine BitArray index i is bit i of data. This matches
            // CreateDate: year in bits 20–31, month 16–19, day 11–15, hour 6–10, minute 0–5.
            // Fields that form no valid date, such as a month of 0, fall back to the current local
            // time.
            BitArray ba = new BitArray(BitConverter.GetBytes(data));

            int nYear = GetIntegerFromBitArray(ba, 32, 12);
            int nMonth = GetIntegerFromBitArray(ba, 20, 4);
            int nDate = GetIntegerFromBitArray(ba, 16, 5);
            int nHours = GetIntegerFromBitArray(ba, 11, 5);
            int nMinutes = GetIntegerFromBitArray(ba, 6, 6);


            try
            {
                return new DateTime(nYear, nMonth, nDate, nHours, nMinutes, 0);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Save an SPC file so it is compatible with the IR spectrometer (SpectraGryph software)
        /// </summary>
        public static void Save(string filename, ref Sequence seq)
        {
            // An empty sequence writes nothing, not even an empty file.
            if (seq.Count == 0)
                return;

            GramsSpcDefines.SPCHeader spcHeader = new GramsSpcDefines.SPCHeader();
            spcHeader.DateTimeStamp = CreateDate(seq.m_spectraData[0].m_dtTimestamp);
            spcHeader.fexper = GramsSpcDefines.SPCRMN;
            spcHeader.fxtype = (byte)GramsSpcDefines.SPCHeader.XUnitByteCode.Wavenumbers;
            // TXVALS tells a reader to take X from the float array written after the header, which
            // is what Load does.
            spcHeader.ftflgs = GramsSpcDefines.TXVALS;
            spcHeader.FirstX = seq.m_nWavenumbers.First();
            spcHeader.LastX = seq.m_nWavenumbers.Last();
            spcHeader.NumSubFiles = (uint)seq.Count;
            // The point count comes from the first spectrum.
            spcHeader.NumPoints = (uint)seq.m_spectraData[0].m_sData.Count;
            spcHeader.Version = 75;

            // Example with exponent 18: Y is multiplied by 2^14 = 16384, so 1.5 is stored as 24576
            // and Load restores 1.5. Scaled values must stay inside int32, so |Y| must be below
            // 131072.
            spcHeader.ScalingExponent = (char)18;
            // The comment is cut or space-padded to exactly 130 characters.
            spcHeader.Comment = seq.m_strCartridgeNum.Substring(0, Math.Min(130, seq.m_strCartridgeNum.Length)).PadRight(130).ToArray();
            byte[] headerBuffer = StructureToByteArray(spcHeader);


            //Wavenumbers
            float[] xf = Array.ConvertAll(seq.m_nWavenumbers.ToArray(), f => (float)f);
            byte[] xBuffer = new byte[xf.Length * sizeof(float)];
            System.Buffer.BlockCopy(xf, 0, xBuffer, 0, xBuffer.Length);


            // Each subfile is given 32 subheader bytes plus 4 bytes per point of the last
            // spectrum. No spectrum may be longer than that one, or BlockCopy overruns the buffer
            // and throws.
            byte[] buffer = new byte[spcHeader.NumSubFiles * (sizeof(int) * seq.m_spectraData.Last().m_sData.Count + (32))];
            int nIndex = 0;
            for (int i = 0; i < spcHeader.NumSubFiles; i++)
            {
                GramsSpcDefines.SPCSubHeader subHeader = new GramsSpcDefines.SPCSubHeader();
                // The index is zero-based; point count and exponent are repeated in each
                // subheader.
                subHeader.subindx = (ushort)i;
                subHeader.subnpts = (uint)seq.m_spectraData[i].m_sData.Count;
                subHeader.subexp = spcHeader.ScalingExponent;
                byte[] subHeaderBuffer = StructureToByteArray(subHeader);

                //Y data as int32
                double[] yd = seq.m_spectraData[i].m_sData.ToArray();
                int[] yf = new int[yd.Count()];
                double scale = Math.Pow(2, 32 - spcHeader.ScalingExponent);
                for (int j = 0; j < yd.Length; j++)
                {
                    // The cast truncates toward zero.
                    yf[j] = (int)(yd[j] * scale);
                }
                byte[] yBuffer = new byte[yf.Length * sizeof(int)];
                System.Buffer.BlockCopy(yf, 0, yBuffer, 0, yBuffer.Length);

                System.Buffer.BlockCopy(subHeaderBuffer, 0, buffer, nIndex, subHeaderBuffer.Length);
                nIndex += subHeaderBuffer.Length;
                System.Buffer.BlockCopy(yBuffer, 0, buffer, nIndex, yBuffer.Length);
                nIndex += yBuffer.Length;
            }

            // Header, X array, then subfiles back to back: the order Load's TXVALS path reads.
            byte[] final = new byte[headerBuffer.Length + xBuffer.Length + buffer.Length];
            System.Buffer.BlockCopy(headerBuffer, 0, final, 0, headerBuffer.Length);
            System.Buffer.BlockCopy(xBuffer, 0, final, headerBuffer.Length, xBuffer.Length);
            System.Buffer.BlockCopy(buffer, 0, final, headerBuffer.Length + xBuffer.Length, buffer.Length);
            System.IO.File.WriteAllBytes(filename, final);
        }

        public static uint CreateDate(DateTime dt)
        {
            // The shifts put year at bit 20, month at 16, day at 11, hour at 6 and minute in the
            // low 6 bits. Example: month 3 adds 3<<16 = 196608 and minute 30 adds 30.
            int nYear = (dt.Year << 20);
            int nMonth = (dt.Month << 16);
            int nDay = (dt.Day << 11);
            int nHours = (dt.Hour << 6);
            int nMinutes = dt.Minute;
            return (uint)(nYear + nMonth + nDay + nHours + nMinutes);
        }

        public static byte[] StructureToByteArray<T>(T structure) where T : struct
        {
            // Marshals the struct into unmanaged memory, copies those bytes into a managed array
            // and frees the memory. The array length is the marshalled size.
            int nSizeEstimate = Marshal.SizeOf<T>(structure);
            byte[] data = new byte[nSizeEstimate];
            IntPtr ptr = Marshal.AllocHGlobal(nSizeEstimate);
            Marshal.StructureToPtr(structure, ptr, true);
            Marshal.Copy(ptr, data, 0, nSizeEstimate);
            Marshal.FreeHGlobal(ptr);
            return data;
        }
    }
}
