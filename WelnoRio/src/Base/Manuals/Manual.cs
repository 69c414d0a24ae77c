/*
 * Loads a manual's template bytes from a file or a memory stream and pairs them with a title. It
 * also holds text entries placed by page and X/Y position, and the default placement used for
 * named fields. The file constructors open the file read-only but let other processes keep writing
 * to it. They copy its whole content through StreamToByteArray and close it before setting the
 * title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace WelnoRio.Base.Manuals
{
    [Serializable]
    public class Manual
    {
        public string Title { get; set; }



        public byte[] PdfTemplate { get; set; }
        public List<ManualEntry> Entries { get; set; }
        public static string FontName = "Segoe UI";
        public static string FieldsName = "/CustomizationFields";

        private Manual()
        {
        }

        public Manual(string strFilename, string title)
        {
            using (FileStream fs = File.Open(strFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                PdfTemplate = StreamToByteArray(fs);
            }

            Title = title;
        }
        public Manual( MemoryStream stream, string title)
        {

            PdfTemplate = stream.ToArray(); 
            Title = title;
        }

        public Manual(string strFilename, string title, DateTime dt)
        {
            using (FileStream fs = File.Open(strFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                PdfTemplate = StreamToByteArray(fs);
            }

            Title = title;
        }

  

        

        

        /// <summary>
        /// A null Title becomes an empty string, so display code never gets null.
        /// </summary>
        public override string ToString()
        {
            if (Title != null)
                return Title;
            else
                return "";
        }

        /// <summary>
        /// Reads the whole stream from offset 0, even if its current position is elsewhere, and
        /// returns exactly as many bytes as were read.
        /// </summary>
        public static byte[] StreamToByteArray(Stream stream)
        {
            long originalPosition = 0;

            // A stream that cannot seek is read from wherever it currently is, and its position is
            // not restored.
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each read fills the free tail of the buffer. The loop ends when Read returns 0,
                // including a read asked for 0 bytes when the buffer is exactly full.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, one extra byte is read to tell whether more data
                    // follows before the buffer is doubled. For a 5000-byte stream, byte 4097 is
                    // read, the buffer grows to 8192, and reading goes on to 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the doubled buffer down to the bytes actually read, so 5000 bytes read
                // gives a 5000-byte array. An empty stream gives a zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Puts a seekable stream back where the caller left it, even when reading throws.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }

    [Serializable]
    public class ManualEntry
    {
        /// <summary>
        /// Id, Page, X and Y are serialized as XML attributes and Text as the element's text
        /// content.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }
        [XmlAttribute]
        public int Page { get; set; }
        [XmlAttribute]
        public float X { get; set; }
        [XmlAttribute]
        public float Y { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    public class ManualFieldData
    {
        /// <summary>
        /// The parameterless constructor leaves these defaults: page 1 at X 4.25, Y 5.5.
        /// </summary>
        public string Name { get; set; } = "[name]";
        public int Page { get; set; } = 1;
        public double X { get; set; } = 4.25;
        public double Y { get; set; } = 5.5;
        public ManualFieldData()
        {
        }
        public ManualFieldData(string name, int p, double x, double y)
        {
            Name = name;
            Page = p;
            X = x;
            Y = y;

        }
    }
}
