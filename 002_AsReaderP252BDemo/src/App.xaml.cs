using System.Windows;

namespace AsReaderP252B_Demo
{
    public partial class App : Application
    {
    }
}
