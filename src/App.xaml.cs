using System.Windows;

namespace MediaForge
{
    public partial class App : Application
    {
    }
}
