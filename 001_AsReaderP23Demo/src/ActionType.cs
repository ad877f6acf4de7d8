namespace AsReaderP23_Demo
{
    /// <summary>
    /// The last tag operation started from the page.
    /// </summary>
    public enum ActionType
    {
        None,
        Read,
        Write,
        Lock,
        Unlock,
        Permalock,
        Kill,
        Set_Access_Password,
        Set_Kill_Password
    }
}
