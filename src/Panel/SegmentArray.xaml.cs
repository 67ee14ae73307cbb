using System.Windows;
using System.Windows.Controls;

namespace CPLink.Panel
{
    /// <summary>
    /// The three-digit display. Turning it off blanks it and keeps the digits.
    /// </summary>
    public partial class SegmentArray : UserControl
    {
        public SegmentArray()
        {
            InitializeComponent();
        }

        public void TurnOn()
        {
            this.digits.Visibility = Visibility.Visible;
        }

        public void TurnOff()
        {
            this.digits.Visibility = Visibility.Hidden;
        }
    }
}
