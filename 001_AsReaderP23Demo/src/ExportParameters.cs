using System.Text;
using System.Windows.Controls;

namespace AsReaderP23_Demo
{
    /// <summary>
    /// What the CSV export thread needs: the suggested file name, the grid to export and the encoding.
    /// </summary>
    public class ExportParameters
    {
        public string FileName { get; set; }
        public DataGrid DataGridObj { get; set; }
        public Encoding Encode { get; set; }
    }
}
