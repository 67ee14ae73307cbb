/*
 * Builds the window and binds it to a MainViewModel handed the controlPanel element.
 */
using CPLink.ViewModel;
using System.Windows;

namespace CPLink
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = new MainViewModel(this.controlPanel);
        }
    }
}
