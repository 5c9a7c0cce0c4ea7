using System.Windows;

namespace VAP_GUI
{
    public partial class App : Application
    {
    }
}
