namespace AsReaderP23_Demo
{
    /// <summary>
    /// One row of the barcode grid: a barcode identified by its text and type name.
    /// </summary>
    public class Barcode
    {
        public int Index { get; set; }
        public string BarcodeData { get; set; }
        public string TypeName { get; set; }
        public int Count { get; set; }
    }
}
