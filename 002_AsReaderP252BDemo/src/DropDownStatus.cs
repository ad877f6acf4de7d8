namespace AsReaderP252B_Demo
{
    /// <summary>
    /// Whether the user has opened the power drop-down since the last set.
    /// </summary>
    public enum DropDownStatus
    {
        None,
        Opened
    }
}
