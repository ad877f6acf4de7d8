namespace AsReaderP252B_Demo
{
    /// <summary>
    /// The state of the tag-LED locator loop.
    /// </summary>
    public enum LEDStatus
    {
        None,
        On,
        Off
    }
}
