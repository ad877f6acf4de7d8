// A stand-in for the reader SDK's enums (no registry serves the real SDK). Where the two demos
// spell a member differently, both spellings carry the same value.
namespace AsReaderP252B.Types
{
    public enum Baudrate { _9600, _38400, _115200, _230400 }

    public enum BuzzerStatus { Off, Low, High }

    public enum RssiOnOff { OFF = 0, Off = 0, ON = 1, On = 1 }

    public enum InventoryMode { ONESHOT = 0, Single = 0, CONTINUOUS = 1, Continue = 1 }

    public enum DataArea { RESERVED = 0, Reserved = 0, EPC = 1, TID = 2, USER = 3, User = 3 }

    public enum CommandType { CMD_READ = 0, CmdReadTagData = 0, CMD_WRITE = 1, CmdWriteTagData = 1, CmdLockTag = 2, CmdKillTag = 3, CmdPermalockTag = 4 }

    public enum ResultCode { CMD_SUCCESS = 0, Success = 0, NoTag = 1, PasswordError = 2, MemoryOverrun = 3 }

    public enum ButtonActionStatus { TRIGGER_PRESS = 0, Pressed = 0 }

    public enum BluetoothType { All }

    public enum Battery { Level1 = 1, Level2 = 2, Level3 = 3, Level4 = 4 }
}
