using System.Windows;

namespace CPLink
{
    public partial class App : Application
    {
    }
}
