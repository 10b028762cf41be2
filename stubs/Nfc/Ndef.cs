// Stand-in for NdefLibrary (NdefLibrary.Ndef): parses NDEF messages and decodes text records.
using System;
using System.Collections.Generic;
using System.Text;

namespace NdefLibrary.Ndef
{
    /// <summary>Type Name Format: the low 3 bits of a record's header byte.</summary>
    public enum TypeNameFormatType
    {
        Empty = 0,
        NfcRtd = 1,
        Mime = 2,
        Uri = 3,
        ExternalRtd = 4,
        Unknown = 5,
        Unchanged = 6,
        Reserved = 7
    }

    /// <summary>An NDEF message: its records, in order.</summary>
    public class NdefMessage : List<NdefRecord>
    {
        private const byte FlagMB = 0x80;
        private const byte FlagME = 0x40;
        private const byte FlagCF = 0x20;
        private const byte FlagSR = 0x10;
        private const byte FlagIL = 0x08;

        /// <summary>Parses the records of a raw NDEF message; chunked records are joined into one. Throws ArgumentException on malformed data.</summary>
        public static NdefMessage FromByteArray(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            NdefMessage message = new NdefMessage();
            int pos = 0;
            NdefRecord chunked = null;   // the record whose chunks are being joined
            List<byte> chunks = null;
            while (pos < bytes.Length)
            {
                byte header = bytes[pos++];
                TypeNameFormatType tnf = (TypeNameFormatType)(header & 0x07);

                int typeLength = Next(bytes, ref pos);
                long payloadLength;
                if ((header & FlagSR) != 0)
                {
                    payloadLength = Next(bytes, ref pos);
                }
                else
                {
                    payloadLength = 0;
                    for (int i = 0; i < 4; i++)
                        payloadLength = (payloadLength << 8) | (uint)Next(bytes, ref pos);
                }
                int idLength = (header & FlagIL) != 0 ? Next(bytes, ref pos) : 0;

                byte[] type = Take(bytes, ref pos, typeLength);
                // The ID field is read past and dropped, so parsed records carry no Id.
                // NdefLibrary's records keep their ID.
                Take(bytes, ref pos, idLength);
                byte[] payload = Take(bytes, ref pos, payloadLength);

                if (chunked == null)
                {
                    if (tnf == TypeNameFormatType.Unchanged)
                        throw new ArgumentException("NDEF record with TNF 'unchanged' outside a chunked record.");
                    NdefRecord record = new NdefRecord();
                    record.TypeNameFormat = tnf;
                    record.Type = type;
                    if ((header & FlagCF) != 0)
                    {
                        chunked = record;
                        chunks = new List<byte>(payload);
                    }
                    else
                    {
                        record.Payload = payload;
                        message.Add(record);
                    }
                }
                else
                {
                    if (tnf != TypeNameFormatType.Unchanged)
                        throw new ArgumentException("NDEF chunk without TNF 'unchanged'.");
                    chunks.AddRange(payload);
                    if ((header & FlagCF) == 0)
                    {
                        chunked.Payload = chunks.ToArray();
                        message.Add(chunked);
                        chunked = null;
                        chunks = null;
                    }
                }

                if ((header & FlagME) != 0)
                    break;
            }
            if (chunked != null)
                throw new ArgumentException("NDEF message ends inside a chunked record.");
            return message;
        }

        private static int Next(byte[] bytes, ref int pos)
        {
            if (pos >= bytes.Length)
                throw new ArgumentException("NDEF message is truncated.");
            return bytes[pos++];
        }

        private static byte[] Take(byte[] bytes, ref int pos, long count)
        {
            if (count > bytes.Length - pos)
                throw new ArgumentException("NDEF message is truncated.");
            byte[] part = new byte[count];
            Array.Copy(bytes, pos, part, 0, count);
            pos += (int)count;
            return part;
        }
    }

    /// <summary>One NDEF record.</summary>
    public class NdefRecord
    {
        public TypeNameFormatType TypeNameFormat { get; set; }
        public byte[] Type { get; set; }
        public byte[] Payload { get; set; }

        public NdefRecord()
        {
            Type = new byte[0];
            Payload = new byte[0];
        }

        public NdefRecord(NdefRecord other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            TypeNameFormat = other.TypeNameFormat;
            Type = other.Type ?? new byte[0];
            Payload = other.Payload ?? new byte[0];
        }

        /// <summary>typeof(NdefTextRecord) for a well-known record of type "T", else typeof(NdefRecord).</summary>
        public System.Type CheckSpecializedType(bool checkForSubtypes)
        {
            // checkForSubtypes is ignored, and only text records are recognised. NdefLibrary also
            // maps URI, smart poster and other well-known and MIME records to their own record
            // classes.
            if (IsText(this))
                return typeof(NdefTextRecord);
            return typeof(NdefRecord);
        }

        internal static bool IsText(NdefRecord record)
        {
            return record.TypeNameFormat == TypeNameFormatType.NfcRtd
                && record.Type != null && record.Type.Length == 1 && record.Type[0] == (byte)'T';
        }
    }

    /// <summary>A well-known text record ("T"): status byte, language code, then the text.</summary>
    public class NdefTextRecord : NdefRecord
    {
        public string Text { get; private set; }

        public NdefTextRecord(NdefRecord other) : base(other)
        {
            if (!IsText(other))
                throw new ArgumentException("Not an NDEF text record.");
            // Only the text is kept: the language code is skipped, and no language or encoding
            // property is set. NdefLibrary's text record exposes both.
            Text = Decode(Payload);
        }

        private static string Decode(byte[] payload)
        {
            if (payload.Length == 0)
                return "";
            byte status = payload[0];
            int start = 1 + (status & 0x3F);
            if (start >= payload.Length)
                return "";
            int count = payload.Length - start;
            if ((status & 0x80) == 0)
                return Encoding.UTF8.GetString(payload, start, count);

            // UTF-16: big-endian unless a byte order mark says otherwise.
            Encoding utf16 = Encoding.BigEndianUnicode;
            if (count >= 2 && payload[start] == 0xFF && payload[start + 1] == 0xFE)
            {
                utf16 = Encoding.Unicode;
                start += 2;
                count -= 2;
            }
            else if (count >= 2 && payload[start] == 0xFE && payload[start + 1] == 0xFF)
            {
                start += 2;
                count -= 2;
            }
            return utf16.GetString(payload, start, count);
        }
    }
}
