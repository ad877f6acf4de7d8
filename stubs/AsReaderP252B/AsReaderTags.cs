// Part of the stand-in for the reader SDK's AsReader and its reader (no registry serves the real
// SDK): tag memory operations on the first field tag that matches the EPC mask, and the raw
// firmware-update frames. Each operation answers whenReceivedReadTagData, its own result on
// success, then a stop.
using System;
using System.Linq;
using System.Text;
using AsReaderP252B.Types;

namespace AsReaderP252B
{
    public partial class AsReader
    {
        /// <summary>The words a read returns; set by the operation running on the answer thread.</summary>
        private string[] words;

        public uint SetPassword(string accessPassword) =>
            Set(TryPassword(accessPassword, out uint value), () => password = value, () => d.whenReceivedSetPasswordResult?.Invoke());

        public uint Read(DataArea area, int offset, int length) => Read(area, offset, length, null);
        public uint Read(DataArea area, int offset, int length, string accessPassword) =>
            Operate(CommandType.CMD_READ, accessPassword, offset >= 0 && length > 0, tag =>
            {
                ushort[] bank = tag.Banks[(int)area];
                if (offset + length > bank.Length) return ResultCode.MemoryOverrun;
                words = bank.Skip(offset).Take(length).Select(w => w.ToString("X4")).ToArray();
                return ResultCode.Success;
            }, () => d.whenReceivedReadResult?.Invoke());

        public uint Write(DataArea area, int offset, string data) => Write(area, offset, data, null);
        public uint Write(DataArea area, int offset, string data, string accessPassword) =>
            Operate(CommandType.CMD_WRITE, accessPassword, offset >= 0 && IsHex(data) && data.Length % 4 == 0,
                tag => WriteWords(tag, area, offset, data), () => d.whenReceivedWriteResult?.Invoke());

        public uint Lock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user) => Lock(killPwd, accessPwd, epc, tid, user, null);
        public uint Lock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user, string accessPassword) =>
            Operate(CommandType.CmdLockTag, accessPassword, true, tag => ResultCode.Success, () => d.whenReceivedLockResult?.Invoke());

        public uint UnLock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user) => Lock(killPwd, accessPwd, epc, tid, user, null);
        public uint UnLock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user, string accessPassword) =>
            Lock(killPwd, accessPwd, epc, tid, user, accessPassword);

        public uint PermaLock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user) => PermaLock(killPwd, accessPwd, epc, tid, user, null);
        public uint PermaLock(bool killPwd, bool accessPwd, bool epc, bool tid, bool user, string accessPassword) =>
            Operate(CommandType.CmdPermalockTag, accessPassword, true, tag => ResultCode.Success, () => d.whenReceivedPermaLockResult?.Invoke());

        /// <summary>A tag leaves the field when killed with its own kill password, which must not be zero.</summary>
        public uint Kill(string killPassword) =>
            Operate(CommandType.CmdKillTag, null, TryPassword(killPassword, out uint kill), tag =>
            {
                if (tag.Kill == 0 || tag.Kill != kill) return ResultCode.PasswordError;
                field.Tags.Remove(tag);
                return ResultCode.Success;
            }, () => d.whenReceivedKillResult?.Invoke());

        public uint SetAccessPassword(string newPassword) => SetAccessPassword(newPassword, null);
        public uint SetAccessPassword(string newPassword, string accessPassword) => SetReserved(2, newPassword, accessPassword);

        public uint SetKillPassword(string newPassword) => SetKillPassword(newPassword, null);
        public uint SetKillPassword(string newPassword, string accessPassword) => SetReserved(0, newPassword, accessPassword);

        private uint SetReserved(int offset, string newPassword, string accessPassword) =>
            Operate(CommandType.CMD_WRITE, accessPassword, TryPassword(newPassword, out uint unused),
                tag => WriteWords(tag, DataArea.RESERVED, offset, newPassword), () => d.whenReceivedSetPasswordResult?.Invoke());

        /// <summary>
        /// Runs act on the first tag that matches the mask. The access password is the one given,
        /// or the one kept by SetPassword when none is given; a tag with a non-zero access password
        /// takes no other.
        /// </summary>
        private uint Operate(CommandType command, string accessPassword, bool valid, Func<FieldTag, ResultCode> act, Action success)
        {
            uint given = 0;
            valid = valid && (accessPassword == null || TryPassword(accessPassword, out given));
            return Take(valid, () =>
            {
                FieldTag tag = field.Tags.FirstOrDefault(Matches);
                uint access = accessPassword == null ? password : given;
                words = null;
                ResultCode result = tag == null ? ResultCode.NoTag
                    : command != CommandType.CmdKillTag && tag.Access != 0 && tag.Access != access ? ResultCode.PasswordError
                    : act(tag);
                d.whenReceivedReadTagData?.Invoke(command, result, tag == null ? new TagData() : Report(tag, 0), result == ResultCode.Success ? words : null);
                if (result == ResultCode.Success) success();
                d.whenReceivedStopResult?.Invoke();
            });
        }

        private static ResultCode WriteWords(FieldTag tag, DataArea area, int offset, string hex)
        {
            ushort[] bank = tag.Banks[(int)area], data = FieldTag.Words(hex);
            if (offset + data.Length > bank.Length) return ResultCode.MemoryOverrun;
            Array.Copy(data, 0, bank, offset, data.Length);
            if (area == DataArea.EPC) tag.UpdateCrc();
            return ResultCode.Success;
        }

        private static bool IsHex(string text) => text != null && text.All(Uri.IsHexDigit);

        private static bool TryPassword(string text, out uint value)
        {
            value = 0;
            return text != null && text.Length == 8 && IsHex(text) && uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out value);
        }

        #region firmware

        /// <summary>A raw frame; the reader answers firmware-update frames through whenReceivedData.</summary>
        public uint Send(byte[] frame) => Take(frame != null && frame.Length >= 5, () => Firmware(frame));

        private void Firmware(byte[] f)
        {
            if (f[0] != 0x7E || f[f.Length - 2] != 0x0D || f[f.Length - 1] != 0x0A) return;
            if (f[1] == 0x72 && f[2] == 0x3C)
            {
                goodPackets = 0;
                d.whenReceivedData?.Invoke(Encoding.ASCII.GetBytes("~R<0000" + appAddress + "\r\n"));
                return;
            }
            if (f[1] != 0x77) return;
            byte command = f[2];
            bool rfid = f.Length >= 20 && f[3] == 0x5A && (f[8] << 8 | f[9]) == f.Length - 14 && CrcAt(f, 4, f.Length - 8, 0);
            bool whole;
            switch (command)
            {
                case 0x3D: whole = f.Length == 7; goodPackets = 0; break;
                case 0x3E: whole = f.Length > 10 && (f[3] << 8 | f[4]) == f.Length - 5 && CrcAt(f, 3, f.Length - 7, 0xFFFF); break;
                case 0x3F: whole = f.Length == 6 && goodPackets > 0; break;
                case 0x7B: whole = rfid; goodPackets = 0; break;
                case 0x5E: whole = rfid; break;
                case 0x7C: whole = rfid && goodPackets > 0; break;
                default: return;
            }
            if (whole && (command == 0x3E || command == 0x5E)) goodPackets++;
            if (whole && command == 0x3F) appAddress = appAddress == "8000000" ? "8040000" : "8000000";
            d.whenReceivedData?.Invoke(new byte[] { 0x7E, 0x57, command, 0x00, 0x00, 0x01, (byte)(whole ? '0' : '1'), 0x0D, 0x0A });
        }

        /// <summary>Whether the two bytes after data[start, start + count) hold its CRC, high byte first.</summary>
        private static bool CrcAt(byte[] data, int start, int count, ushort init) =>
            Crc16(data, start, count, init) == (data[start + count] << 8 | data[start + count + 1]);

        /// <summary>CRC-16, polynomial 0x1021, most significant bit first, no final XOR.</summary>
        internal static ushort Crc16(byte[] data, int start, int count, ushort init)
        {
            ushort crc = init;
            for (int i = start; i < start + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        #endregion
    }
}
