// Part of the stand-in for the reader SDK and its reader (no registry serves the real SDK): what
// stands in front of the reader, read from field.txt beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AsReaderP252B
{
    internal class FieldTag
    {
        /// <summary>Memory banks by DataArea: RESERVED (kill, access), EPC (CRC, PC, EPC), TID, USER; 16-bit words.</summary>
        public ushort[][] Banks = new ushort[4][];
        public string Temperature = "", Moisture = "";

        public uint Kill => (uint)(Banks[0][0] << 16 | Banks[0][1]);
        public uint Access => (uint)(Banks[0][2] << 16 | Banks[0][3]);
        public string PC => Banks[1][1].ToString("X4");
        public string EPC => Hex(Banks[1].Skip(2).Take(Banks[1][1] >> 11));

        /// <summary>Fills the StoredCRC word as a tag does: CRC-16 over PC and EPC, complemented.</summary>
        public void UpdateCrc()
        {
            byte[] bytes = Banks[1].Skip(1).SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
            Banks[1][0] = (ushort)~AsReader.Crc16(bytes, 0, bytes.Length, 0xFFFF);
        }

        public static string Hex(IEnumerable<ushort> words) => string.Concat(words.Select(w => w.ToString("X4")));

        public static ushort[] Words(string hex) =>
            Enumerable.Range(0, hex.Length / 4).Select(i => Convert.ToUInt16(hex.Substring(i * 4, 4), 16)).ToArray();
    }

    internal class Field
    {
        public List<FieldTag> Tags = new List<FieldTag>();
        public List<string[]> Barcodes = new List<string[]>();
        public List<BluetoothDevice> Devices = new List<BluetoothDevice>();
        /// <summary>Button presses: "trigger" or "mode", and the seconds after connect.</summary>
        public List<string[]> Presses = new List<string[]>();

        public static Field Load()
        {
            Field field = new Field();
            foreach (string raw in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "field.txt")))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "barcode") field.Barcodes.Add(new[] { parts[1], parts[2] });
                else if (parts[0] == "press") field.Presses.Add(new[] { parts[1], parts[2] });
                else if (parts[0] == "bluetooth") field.Devices.Add(new BluetoothDevice { DeviceID = parts[1], DeviceName = parts[2] });
                else if (parts[0] == "tag") field.Tags.Add(ParseTag(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            }
            return field;
        }

        private static FieldTag ParseTag(string[] parts)
        {
            Dictionary<string, string> keys = parts.Skip(2).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            Func<string, string, string> key = (name, empty) => keys.TryGetValue(name, out string value) ? value : empty;
            ushort[] epc = FieldTag.Words(parts[1]);
            ushort[] user = FieldTag.Words(key("user", ""));
            FieldTag tag = new FieldTag { Temperature = key("temp", ""), Moisture = key("moist", "") };
            tag.Banks[0] = FieldTag.Words(key("kill", "00000000") + key("access", "00000000"));
            tag.Banks[1] = new ushort[] { 0, (ushort)(epc.Length << 11) }.Concat(epc).ToArray();
            tag.Banks[2] = FieldTag.Words(key("tid", ""));
            tag.Banks[3] = user.Length == 0 ? user : user.Concat(new ushort[Math.Max(0, UserWords - user.Length)]).ToArray();
            tag.UpdateCrc();
            return tag;
        }

        /// <summary>A tag given USER data has this many USER words, the rest zero.</summary>
        public const int UserWords = 128;
    }
}
