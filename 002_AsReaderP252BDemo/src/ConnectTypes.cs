namespace AsReaderP252B_Demo
{
    /// <summary>
    /// How the reader is connected.
    /// </summary>
    public enum ConnectTypes
    {
        None,
        COM,
        Bluetooth
    }
}
