namespace AsReaderP23_Demo
{
    /// <summary>
    /// One LBT channel of the frequency list: its 0-based position, its text and whether it is selected.
    /// </summary>
    public class Bind
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public bool isChecked { get; set; }
    }
}
